/*
 * Runs the match as a phase machine driven by Tick each frame. The phases go Preparing for
 * prepareDuration, then Playing until a goal or roundDuration ends the round, a result hold, then
 * Resetting until every agent is stable at home or a timeout forces them there, and back to
 * Preparing. Configure, ConfigureLineup or Start's own configuration fills the lineup.
 * TryStartMatch then validates references, roles, spawn points and the goal anchor's orientation,
 * initializes each agent with partners from the other role lists, and gives the goal sensor the
 * strike list. Goals arrive from the sensor or from TryRegisterGoal and count only while Playing
 * with CanScore open. SetPhase notifies listeners and every agent on each transition and restarts
 * the phase clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DroneSoccerAI
{
    /// <summary>
    /// Match rules and round state machine for the strike, center and defender lineups.
    /// </summary>
    public sealed class DroneSoccerMatchController : MonoBehaviour
    {
        [SerializeField] DroneSoccerAIConfig config;
        [SerializeField] DroneFlightVolume flightVolume;
        [SerializeField] DroneSoccerGoalSensor goalSensor;
        [SerializeField] Transform attackGoalAnchor;
        [SerializeField] DroneSoccerAgent strike;
        [SerializeField] DroneSoccerAgent center;
        [SerializeField] DroneSoccerAgent defender;
        [SerializeField] bool autoStart = true;

        /// <summary>
        /// Lineup arrays. After ConfigureLineup the single-role fields above mirror their first
        /// entries, and TryStartMatch fills an empty array from its single-role field.
        /// </summary>
        DroneSoccerAgent[] strikes = new DroneSoccerAgent[0];
        DroneSoccerAgent[] centers = new DroneSoccerAgent[0];
        DroneSoccerAgent[] defenders = new DroneSoccerAgent[0];

        /// <summary>
        /// Seconds since the last SetPhase; each phase compares this against its own duration.
        /// </summary>
        float phaseTime;
        /// <summary>
        /// Consecutive seconds during Resetting in which all agents reported home-stable; any
        /// unstable tick drops it to 0.
        /// </summary>
        float stableResetTime;
        /// <summary>
        /// Set when a goal leaves the round running: scoring stays closed until resettingStrike
        /// reports it is back at the attack front.
        /// </summary>
        bool waitingForStrikeFront;
        DroneSoccerAgent resettingStrike;

        public DroneSoccerMatchPhase Phase { get; private set; }
        public DroneSoccerRoundResult LastResult { get; private set; }
        public int AttackScore { get; private set; }
        public int DefenseStops { get; private set; }
        public int RoundNumber { get; private set; }
        public bool CanScore { get; private set; }
        /// <summary>
        /// Zero outside Playing or without a config, and clamped so it never goes negative once the
        /// round runs over.
        /// </summary>
        public float RoundTimeRemaining => Phase == DroneSoccerMatchPhase.Playing
                                         && config != null
                                         ? Mathf.Max(0f, GetRoundDurationSeconds() - phaseTime)
                                         : 0f;
        public DroneSoccerAIConfig Config => config;
        public DroneFlightVolume FlightVolume => flightVolume;
        public Transform AttackGoalAnchor => attackGoalAnchor;
        public DroneSoccerAgent Strike => strike;
        public DroneSoccerAgent Center => center;
        public DroneSoccerAgent Defender => defender;
        public DroneSoccerAgent[] Strikes => strikes;
        public DroneSoccerAgent[] Centers => centers;
        public DroneSoccerAgent[] Defenders => defenders;

        public event Action<DroneSoccerMatchPhase> PhaseChanged;
        public event Action<DroneSoccerRoundResult> RoundEnded;

        void Start()
        {
            // autoStart defaults to true in the inspector, but both Configure overloads default it
            // to false.
            // Scene-placed agents come in through the single-role fields only; the lineup arrays
            // are filled from them as Configure does.
            if (autoStart && strikes.Length + centers.Length + defenders.Length == 0)
                Configure(config, flightVolume, goalSensor, attackGoalAnchor, strike, center, defender, true);
            // If Configure or ConfigureLineup ran before Start with shouldAutoStart false,
            // autoStart is now false and the match waits for an explicit TryStartMatch.
            if (autoStart)
                TryStartMatch();
        }

        void Update()
        {
            // Uses frame time, so rule timing advances in Update while the goal sensor samples
            // positions in FixedUpdate.
            Tick(Time.deltaTime);
        }

        public void Configure(
            DroneSoccerAIConfig aiConfig,
            DroneFlightVolume volume,
            DroneSoccerGoalSensor sensor,
            Transform goalAnchor,
            DroneSoccerAgent strikeAgent,
            DroneSoccerAgent centerAgent,
            DroneSoccerAgent defenderAgent,
            bool shouldAutoStart = false)
        {
            config = aiConfig;
            flightVolume = volume;
            goalSensor = sensor;
            attackGoalAnchor = goalAnchor;
            strike = strikeAgent;
            center = centerAgent;
            defender = defenderAgent;
            // Null agents give empty arrays rather than arrays with a null entry.
            strikes = strikeAgent != null ? new[] { strikeAgent } : new DroneSoccerAgent[0];
            centers = centerAgent != null ? new[] { centerAgent } : new DroneSoccerAgent[0];
            defenders = defenderAgent != null ? new[] { defenderAgent } : new DroneSoccerAgent[0];
            autoStart = shouldAutoStart;
        }

        /// <summary>
        /// Configures independent equal-role lineups. The first slot of each
        /// role is also exposed through the single-role references.
        /// </summary>
        public void ConfigureLineup(
            DroneSoccerAIConfig aiConfig,
            DroneFlightVolume volume,
            DroneSoccerGoalSensor sensor,
            Transform goalAnchor,
            DroneSoccerAgent[] strikeAgents,
            DroneSoccerAgent[] centerAgents,
            DroneSoccerAgent[] defenderAgents,
            bool shouldAutoStart = false)
        {
            config = aiConfig;
            flightVolume = volume;
            goalSensor = sensor;
            attackGoalAnchor = goalAnchor;
            // Arrays are kept by reference as given and may hold null entries, which validation
            // reports as missing.
            strikes = strikeAgents ?? new DroneSoccerAgent[0];
            centers = centerAgents ?? new DroneSoccerAgent[0];
            defenders = defenderAgents ?? new DroneSoccerAgent[0];
            strike = strikes.Length > 0 ? strikes[0] : null;
            center = centers.Length > 0 ? centers[0] : null;
            defender = defenders.Length > 0 ? defenders[0] : null;
            autoStart = shouldAutoStart;
        }

        public bool TryStartMatch()
        {
            // A lineup set only through the single-role fields, for example in the inspector,
            // becomes one-element arrays here so the array-driven loops below include it.
            if (strikes.Length == 0 && strike != null) strikes = new[] { strike };
            if (centers.Length == 0 && center != null) centers = new[] { center };
            if (defenders.Length == 0 && defender != null) defenders = new[] { defender };
            List<string> errors = ValidateConfiguration();
            if (errors.Count > 0)
            {
                Debug.LogError("DroneSoccerMatchController configuration invalid:\n- "
                    + string.Join("\n- ", errors), this);
                // Disabled makes Tick a no-op until a later successful start.
                SetPhase(DroneSoccerMatchPhase.Disabled);
                return false;
            }

            InitializeAgents();
            BeginPreparing();
            return true;
        }

        public void EndMatch()
        {
            CanScore = false;
            waitingForStrikeFront = false;
            resettingStrike = null;
            goalSensor?.ResetAttempt();
            // Scores and the round number survive ending the match; ResetStatistics clears them
            // separately.
            SetPhase(DroneSoccerMatchPhase.Disabled);
        }

        public void ResetStatistics()
        {
            AttackScore = 0;
            DefenseStops = 0;
            RoundNumber = 0;
            LastResult = DroneSoccerRoundResult.None;
            // Clears only counters and timers; phase and CanScore stay as they are, so mid-round
            // the phase clock starts again from 0.
            phaseTime = 0f;
            stableResetTime = 0f;
        }

        /// <summary>
        /// Deterministic rule tick.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (Phase == DroneSoccerMatchPhase.Disabled || config == null)
                return;

            // Negative deltas are ignored, so the phase timer only moves forward.
            phaseTime += Mathf.Max(0f, deltaTime);
            switch (Phase)
            {
                case DroneSoccerMatchPhase.Preparing:
                    if (phaseTime >= config.prepareDuration)
                        BeginPlaying();
                    break;
                case DroneSoccerMatchPhase.Playing:
                    // After a goal that doesn't end the round, scoring reopens once the scoring
                    // strike is back at its attack front. The sensor reset makes every strike
                    // rearm on the field side before it can score again.
                    if (waitingForStrikeFront && resettingStrike != null
                        && resettingStrike.IsAttackFrontReady)
                    {
                        waitingForStrikeFront = false;
                        resettingStrike = null;
                        CanScore = true;
                        goalSensor.ResetAttempt();
                    }
                    // The round can time out while the controller is still waiting for the strike
                    // to return, and that ends it as a defense stop. Example: roundDuration 60 and
                    // phaseTime 60.01 end the round.
                    if (phaseTime >= GetRoundDurationSeconds())
                        RegisterDefenseStop();
                    break;
                // Both results hold for resultHoldDuration before the reset phase begins.
                case DroneSoccerMatchPhase.GoalConfirmed:
                case DroneSoccerMatchPhase.DefenseTimeout:
                    if (phaseTime >= config.resultHoldDuration)
                        BeginResetting();
                    break;
                case DroneSoccerMatchPhase.Resetting:
                    UpdateResetting(Mathf.Max(0f, deltaTime));
                    break;
            }
        }

        /// <summary>
        /// Registers a goal for a strike with an active goal attempt. Calls
        /// while scoring is closed are ignored.
        /// </summary>
        public bool TryRegisterGoal(DroneSoccerAgent scorer)
        {
            return TryRegisterGoal(scorer, requireActiveAttempt: true);
        }

        /// <summary>
        /// Sensor path: for AI strikes the tracker has already required an active attempt with a
        /// started dash, so the active-attempt check is skipped.
        /// </summary>
        internal bool TryRegisterValidatedCrossing(DroneSoccerAgent scorer)
        {
            return TryRegisterGoal(scorer, requireActiveAttempt: false);
        }

        bool TryRegisterGoal(DroneSoccerAgent scorer, bool requireActiveAttempt)
        {
            // Rejects a goal outside Playing, while CanScore is closed, or from an agent that
            // isn't both in the strike lineup and currently in the Strike role.
            if (Phase != DroneSoccerMatchPhase.Playing || !CanScore
                || scorer == null || !IsStrike(scorer) || scorer.Role != DroneSoccerRole.Strike
                || (requireActiveAttempt && !scorer.IsGoalAttemptActive))
                return false;

            AttackScore++;
            // Scoring closes at once so a second report in the same frame can't count twice;
            // resetting all trackers makes every strike rearm.
            CanScore = false;
            LastResult = DroneSoccerRoundResult.Goal;
            goalSensor.ResetAttempt();

            // With endRoundOnGoal off, the phase stays Playing and RoundEnded isn't raised for
            // this goal.
            if (!config.endRoundOnGoal)
            {
                if (scorer.IsHumanControlled)
                {
                    // Manual human control must not be stopped by BeginResetting.
                    CanScore = true;
                    return true;
                }

                // Wait until the strike is back at the attack front before
                // admitting another scoring-plane crossing.
                waitingForStrikeFront = true;
                resettingStrike = scorer;
                // Sends the strike back toward the attack front; Tick reopens scoring when it
                // reports IsAttackFrontReady.
                scorer.BeginGoalLoopReset();
                return true;
            }

            // A round-ending goal moves to GoalConfirmed, which SetPhase announces before
            // RoundEnded fires.
            SetPhase(DroneSoccerMatchPhase.GoalConfirmed);
            RoundEnded?.Invoke(LastResult);
            return true;
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, and returns an empty list when
        /// the setup can start; entries are field names or short messages.
        /// </summary>
        public List<string> ValidateConfiguration()
        {
            var errors = new List<string>();
            if (config == null) errors.Add("config");
            if (flightVolume == null) errors.Add("flightVolume");
            if (goalSensor == null) errors.Add("goalSensor");
            if (attackGoalAnchor == null) errors.Add("AttackGoalAnchor");
            ValidateAgent(strike, DroneSoccerRole.Strike, "strike", errors);
            // A center is required unless the mode is OneVsOne or ThreeVsThree, where one is
            // checked only if it was supplied anyway; without a config a center is always
            // required.
            if ((config == null || (config.lineupMode != DroneSoccerLineupMode.OneVsOne
                    && config.lineupMode != DroneSoccerLineupMode.ThreeVsThree))
                || center != null || centers.Length != 0)
                ValidateAgent(center, DroneSoccerRole.Center, "center", errors);
            // Checks the entries after the first; the first entry is the single-role field already
            // validated above.
            ValidateAdditionalAgents(strikes, DroneSoccerRole.Strike, "strikes", errors);
            ValidateAdditionalAgents(centers, DroneSoccerRole.Center, "centers", errors);
            ValidateAgent(defender, DroneSoccerRole.Defender, "defender", errors);
            ValidateAdditionalAgents(defenders, DroneSoccerRole.Defender, "defenders", errors);
            ValidateDistinctAgents(strikes, centers, defenders, errors);
            if (attackGoalAnchor != null)
            {
                // Forward serves as the goal plane's normal in every depth test, so it must be
                // close to unit length.
                if (attackGoalAnchor.forward.sqrMagnitude < 0.9f)
                {
                    errors.Add("AttackGoalAnchor.forward is invalid");
                }
            }
            // The anchor must lie ahead of the flight volume's centre along its own forward, so
            // positive depth means outside the field. Example: volume at the origin and anchor at
            // (0,0,10) facing +z gives 10 and passes; facing -z gives -10 and fails.
            if (attackGoalAnchor != null && flightVolume != null
                && Vector3.Dot(
                    attackGoalAnchor.position - flightVolume.transform.position,
                    attackGoalAnchor.forward) <= 0f)
            {
                errors.Add(
                    "AttackGoalAnchor.forward must point from the flight volume"
                    + " toward the goal exterior"
                );
            }

            // Each strike must spawn inside the volume and strictly on the field side of the
            // plane, so it never starts already past the goal.
            for (int index = 0; index < strikes.Length; index++)
            {
                var candidate = strikes[index];
                if (candidate == null || candidate.SpawnPoint == null)
                    continue;
                string label = index == 0 ? "strike" : $"strikes[{index}]";
                if (flightVolume != null && !flightVolume.Contains(
                        candidate.SpawnPoint.position,
                        padding: 0f))
                {
                    errors.Add(label + ".SpawnPoint must be inside the flight volume");
                }
                if (attackGoalAnchor != null && Vector3.Dot(
                        candidate.SpawnPoint.position - attackGoalAnchor.position,
                        attackGoalAnchor.forward) >= 0f)
                {
                    errors.Add(label + ".SpawnPoint must be on the field side of AttackGoalAnchor");
                }
            }
            return errors;
        }

        static void ValidateAgent(
            DroneSoccerAgent agent,
            DroneSoccerRole expectedRole,
            string fieldName,
            List<string> errors)
        {
            // Each check returns after the first problem with an agent, so an agent in the wrong
            // role isn't also reported for a missing spawn point.
            if (agent == null)
            {
                errors.Add(fieldName);
                return;
            }
            if (agent.Role != expectedRole)
            {
                errors.Add($"{fieldName} must use role {expectedRole}");
                return;
            }
            if (agent.SpawnPoint == null)
                errors.Add(fieldName + ".SpawnPoint");
        }

        void InitializeAgents()
        {
            // Agent i is paired with entry i of each other role, or with that role's last entry
            // when it has fewer. With three strikes and one defender, all three strikes share that
            // defender.
            for (int i = 0; i < strikes.Length; i++)
                if (strikes[i] != null)
                    strikes[i].Initialize(
                        this,
                        config,
                        flightVolume,
                        attackGoalAnchor,
                        GetPartner(centers, i),
                        GetPartner(defenders, i));
            for (int i = 0; i < centers.Length; i++)
                if (centers[i] != null)
                    centers[i].Initialize(
                        this,
                        config,
                        flightVolume,
                        attackGoalAnchor,
                        GetPartner(strikes, i),
                        GetPartner(defenders, i));
            for (int i = 0; i < defenders.Length; i++)
                if (defenders[i] != null)
                    defenders[i].Initialize(
                        this,
                        config,
                        flightVolume,
                        attackGoalAnchor,
                        GetPartner(strikes, i),
                        GetPartner(centers, i));
            // The sensor gets the same strikes array, so its trackers line up with the
            // controller's strike indices.
            goalSensor.Configure(
                attackGoalAnchor,
                this,
                strikes,
                config);
        }

        static DroneSoccerAgent GetPartner(DroneSoccerAgent[] agents, int index)
        {
            if (agents == null || agents.Length == 0)
                return null;
            // Clamps to the last entry; null entries are returned as they are.
            return agents[Mathf.Min(index, agents.Length - 1)];
        }

        void BeginPreparing()
        {
            waitingForStrikeFront = false;
            resettingStrike = null;
            // Scoring stays closed through Preparing and reopens in BeginPlaying.
            CanScore = false;
            LastResult = DroneSoccerRoundResult.None;
            goalSensor.ResetAttempt();
            SetPhase(DroneSoccerMatchPhase.Preparing);
        }

        float GetRoundDurationSeconds()
        {
            return config == null ? 0f : config.roundDuration;
        }

        void BeginPlaying()
        {
            // Counts rounds that have begun play, not rounds finished.
            RoundNumber++;
            CanScore = true;
            goalSensor.ResetAttempt();
            SetPhase(DroneSoccerMatchPhase.Playing);
        }

        void RegisterDefenseStop()
        {
            DefenseStops++;
            CanScore = false;
            LastResult = DroneSoccerRoundResult.DefenseStop;
            SetPhase(DroneSoccerMatchPhase.DefenseTimeout);
            RoundEnded?.Invoke(LastResult);
        }

        void BeginResetting()
        {
            stableResetTime = 0f;
            SetPhase(DroneSoccerMatchPhase.Resetting);
        }

        void UpdateResetting(float deltaTime)
        {
            // Starts false when there are no defenders, so such a lineup never settles and always
            // waits for resetTimeout; any null entry also keeps it unstable.
            bool stable = defenders.Length > 0;
            for (int i = 0; i < strikes.Length; i++)
                stable &= strikes[i] != null && strikes[i].IsHomeStable;
            for (int i = 0; i < centers.Length; i++)
                stable &= centers[i] != null && centers[i].IsHomeStable;
            for (int i = 0; i < defenders.Length; i++)
                stable &= defenders[i] != null && defenders[i].IsHomeStable;

            // Stability must hold for resetStableDuration consecutive seconds. Example: with 0.5 s
            // required, 0.3 s stable followed by one unstable frame sets the counter back to 0.
            stableResetTime = stable ? stableResetTime + deltaTime : 0f;
            if (stableResetTime >= config.resetStableDuration)
            {
                BeginPreparing();
                return;
            }

            // phaseTime restarted when Resetting began, so this measures time spent in the reset
            // phase alone.
            if (phaseTime >= config.resetTimeout)
            {
                // Reset timed out: force every agent home and start the next round.
                for (int i = 0; i < strikes.Length; i++)
                    strikes[i]?.ForceHome();
                for (int i = 0; i < centers.Length; i++)
                    centers[i]?.ForceHome();
                for (int i = 0; i < defenders.Length; i++)
                    defenders[i]?.ForceHome();
                BeginPreparing();
            }
        }

        void SetPhase(DroneSoccerMatchPhase next)
        {
            // Phase is set before the event and agent notifications run, so handlers read the new
            // phase and a zero phase time.
            Phase = next;
            phaseTime = 0f;
            PhaseChanged?.Invoke(next);
            for (int i = 0; i < strikes.Length; i++) strikes[i]?.OnMatchPhaseChanged(next);
            for (int i = 0; i < centers.Length; i++) centers[i]?.OnMatchPhaseChanged(next);
            for (int i = 0; i < defenders.Length; i++) defenders[i]?.OnMatchPhaseChanged(next);
        }

        /// <summary>
        /// Checks the strike array first, then the single-role field as a fallback.
        /// </summary>
        bool IsStrike(DroneSoccerAgent candidate)
        {
            for (int i = 0; i < strikes.Length; i++)
                if (strikes[i] == candidate)
                    return true;
            return candidate != null && candidate == strike;
        }

        static void ValidateAdditionalAgents(
            DroneSoccerAgent[] agents,
            DroneSoccerRole expectedRole,
            string fieldName,
            List<string> errors)
        {
            if (agents == null)
                return;
            for (int index = 1; index < agents.Length; index++)
                ValidateAgent(
                    agents[index],
                    expectedRole,
                    $"{fieldName}[{index}]",
                    errors);
        }

        static void ValidateDistinctAgents(
            DroneSoccerAgent[] strikeAgents,
            DroneSoccerAgent[] centerAgents,
            DroneSoccerAgent[] defenderAgents,
            List<string> errors)
        {
            // Pairwise check across all roles, so an agent listed twice in one role or in two
            // roles is reported once; nulls are skipped here because they are reported elsewhere.
            var all = new List<DroneSoccerAgent>();
            if (strikeAgents != null) all.AddRange(strikeAgents);
            if (centerAgents != null) all.AddRange(centerAgents);
            if (defenderAgents != null) all.AddRange(defenderAgents);
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if (all[i] != null && all[i] == all[j])
                    {
                        errors.Add("Each lineup slot must reference a different agent");
                        return;
                    }
        }
    }
}
