/*
 * Runs a two-sided drone soccer match by driving two match controllers: in one, Blue attacks the
 * red goal, and in the other, Red attacks the blue goal. Both share a single countdown. A caller
 * may first store difficulty, lineup and player slot through ApplyMatchSettings, and wire
 * references through Configure or ConfigureDynamicLineup. TryStartMatch then builds or reuses the
 * lineup, validates it, assigns roles and spawns, hands the chosen agent to the human, and starts
 * the controllers. Lineups come either from single scene-assigned agents per role or from prefabs
 * instantiated per spawn point, and Tick ends both controllers when the round duration is reached.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace DroneSoccerAI
{
    /// <summary>
    /// Start subscribes to pause changes and, when autoStart is set, starts a match at once; Update
    /// forwards frame time to Tick.
    /// </summary>
    public sealed class DroneSoccerVersusController : MonoBehaviour
    {
        /// <summary>
        /// Read for lineup mode, round duration, guard distance and spawn clearance;
        /// ApplyMatchSettings writes the chosen options back into this same object.
        /// </summary>
        [SerializeField] private DroneSoccerAIConfig config;
        [SerializeField] private DroneFlightVolume flightVolume;
        /// <summary>
        /// Controller in which Blue strikers and centers attack the red goal against Red defenders;
        /// its attack score is Blue's score and its defense stops belong to Red.
        /// </summary>
        [SerializeField] private DroneSoccerMatchController blueAttackMatch;
        /// <summary>
        /// Mirror of blueAttackMatch: Red strikers and centers attack the blue goal against Blue
        /// defenders.
        /// </summary>
        [SerializeField] private DroneSoccerMatchController redAttackMatch;
        /// <summary>
        /// The red goal sensor is passed to blueAttackMatch and the blue goal sensor to
        /// redAttackMatch, since each sensor watches the goal that the other side attacks.
        /// </summary>
        [SerializeField] private DroneSoccerGoalSensor redGoalSensor;
        [SerializeField] private DroneSoccerGoalSensor blueGoalSensor;
        /// <summary>
        /// Goal anchors decide which goal each side attacks, which way a player faces, and where a
        /// human defender is placed.
        /// </summary>
        [SerializeField] private Transform redGoalAnchor;
        [SerializeField] private Transform blueGoalAnchor;
        /// <summary>
        /// Single scene agents per role; with generation off they become one-agent arrays, and
        /// after generation they point at the first generated agent of each role.
        /// </summary>
        [SerializeField] private DroneSoccerAgent blueStrike;
        [SerializeField] private DroneSoccerAgent blueCenter;
        [SerializeField] private DroneSoccerAgent blueDefender;
        [SerializeField] private DroneSoccerAgent redStrike;
        [SerializeField] private DroneSoccerAgent redCenter;
        [SerializeField] private DroneSoccerAgent redDefender;
        /// <summary>
        /// Primary spawn for each role; a striker always uses this one whatever its index.
        /// </summary>
        [SerializeField] private Transform blueStrikeSpawn;
        [SerializeField] private Transform blueCenterSpawn;
        [SerializeField] private Transform blueDefenderSpawn;
        [SerializeField] private Transform redStrikeSpawn;
        [SerializeField] private Transform redCenterSpawn;
        [SerializeField] private Transform redDefenderSpawn;
        /// <summary>
        /// When set and the needed prefabs are present, EnsureLineup instantiates agents instead of
        /// using the scene agents.
        /// </summary>
        [SerializeField] private bool dynamicallyGenerateTeams;
        [SerializeField] private Transform teamsRoot;
        [SerializeField] private GameObject strikePrefab;
        [SerializeField] private GameObject centerPrefab;
        [SerializeField] private GameObject defenderPrefab;
        /// <summary>
        /// Prefab used only for the slot the human plays; CreateAgent rejects it if it carries a
        /// DroneNavigationAgent.
        /// </summary>
        [SerializeField] private GameObject playerPrefab;
        /// <summary>
        /// Second spawns, used for the second center (FiveVsFive only) and the second defender
        /// (every mode but OneVsOne) in generated lineups.
        /// </summary>
        [SerializeField] private Transform blueCenterSpawn2;
        [SerializeField] private Transform blueDefenderSpawn2;
        [SerializeField] private Transform redCenterSpawn2;
        [SerializeField] private Transform redDefenderSpawn2;
        /// <summary>
        /// The serialized default is true, but both Configure methods overwrite it with their
        /// shouldAutoStart argument, which defaults to false.
        /// </summary>
        [SerializeField] private bool autoStart = true;

        /// <summary>
        /// Every instance that CreateAgent kept; its count is compared with the mode's required
        /// count to decide whether the generated lineup can be reused.
        /// </summary>
        private readonly List<GameObject> generatedTeamObjects = new List<GameObject>();
        /// <summary>
        /// playerSlot is meaningful only while playerSlotConfigured is true; without it every agent
        /// is AI-controlled.
        /// </summary>
        private DroneSoccerPlayerSlot playerSlot;
        private DroneSoccerAgent playerAgent;
        private bool playerSlotConfigured;
        /// <summary>
        /// Snapshot of the slot, flag and player prefab the current generated lineup was built
        /// with; any difference forces regeneration.
        /// </summary>
        private DroneSoccerPlayerSlot generatedPlayerSlot;
        private bool generatedPlayerSlotConfigured;
        private GameObject generatedPlayerPrefab;
        /// <summary>
        /// Both flags are false before the first start; a finished match has matchRunning false and
        /// matchFinished true.
        /// </summary>
        private bool matchRunning;
        private bool matchFinished;
        private float matchElapsed;
        /// <summary>
        /// Set from the manager's IsPaused at registration and afterwards by its pause event; while
        /// true, Tick does not advance the clock.
        /// </summary>
        private bool isCountdownPaused;
        /// <summary>
        /// Held as object because the manager type is only known through reflection; the event and
        /// handler are kept so OnDestroy can remove the same delegate.
        /// </summary>
        private object timeScaleManager;
        private object pauseStateChangedEvent;
        private UnityAction<bool> pauseStateChangedHandler;

        /// <summary>
        /// Per-role agent lists actually used for the match; they start empty and EnsureLineup
        /// rebuilds them on each start attempt.
        /// </summary>
        private DroneSoccerAgent[] blueStrikes = new DroneSoccerAgent[0];
        private DroneSoccerAgent[] blueCenters = new DroneSoccerAgent[0];
        private DroneSoccerAgent[] blueDefenders = new DroneSoccerAgent[0];
        private DroneSoccerAgent[] redStrikes = new DroneSoccerAgent[0];
        private DroneSoccerAgent[] redCenters = new DroneSoccerAgent[0];
        private DroneSoccerAgent[] redDefenders = new DroneSoccerAgent[0];

        /// <summary>
        /// Each side's score comes from the controller in which that side attacks.
        /// </summary>
        public int BlueScore => blueAttackMatch != null ? blueAttackMatch.AttackScore : 0;
        public int RedScore => redAttackMatch != null ? redAttackMatch.AttackScore : 0;
        /// <summary>
        /// Blue defends in redAttackMatch, so Blue's stops are read from there, and Red's stops
        /// come from blueAttackMatch.
        /// </summary>
        public int BlueDefenseStops => redAttackMatch != null ? redAttackMatch.DefenseStops : 0;
        public int RedDefenseStops => blueAttackMatch != null ? blueAttackMatch.DefenseStops : 0;
        /// <summary>
        /// Example: a 120-second round with 45.5 seconds elapsed reports 74.5. The value is 0 once
        /// the match is finished or when there is no config, and it is never negative.
        /// </summary>
        public float RemainingSeconds => config != null && !matchFinished
            ? Mathf.Max(0f, config.roundDuration - matchElapsed)
            : 0f;
        public DroneSoccerMatchController BlueAttackMatch => blueAttackMatch;
        public DroneSoccerMatchController RedAttackMatch => redAttackMatch;
        public DroneSoccerAgent BlueStrike => blueStrike;
        public DroneSoccerAgent BlueCenter => blueCenter;
        public DroneSoccerAgent BlueDefender => blueDefender;
        public DroneSoccerAgent RedStrike => redStrike;
        public DroneSoccerAgent RedCenter => redCenter;
        public DroneSoccerAgent RedDefender => redDefender;
        /// <summary>
        /// Without a config the lineup is treated as ThreeVsThree, and that default also steers
        /// EnsureLineup and validation.
        /// </summary>
        public DroneSoccerLineupMode LineupMode => config != null ? config.lineupMode : DroneSoccerLineupMode.ThreeVsThree;
        public DroneSoccerAgent[] BlueStrikes => blueStrikes;
        public DroneSoccerAgent[] BlueCenters => blueCenters;
        public DroneSoccerAgent[] BlueDefenders => blueDefenders;
        public DroneSoccerAgent[] RedStrikes => redStrikes;
        public DroneSoccerAgent[] RedCenters => redCenters;
        public DroneSoccerAgent[] RedDefenders => redDefenders;
        /// <summary>
        /// Counts instances currently held from generation, the player's included; it is zero for
        /// scene lineups.
        /// </summary>
        public int GeneratedAgentCount => generatedTeamObjects.Count;
        public int TotalAgentCount =>
            blueStrikes.Length + blueCenters.Length + blueDefenders.Length +
            redStrikes.Length + redCenters.Length + redDefenders.Length;
        /// <summary>
        /// Example: a FiveVsFive lineup with a human player gives 10 in total and 9 AI-controlled.
        /// </summary>
        public int AIControlledAgentCount => Mathf.Max(0, TotalAgentCount - (playerAgent != null ? 1 : 0));
        public DroneSoccerAgent PlayerAgent => playerAgent;
        public DroneSoccerPlayerSlot PlayerSlot => playerSlot;
        public DroneSoccerAIConfig Config => config;
        public bool IsMatchRunning => matchRunning;
        public bool IsMatchFinished => matchFinished;

        /// <summary>
        /// The listener is registered before auto-start so that a manager that is already paused
        /// holds the countdown from the first frame.
        /// </summary>
        private void Start()
        {
            RegisterPauseStateListener();
            if (autoStart)
            {
                TryStartMatch();
            }
        }

        /// <summary>
        /// Removes, through reflection, the same delegate instance added in
        /// RegisterPauseStateListener; nothing happens if registration never reached the subscribe
        /// step.
        /// </summary>
        private void OnDestroy()
        {
            if (pauseStateChangedEvent != null && pauseStateChangedHandler != null)
            {
                pauseStateChangedEvent.GetType()
                    .GetMethod("RemoveListener", new[] { typeof(UnityAction<bool>) })
                    ?.Invoke(pauseStateChangedEvent, new object[] { pauseStateChangedHandler });
            }
        }

        private void Update()
        {
            Tick(Time.deltaTime);
        }

        /// <summary>
        /// Public so callers can drive the clock with their own time step; Update passes
        /// Time.deltaTime.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (!matchRunning || config == null || isCountdownPaused)
            {
                return;
            }

            // Negative steps are ignored so the clock never runs backwards.
            matchElapsed += Mathf.Max(0f, deltaTime);
            if (matchElapsed < config.roundDuration)
            {
                return;
            }

            // Clamping to the duration keeps RemainingSeconds at zero, and both controllers end
            // together because they share this countdown. Example: duration 60, elapsed 59.9 and a
            // step of 0.2 give 60.1, which is clamped to 60.
            matchElapsed = config.roundDuration;
            matchRunning = false;
            matchFinished = true;
            blueAttackMatch?.EndMatch();
            redAttackMatch?.EndMatch();
        }

        /// <summary>
        /// Each lookup can fail quietly. A missing manager type, a missing static Instance or a
        /// null instance leaves pause tracking off. A missing IsPaused only skips reading the
        /// initial state, and a missing OnPauseStateChanged field skips the subscription.
        /// </summary>
        private void RegisterPauseStateListener()
        {
            System.Type manager = FindType("TimeScaleManager");
            // FlattenHierarchy lets a static Instance declared on a base class be found too.
            PropertyInfo instanceProperty = manager?.GetProperty(
                "Instance",
                BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            timeScaleManager = instanceProperty != null
                ? instanceProperty.GetValue(null, null)
                : null;
            if (timeScaleManager == null)
            {
                return;
            }

            object paused = timeScaleManager.GetType()
                .GetProperty("IsPaused", BindingFlags.Public | BindingFlags.Instance)
                ?.GetValue(timeScaleManager, null);
            // Only a bool value is used; anything else leaves the countdown unpaused.
            if (paused is bool)
            {
                isCountdownPaused = (bool)paused;
            }

            FieldInfo eventField = timeScaleManager.GetType()
                .GetField("OnPauseStateChanged", BindingFlags.Public | BindingFlags.Instance);
            pauseStateChangedEvent = eventField != null ? eventField.GetValue(timeScaleManager) : null;
            if (pauseStateChangedEvent == null)
            {
                return;
            }

            // The delegate is stored before AddListener so OnDestroy can pass the identical
            // instance to RemoveListener.
            pauseStateChangedHandler = OnPauseStateChanged;
            pauseStateChangedEvent.GetType()
                .GetMethod("AddListener", new[] { typeof(UnityAction<bool>) })
                ?.Invoke(pauseStateChangedEvent, new object[] { pauseStateChangedHandler });
        }

        private void OnPauseStateChanged(bool isPaused)
        {
            isCountdownPaused = isPaused;
        }

        /// <summary>
        /// Looks first in the default game assembly, then scans every loaded assembly and returns
        /// the first match, or null. Assembly.GetType needs a full name, so an unqualified name
        /// only matches a type declared outside any namespace.
        /// </summary>
        private static System.Type FindType(string typeName)
        {
            System.Type type = System.Type.GetType(typeName + ", Assembly-CSharp");
            if (type != null)
            {
                return type;
            }

            System.Reflection.Assembly[] assemblies =
                System.AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length && type == null; i++)
            {
                type = assemblies[i].GetType(typeName);
            }

            return type;
        }

        /// <summary>
        /// Returns false and changes nothing when config is missing, the duration is under one
        /// second, the team is neither Blue nor Red, or the slot is not valid for the lineup mode.
        /// Otherwise it writes the choices into config and remembers the slot. Nothing starts here,
        /// so the values take effect on the next TryStartMatch.
        /// </summary>
        public bool ApplyMatchSettings(DroneSoccerDifficulty difficulty,
            DroneSoccerLineupMode lineupMode, float durationSeconds,
            DroneSoccerPlayerSlot selectedPlayerSlot)
        {
            if (config == null || durationSeconds < 1f ||
                (selectedPlayerSlot.Team != DroneSoccerTeam.Blue &&
                 selectedPlayerSlot.Team != DroneSoccerTeam.Red) ||
                !selectedPlayerSlot.IsValidFor(lineupMode))
            {
                return false;
            }

            config.difficulty = difficulty;
            config.lineupMode = lineupMode;
            config.roundDuration = durationSeconds;
            config.playerTeam = selectedPlayerSlot.Team;
            config.playerRole = selectedPlayerSlot.Role;
            config.playerRoleIndex = selectedPlayerSlot.RoleIndex;
            // From here on, TryStartMatch requires this slot to resolve to a human-controlled
            // agent.
            playerSlot = selectedPlayerSlot;
            playerSlotConfigured = true;
            return true;
        }

        /// <summary>
        /// Wires a scene lineup from code. It does not clear dynamicallyGenerateTeams, so a
        /// controller already set to generate keeps generating.
        /// </summary>
        public void Configure(
            DroneSoccerAIConfig aiConfig,
            DroneFlightVolume volume,
            DroneSoccerMatchController blueMatch,
            DroneSoccerMatchController redMatch,
            DroneSoccerGoalSensor redSensor,
            DroneSoccerGoalSensor blueSensor,
            Transform redGoal,
            Transform blueGoal,
            DroneSoccerAgent blueStrikeAgent,
            DroneSoccerAgent blueCenterAgent,
            DroneSoccerAgent blueDefenderAgent,
            DroneSoccerAgent redStrikeAgent,
            DroneSoccerAgent redCenterAgent,
            DroneSoccerAgent redDefenderAgent,
            Transform blueStrikeHome,
            Transform blueCenterHome,
            Transform blueDefenderHome,
            Transform redStrikeHome,
            Transform redCenterHome,
            Transform redDefenderHome,
            bool shouldAutoStart = false)
        {
            config = aiConfig;
            flightVolume = volume;
            blueAttackMatch = blueMatch;
            redAttackMatch = redMatch;
            redGoalSensor = redSensor;
            blueGoalSensor = blueSensor;
            redGoalAnchor = redGoal;
            blueGoalAnchor = blueGoal;
            blueStrike = blueStrikeAgent;
            blueCenter = blueCenterAgent;
            blueDefender = blueDefenderAgent;
            redStrike = redStrikeAgent;
            redCenter = redCenterAgent;
            redDefender = redDefenderAgent;
            blueStrikeSpawn = blueStrikeHome;
            blueCenterSpawn = blueCenterHome;
            blueDefenderSpawn = blueDefenderHome;
            redStrikeSpawn = redStrikeHome;
            redCenterSpawn = redCenterHome;
            redDefenderSpawn = redDefenderHome;
            autoStart = shouldAutoStart;
        }

        /// <summary>
        /// Only the first entry of each strike array and the first two entries of each center and
        /// defender array are kept. Missing entries become null, and ValidateConfiguration reports
        /// them.
        /// </summary>
        public void ConfigureDynamicLineup(
            DroneSoccerAIConfig aiConfig,
            DroneFlightVolume volume,
            DroneSoccerMatchController blueMatch,
            DroneSoccerMatchController redMatch,
            DroneSoccerGoalSensor redSensor,
            DroneSoccerGoalSensor blueSensor,
            Transform redGoal,
            Transform blueGoal,
            Transform generatedRoot,
            GameObject strikeTemplate,
            GameObject centerTemplate,
            GameObject defenderTemplate,
            GameObject playerTemplate,
            Transform[] blueStrikeHomes,
            Transform[] blueCenterHomes,
            Transform[] blueDefenderHomes,
            Transform[] redStrikeHomes,
            Transform[] redCenterHomes,
            Transform[] redDefenderHomes,
            bool shouldAutoStart = false)
        {
            config = aiConfig;
            flightVolume = volume;
            blueAttackMatch = blueMatch;
            redAttackMatch = redMatch;
            redGoalSensor = redSensor;
            blueGoalSensor = blueSensor;
            redGoalAnchor = redGoal;
            blueGoalAnchor = blueGoal;
            teamsRoot = generatedRoot;
            strikePrefab = strikeTemplate;
            centerPrefab = centerTemplate;
            defenderPrefab = defenderTemplate;
            playerPrefab = playerTemplate;
            blueStrikeSpawn = GetArrayItem(blueStrikeHomes, 0);
            blueCenterSpawn = GetArrayItem(blueCenterHomes, 0);
            blueCenterSpawn2 = GetArrayItem(blueCenterHomes, 1);
            blueDefenderSpawn = GetArrayItem(blueDefenderHomes, 0);
            blueDefenderSpawn2 = GetArrayItem(blueDefenderHomes, 1);
            redStrikeSpawn = GetArrayItem(redStrikeHomes, 0);
            redCenterSpawn = GetArrayItem(redCenterHomes, 0);
            redCenterSpawn2 = GetArrayItem(redCenterHomes, 1);
            redDefenderSpawn = GetArrayItem(redDefenderHomes, 0);
            redDefenderSpawn2 = GetArrayItem(redDefenderHomes, 1);
            // Forces generation even if the serialized flag was off.
            dynamicallyGenerateTeams = true;
            autoStart = shouldAutoStart;
        }

        /// <summary>
        /// Fails at once while a match is running. Otherwise the steps run in a fixed order: build
        /// the lineup, validate references, assign roles and spawns, resolve the player, give the
        /// controllers their sides, validate the controllers, reset statistics, then start. Each
        /// failure logs and returns false, and the match stays not running; a lineup generated by
        /// EnsureLineup stays in place.
        /// </summary>
        public bool TryStartMatch()
        {
            if (matchRunning) return false;

            // The lineup mode may have changed since ApplyMatchSettings, so the stored slot is
            // checked again.
            if (playerSlotConfigured && !playerSlot.IsValidFor(LineupMode))
            {
                Debug.LogError(
                    $"{nameof(DroneSoccerVersusController)} player slot is invalid for {LineupMode}.",
                    this);
                return false;
            }

            // EnsureLineup must run before validation because validation inspects the arrays it
            // produces.
            EnsureLineup();
            List<string> configurationErrors = ValidateConfiguration();
            if (configurationErrors.Count > 0)
            {
                Debug.LogError(
                    $"{nameof(DroneSoccerVersusController)} configuration invalid:\n- " +
                    string.Join("\n- ", configurationErrors), this);
                return false;
            }

            // Lineups are assigned before the player is resolved, so the human agent already
            // carries its team, role and spawn.
            AssignLineups();
            if (!ApplyPlayerControl())
            {
                Debug.LogError($"{nameof(DroneSoccerVersusController)} could not resolve player slot.", this);
                return false;
            }
            // Blue's strikers and centers attack the red goal against Red's defenders, and
            // redAttackMatch gets the reverse.
            blueAttackMatch.ConfigureLineup(
                config, flightVolume, redGoalSensor, redGoalAnchor, blueStrikes, blueCenters, redDefenders);
            redAttackMatch.ConfigureLineup(
                config, flightVolume, blueGoalSensor, blueGoalAnchor, redStrikes, redCenters, blueDefenders);
            // In OneVsOne only the side holding a striker plays, and Blue is checked first; a
            // lineup with no striker on either side is rejected.
            bool oneVsOne = LineupMode == DroneSoccerLineupMode.OneVsOne;
            bool blueSideActive = blueStrikes.Length > 0;
            if (oneVsOne)
            {
                if (!blueSideActive && redStrikes.Length == 0)
                {
                    configurationErrors.Add("1v1 requires one attacking agent");
                }
                else if (blueSideActive)
                {
                    configurationErrors.AddRange(blueAttackMatch.ValidateConfiguration());
                }
                else
                {
                    configurationErrors.AddRange(redAttackMatch.ValidateConfiguration());
                }
            }
            else
            {
                configurationErrors.AddRange(blueAttackMatch.ValidateConfiguration());
                configurationErrors.AddRange(redAttackMatch.ValidateConfiguration());
            }
            if (configurationErrors.Count > 0)
            {
                Debug.LogError(
                    $"{nameof(DroneSoccerVersusController)} match configuration invalid:\n- " +
                    string.Join("\n- ", configurationErrors), this);
                return false;
            }

            // Scores and stops are cleared only after all validation passes, so a failed start
            // keeps the previous figures.
            blueAttackMatch.ResetStatistics();
            redAttackMatch.ResetStatistics();

            bool blueReady;
            bool redReady;
            // In OneVsOne the idle controller is ended so it does not run alongside the active
            // one.
            if (oneVsOne)
            {
                if (blueSideActive)
                {
                    redAttackMatch.EndMatch();
                    redReady = false;
                    blueReady = blueAttackMatch.TryStartMatch();
                }
                else
                {
                    blueAttackMatch.EndMatch();
                    blueReady = false;
                    redReady = redAttackMatch.TryStartMatch();
                }
            }
            else
            {
                blueReady = blueAttackMatch.TryStartMatch();
                redReady = redAttackMatch.TryStartMatch();
            }
            // One started controller is enough in OneVsOne, while every other mode needs both to
            // start.
            bool ready = oneVsOne
                ? blueReady || redReady
                : blueReady && redReady;

            if (ready)
            {
                matchElapsed = 0f;
                matchFinished = false;
                matchRunning = true;
                // The player drone's physics is armed only once the match actually runs, since
                // generated instances start disarmed.
                SetPlayerFlightPhysicsArmed(playerAgent != null ? playerAgent.gameObject : null, true);
            }

            return ready;
        }

        /// <summary>
        /// Acts only after a finished match of a generated lineup. It destroys the instances and
        /// empties every role array and single-agent reference, so the next start generates
        /// everything afresh.
        /// </summary>
        public void ReleaseFinishedGeneratedLineup()
        {
            if (matchRunning || !matchFinished || !dynamicallyGenerateTeams)
            {
                return;
            }

            ClearGeneratedLineup();
            blueStrikes = new DroneSoccerAgent[0];
            blueCenters = new DroneSoccerAgent[0];
            blueDefenders = new DroneSoccerAgent[0];
            redStrikes = new DroneSoccerAgent[0];
            redCenters = new DroneSoccerAgent[0];
            redDefenders = new DroneSoccerAgent[0];
            blueStrike = null;
            blueCenter = null;
            blueDefender = null;
            redStrike = null;
            redCenter = null;
            redDefender = null;
        }

        /// <summary>
        /// Ends any running controllers and marks the match finished so that
        /// ReleaseFinishedGeneratedLineup goes ahead. A generated lineup is then rebuilt from
        /// scratch, a scene lineup is reused, and a normal start is attempted.
        /// </summary>
        public bool RestartCurrentConfiguration()
        {
            if (matchRunning)
            {
                blueAttackMatch?.EndMatch();
                redAttackMatch?.EndMatch();
            }

            matchRunning = false;
            matchFinished = true;
            ReleaseFinishedGeneratedLineup();
            return TryStartMatch();
        }

        /// <summary>
        /// Works only during a running match with a human agent that has a spawn; a running match
        /// means validation passed, so config and goal anchors are present.
        /// </summary>
        public bool TryResetPlayerPosition()
        {
            if (!matchRunning || playerAgent == null || !playerAgent.IsHumanControlled ||
                playerAgent.SpawnPoint == null)
            {
                return false;
            }

            Transform homeGoal = GetHomeGoalAnchor(playerAgent.Team);
            Transform attackGoal = GetAttackGoalAnchor(playerAgent.Team);
            DroneSoccerRole role = playerAgent.Role;
            // A defender goes guardDistance times DefenderGuardDepthMultiplier along the negative
            // forward axis of its own goal anchor; for example, 2 and 1.5 put it 3 units back.
            // Other roles go just above the ground under their spawn point.
            var start = role == DroneSoccerRole.Defender
                ? homeGoal.position -
                  homeGoal.forward * (config.guardDistance * config.DefenderGuardDepthMultiplier)
                : ResolveGroundStartPosition(playerAgent.SpawnPoint.position);
            Quaternion rotation = GetAttackRotation(playerAgent.Team);
            playerAgent.transform.SetPositionAndRotation(start, rotation);
            // The Rigidbody is set as well as the transform, and its velocities are zeroed, so the
            // teleport holds and no earlier motion carries over.
            Rigidbody body = playerAgent.GetComponent<Rigidbody>();
            if (body != null)
            {
                body.position = start;
                body.rotation = rotation;
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }

            // Contact state and any pending goal attempt by this agent on either sensor are
            // cleared, so the reset is not counted as play.
            playerAgent.GetComponent<IDroneSoccerPlayerContact>()?.ResetContact();
            redGoalSensor?.ResetAttempt(playerAgent);
            blueGoalSensor?.ResetAttempt(playerAgent);
            // The camera is attached only in play mode.
            if (Application.isPlaying)
            {
                DroneSoccerThirdPersonCamera.AttachToMainCamera(
                    playerAgent.transform, attackGoal.forward, playerAgent.Role);
            }
            return true;
        }

        /// <summary>
        /// Resolves the slot to an entry in the built role arrays, and with no slot configured it
        /// succeeds with no player. It fails when the index falls outside the role array, the entry
        /// is null, the agent is not flagged human-controlled, or it still has a navigation agent.
        /// On success the agent faces its attack direction, a defender moves to its guard point,
        /// flight input is enabled and the camera follows it.
        /// </summary>
        private bool ApplyPlayerControl()
        {
            // Cleared first so a failed resolution never leaves a player from an earlier match in
            // place.
            playerAgent = null;
            if (!playerSlotConfigured)
            {
                return true;
            }

            // GetRoleAgents maps any role other than Strike or Center to the defenders.
            DroneSoccerAgent[] team = GetRoleAgents(playerSlot.Team, playerSlot.Role);
            if (team == null || playerSlot.RoleIndex < 0 || playerSlot.RoleIndex >= team.Length)
            {
                return false;
            }

            playerAgent = team[playerSlot.RoleIndex];
            if (playerAgent == null || !playerAgent.IsHumanControlled ||
                playerAgent.Navigation != null)
            {
                return false;
            }

            Transform attackGoal = GetAttackGoalAnchor(playerAgent.Team);
            Quaternion rotation = GetAttackRotation(playerAgent.Team);
            playerAgent.transform.rotation = rotation;
            // Rotation is written to both the transform and the body so physics does not restore
            // the old heading.
            Rigidbody body = playerAgent.GetComponent<Rigidbody>();
            if (body != null)
            {
                body.rotation = rotation;
            }
            // Only a defender is repositioned here; other roles are left where they are.
            if (playerAgent.Role == DroneSoccerRole.Defender)
            {
                Transform homeGoal = GetHomeGoalAnchor(playerAgent.Team);
                Vector3 start = homeGoal.position -
                                homeGoal.forward * (config.guardDistance * config.DefenderGuardDepthMultiplier);
                playerAgent.transform.position = start;
                if (body != null)
                {
                    body.position = start;
                    body.velocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
            }

            SetPlayerFlightControlEnabled(playerAgent.gameObject, true);
            if (Application.isPlaying)
            {
                DroneSoccerThirdPersonCamera.AttachToMainCamera(
                    playerAgent.transform, attackGoal.forward, playerAgent.Role);
            }
            return true;
        }

        /// <summary>
        /// Home is a team's own goal.
        /// </summary>
        private Transform GetHomeGoalAnchor(DroneSoccerTeam team)
        {
            return team == DroneSoccerTeam.Blue ? blueGoalAnchor : redGoalAnchor;
        }

        /// <summary>
        /// The attack goal is the opponent's goal.
        /// </summary>
        private Transform GetAttackGoalAnchor(DroneSoccerTeam team)
        {
            return team == DroneSoccerTeam.Blue ? redGoalAnchor : blueGoalAnchor;
        }

        /// <summary>
        /// Faces along the attack goal anchor's forward axis, flattened onto the horizontal plane.
        /// A missing anchor, or a forward whose horizontal part is shorter than 0.01 (squared
        /// length under 0.0001), gives the identity rotation instead of an undefined look rotation.
        /// </summary>
        private Quaternion GetAttackRotation(DroneSoccerTeam team)
        {
            Transform target = GetAttackGoalAnchor(team);
            Vector3 forward = target == null
                ? Vector3.zero
                : Vector3.ProjectOnPlane(target.forward, Vector3.up);
            return forward.sqrMagnitude < 0.0001f
                ? Quaternion.identity
                : Quaternion.LookRotation(forward.normalized, Vector3.up);
        }

        private DroneSoccerAgent[] GetRoleAgents(DroneSoccerTeam team,
            DroneSoccerRole role)
        {
            if (team == DroneSoccerTeam.Blue)
            {
                if (role == DroneSoccerRole.Strike)
                {
                    return blueStrikes;
                }
                return role == DroneSoccerRole.Center ? blueCenters : blueDefenders;
            }

            if (role == DroneSoccerRole.Strike)
            {
                return redStrikes;
            }
            return role == DroneSoccerRole.Center ? redCenters : redDefenders;
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first; an entry that is only a field
        /// name means that reference is missing. Which checks run depends on LineupMode and on
        /// whether teams are generated.
        /// </summary>
        public List<string> ValidateConfiguration()
        {
            var errors = new List<string>();
            Require(config, nameof(config), errors);
            Require(flightVolume, nameof(flightVolume), errors);
            Require(blueAttackMatch, nameof(blueAttackMatch), errors);
            Require(redAttackMatch, nameof(redAttackMatch), errors);
            Require(redGoalSensor, nameof(redGoalSensor), errors);
            Require(blueGoalSensor, nameof(blueGoalSensor), errors);
            Require(redGoalAnchor, nameof(redGoalAnchor), errors);
            Require(blueGoalAnchor, nameof(blueGoalAnchor), errors);

            bool oneVsOne = LineupMode == DroneSoccerLineupMode.OneVsOne;
            bool threeVsThree = LineupMode == DroneSoccerLineupMode.ThreeVsThree;
            // Modes other than OneVsOne need a striker and a defender per side, and modes other
            // than ThreeVsThree, such as FiveVsFive, also need centers. Generated lineups must
            // hold exactly two defenders, and two centers where centers are used.
            if (!oneVsOne)
            {
                Require(blueStrike, nameof(blueStrike), errors);
                Require(blueDefender, nameof(blueDefender), errors);
                Require(redStrike, nameof(redStrike), errors);
                Require(redDefender, nameof(redDefender), errors);
                Require(blueStrikeSpawn, nameof(blueStrikeSpawn), errors);
                Require(blueDefenderSpawn, nameof(blueDefenderSpawn), errors);
                Require(redStrikeSpawn, nameof(redStrikeSpawn), errors);
                Require(redDefenderSpawn, nameof(redDefenderSpawn), errors);
                ValidateAgentArray(blueStrikes, DroneSoccerRole.Strike,
                    nameof(blueStrikes), errors);
                ValidateAgentArray(blueDefenders, DroneSoccerRole.Defender,
                    nameof(blueDefenders), errors);
                ValidateAgentArray(redStrikes, DroneSoccerRole.Strike,
                    nameof(redStrikes), errors);
                ValidateAgentArray(redDefenders, DroneSoccerRole.Defender,
                    nameof(redDefenders), errors);
                if (dynamicallyGenerateTeams)
                {
                    ValidateAgentArrayCount(blueDefenders, 2, nameof(blueDefenders), errors);
                    ValidateAgentArrayCount(redDefenders, 2, nameof(redDefenders), errors);
                }

                if (!threeVsThree)
                {
                    Require(blueCenter, nameof(blueCenter), errors);
                    Require(redCenter, nameof(redCenter), errors);
                    Require(blueCenterSpawn, nameof(blueCenterSpawn), errors);
                    Require(redCenterSpawn, nameof(redCenterSpawn), errors);
                    ValidateAgentArray(blueCenters, DroneSoccerRole.Center,
                        nameof(blueCenters), errors);
                    ValidateAgentArray(redCenters, DroneSoccerRole.Center,
                        nameof(redCenters), errors);
                    if (dynamicallyGenerateTeams)
                    {
                        ValidateAgentArrayCount(blueCenters, 2, nameof(blueCenters), errors);
                        ValidateAgentArrayCount(redCenters, 2, nameof(redCenters), errors);
                    }
                }
            }
            else
            {
                // OneVsOne needs exactly one striker or defender per side. Only non-empty arrays
                // are role-checked, and a spawn is required only for a role that is present.
                ValidateOneVsOneTeam(DroneSoccerTeam.Blue, errors);
                ValidateOneVsOneTeam(DroneSoccerTeam.Red, errors);
                ValidateOptionalAgentArray(blueStrikes, DroneSoccerRole.Strike,
                    nameof(blueStrikes), errors);
                ValidateOptionalAgentArray(blueDefenders, DroneSoccerRole.Defender,
                    nameof(blueDefenders), errors);
                ValidateOptionalAgentArray(redStrikes, DroneSoccerRole.Strike,
                    nameof(redStrikes), errors);
                ValidateOptionalAgentArray(redDefenders, DroneSoccerRole.Defender,
                    nameof(redDefenders), errors);
                if (blueStrikes.Length > 0)
                {
                    Require(blueStrikeSpawn, nameof(blueStrikeSpawn), errors);
                }
                if (blueDefenders.Length > 0)
                {
                    Require(blueDefenderSpawn, nameof(blueDefenderSpawn), errors);
                }
                if (redStrikes.Length > 0)
                {
                    Require(redStrikeSpawn, nameof(redStrikeSpawn), errors);
                }
                if (redDefenders.Length > 0)
                {
                    Require(redDefenderSpawn, nameof(redDefenderSpawn), errors);
                }
            }

            if (blueAttackMatch != null && redAttackMatch != null &&
                blueAttackMatch == redAttackMatch)
            {
                errors.Add("blueAttackMatch and redAttackMatch must be different components");
            }
            if (redGoalAnchor != null && blueGoalAnchor != null &&
                redGoalAnchor == blueGoalAnchor)
            {
                errors.Add("redGoalAnchor and blueGoalAnchor must be different transforms");
            }

            ValidateDistinctAgents(errors);
            // These requirements follow the counts EnsureLineup creates: a second center spawn
            // only in FiveVsFive, a second defender spawn in every mode but OneVsOne, and the
            // player prefab only when a slot is chosen.
            if (dynamicallyGenerateTeams)
            {
                Require(strikePrefab, nameof(strikePrefab), errors);
                if (!oneVsOne && !threeVsThree)
                {
                    Require(centerPrefab, nameof(centerPrefab), errors);
                }
                Require(defenderPrefab, nameof(defenderPrefab), errors);
                if (playerSlotConfigured)
                {
                    Require(playerPrefab, nameof(playerPrefab), errors);
                }
                Require(teamsRoot, nameof(teamsRoot), errors);
                if (LineupMode == DroneSoccerLineupMode.FiveVsFive)
                {
                    Require(blueCenterSpawn2, nameof(blueCenterSpawn2), errors);
                    Require(redCenterSpawn2, nameof(redCenterSpawn2), errors);
                }
                if (!oneVsOne)
                {
                    Require(blueDefenderSpawn2, nameof(blueDefenderSpawn2), errors);
                    Require(redDefenderSpawn2, nameof(redDefenderSpawn2), errors);
                }
            }

            return errors;
        }

        /// <summary>
        /// Gives every non-null agent its team, its role and the spawn for its array index.
        /// </summary>
        private void AssignLineups()
        {
            for (int i = 0; i < blueStrikes.Length; i++)
            {
                blueStrikes[i]?.AssignLineup(
                    DroneSoccerTeam.Blue, DroneSoccerRole.Strike,
                    GetSpawn(DroneSoccerTeam.Blue, DroneSoccerRole.Strike, i));
            }
            for (int i = 0; i < blueCenters.Length; i++)
            {
                blueCenters[i]?.AssignLineup(
                    DroneSoccerTeam.Blue, DroneSoccerRole.Center,
                    GetSpawn(DroneSoccerTeam.Blue, DroneSoccerRole.Center, i));
            }
            for (int i = 0; i < blueDefenders.Length; i++)
            {
                blueDefenders[i]?.AssignLineup(
                    DroneSoccerTeam.Blue, DroneSoccerRole.Defender,
                    GetSpawn(DroneSoccerTeam.Blue, DroneSoccerRole.Defender, i));
            }

            for (int i = 0; i < redStrikes.Length; i++)
            {
                redStrikes[i]?.AssignLineup(
                    DroneSoccerTeam.Red, DroneSoccerRole.Strike,
                    GetSpawn(DroneSoccerTeam.Red, DroneSoccerRole.Strike, i));
            }
            for (int i = 0; i < redCenters.Length; i++)
            {
                redCenters[i]?.AssignLineup(
                    DroneSoccerTeam.Red, DroneSoccerRole.Center,
                    GetSpawn(DroneSoccerTeam.Red, DroneSoccerRole.Center, i));
            }
            for (int i = 0; i < redDefenders.Length; i++)
            {
                redDefenders[i]?.AssignLineup(
                    DroneSoccerTeam.Red, DroneSoccerRole.Defender,
                    GetSpawn(DroneSoccerTeam.Red, DroneSoccerRole.Defender, i));
            }
        }

        /// <summary>
        /// A null or empty array is reported by field name alone. Otherwise each null slot is
        /// reported as name[index], and each agent whose role differs is reported as a mismatch.
        /// </summary>
        private static void ValidateAgentArray(DroneSoccerAgent[] agents,
            DroneSoccerRole expectedRole, string fieldName, List<string> errors)
        {
            if (agents == null || agents.Length == 0)
            {
                errors.Add(fieldName);
                return;
            }

            for (int i = 0; i < agents.Length; i++)
            {
                DroneSoccerAgent candidate = agents[i];
                if (candidate == null)
                {
                    errors.Add($"{fieldName}[{i}]");
                }
                else if (candidate.Role != expectedRole)
                {
                    errors.Add($"{fieldName}[{i}] must use role {expectedRole}");
                }
            }
        }

        /// <summary>
        /// Same checks as ValidateAgentArray, except that an empty array is allowed.
        /// </summary>
        private static void ValidateOptionalAgentArray(DroneSoccerAgent[] agents,
            DroneSoccerRole expectedRole, string fieldName, List<string> errors)
        {
            if (agents == null || agents.Length == 0)
            {
                return;
            }

            ValidateAgentArray(agents, expectedRole, fieldName, errors);
        }

        /// <summary>
        /// Reports an error unless the array has exactly the expected length; a null array counts
        /// as wrong.
        /// </summary>
        private static void ValidateAgentArrayCount(DroneSoccerAgent[] agents,
            int expectedCount, string fieldName, List<string> errors)
        {
            if (agents == null || agents.Length != expectedCount)
            {
                errors.Add($"{fieldName} must contain {expectedCount} agents");
            }
        }

        /// <summary>
        /// Counts strikers plus defenders only, since OneVsOne lineups never fill centers; for
        /// example, one striker and one defender on Blue gives 2 and fails.
        /// </summary>
        private void ValidateOneVsOneTeam(DroneSoccerTeam team, List<string> errors)
        {
            int count = GetTeamAgentCount(team);
            if (count != 1)
            {
                errors.Add($"{team} 1v1 lineup must contain exactly one agent");
            }
        }

        private int GetTeamAgentCount(DroneSoccerTeam team)
        {
            return team == DroneSoccerTeam.Blue
                ? blueStrikes.Length + blueDefenders.Length
                : redStrikes.Length + redDefenders.Length;
        }

        /// <summary>
        /// Compares every pair across all six arrays and adds a single error at the first repeat.
        /// Null entries are skipped because they are reported elsewhere. Example: the same agent in
        /// blueStrikes and redDefenders fails.
        /// </summary>
        private void ValidateDistinctAgents(List<string> errors)
        {
            var distinct = new List<DroneSoccerAgent>();
            distinct.AddRange(blueStrikes);
            distinct.AddRange(blueCenters);
            distinct.AddRange(blueDefenders);
            distinct.AddRange(redStrikes);
            distinct.AddRange(redCenters);
            distinct.AddRange(redDefenders);
            for (int i = 0; i < distinct.Count; i++)
            {
                if (distinct[i] == null)
                {
                    continue;
                }
                for (int j = i + 1; j < distinct.Count; j++)
                {
                    if (distinct[i] == distinct[j])
                    {
                        errors.Add("Each versus lineup slot must reference a different agent");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes UnityEngine.Object, so the null test uses Unity's overloaded equality, which also
        /// treats destroyed objects as null.
        /// </summary>
        private static void Require(Object value, string fieldName, List<string> errors)
        {
            if (value == null)
            {
                errors.Add(fieldName);
            }
        }

        /// <summary>
        /// Fills the six role arrays before validation. Without generation, or when a needed prefab
        /// is missing, it wraps the single scene agents, skipping nulls, and leaves centers empty
        /// in OneVsOne and ThreeVsThree. With generation, it keeps the current instances when their
        /// count, player selection and player prefab still match, and otherwise rebuilds them.
        /// </summary>
        private void EnsureLineup()
        {
            bool oneVsOne = LineupMode == DroneSoccerLineupMode.OneVsOne;
            bool threeVsThree = LineupMode == DroneSoccerLineupMode.ThreeVsThree;
            if (!dynamicallyGenerateTeams || strikePrefab == null ||
                ((!oneVsOne && !threeVsThree) && centerPrefab == null) || defenderPrefab == null)
            {
                // In OneVsOne an agent whose role does not match its field is left out; for
                // example, a striker placed in blueDefender gives Blue no defender.
                if (oneVsOne)
                {
                    blueStrikes = blueStrike != null && blueStrike.Role == DroneSoccerRole.Strike
                        ? new[] { blueStrike }
                        : new DroneSoccerAgent[0];
                    blueCenters = new DroneSoccerAgent[0];
                    blueDefenders = blueDefender != null && blueDefender.Role == DroneSoccerRole.Defender
                        ? new[] { blueDefender }
                        : new DroneSoccerAgent[0];
                    redStrikes = redStrike != null && redStrike.Role == DroneSoccerRole.Strike
                        ? new[] { redStrike }
                        : new DroneSoccerAgent[0];
                    redCenters = new DroneSoccerAgent[0];
                    redDefenders = redDefender != null && redDefender.Role == DroneSoccerRole.Defender
                        ? new[] { redDefender }
                        : new DroneSoccerAgent[0];
                }
                else
                {
                    blueStrikes = blueStrike == null ? new DroneSoccerAgent[0] : new[] { blueStrike };
                    blueCenters = threeVsThree || blueCenter == null
                        ? new DroneSoccerAgent[0]
                        : new[] { blueCenter };
                    blueDefenders = blueDefender == null ? new DroneSoccerAgent[0] : new[] { blueDefender };
                    redStrikes = redStrike == null ? new DroneSoccerAgent[0] : new[] { redStrike };
                    redCenters = threeVsThree || redCenter == null
                        ? new DroneSoccerAgent[0]
                        : new[] { redCenter };
                    redDefenders = redDefender == null ? new DroneSoccerAgent[0] : new[] { redDefender };
                }
                return;
            }

            // OneVsOne uses one agent per side (2). FiveVsFive uses one striker, two centers and
            // two defenders per side (10). Any other mode uses one striker and two defenders per
            // side (6).
            int requiredCount = oneVsOne
                ? 2
                : LineupMode == DroneSoccerLineupMode.FiveVsFive ? 10 : 6;
            // The selection matches when a slot is set in both or in neither and, if set, points
            // at the same team, role and index.
            bool selectionMatches =
                generatedPlayerSlotConfigured == playerSlotConfigured &&
                (!playerSlotConfigured || generatedPlayerSlot.Matches(
                    playerSlot.Team, playerSlot.Role, playerSlot.RoleIndex));
            bool playerPrefabMatches = !playerSlotConfigured ||
                                       generatedPlayerPrefab == playerPrefab;
            if (generatedTeamObjects.Count != requiredCount || !selectionMatches ||
                !playerPrefabMatches)
            {
                // The scene agents are hidden so they do not fly alongside the generated ones.
                blueStrike?.gameObject.SetActive(false);
                blueCenter?.gameObject.SetActive(false);
                blueDefender?.gameObject.SetActive(false);
                redStrike?.gameObject.SetActive(false);
                redCenter?.gameObject.SetActive(false);
                redDefender?.gameObject.SetActive(false);
                ClearGeneratedLineup();
                if (oneVsOne)
                {
                    // The side given Strike gets one striker and the other side gets one defender;
                    // neither side gets centers.
                    DroneSoccerRole blueRole = GetOneVsOneRole(DroneSoccerTeam.Blue);
                    DroneSoccerRole redRole = GetOneVsOneRole(DroneSoccerTeam.Red);
                    blueStrikes = blueRole == DroneSoccerRole.Strike
                        ? CreateAgents(DroneSoccerTeam.Blue, DroneSoccerRole.Strike, strikePrefab,
                            GetSpawns(DroneSoccerTeam.Blue, DroneSoccerRole.Strike))
                        : new DroneSoccerAgent[0];
                    blueCenters = new DroneSoccerAgent[0];
                    blueDefenders = blueRole == DroneSoccerRole.Defender
                        ? CreateAgents(DroneSoccerTeam.Blue, DroneSoccerRole.Defender, defenderPrefab,
                            GetSpawns(DroneSoccerTeam.Blue, DroneSoccerRole.Defender))
                        : new DroneSoccerAgent[0];
                    redStrikes = redRole == DroneSoccerRole.Strike
                        ? CreateAgents(DroneSoccerTeam.Red, DroneSoccerRole.Strike, strikePrefab,
                            GetSpawns(DroneSoccerTeam.Red, DroneSoccerRole.Strike))
                        : new DroneSoccerAgent[0];
                    redCenters = new DroneSoccerAgent[0];
                    redDefenders = redRole == DroneSoccerRole.Defender
                        ? CreateAgents(DroneSoccerTeam.Red, DroneSoccerRole.Defender, defenderPrefab,
                            GetSpawns(DroneSoccerTeam.Red, DroneSoccerRole.Defender))
                        : new DroneSoccerAgent[0];
                }
                else
                {
                    blueStrikes = CreateAgents(
                        DroneSoccerTeam.Blue, DroneSoccerRole.Strike, strikePrefab,
                        GetSpawns(DroneSoccerTeam.Blue, DroneSoccerRole.Strike));
                    redStrikes = CreateAgents(
                        DroneSoccerTeam.Red, DroneSoccerRole.Strike, strikePrefab,
                        GetSpawns(DroneSoccerTeam.Red, DroneSoccerRole.Strike));
                    blueCenters = threeVsThree
                        ? new DroneSoccerAgent[0]
                        : CreateAgents(
                            DroneSoccerTeam.Blue, DroneSoccerRole.Center, centerPrefab,
                            GetSpawns(DroneSoccerTeam.Blue, DroneSoccerRole.Center));
                    redCenters = threeVsThree
                        ? new DroneSoccerAgent[0]
                        : CreateAgents(
                            DroneSoccerTeam.Red, DroneSoccerRole.Center, centerPrefab,
                            GetSpawns(DroneSoccerTeam.Red, DroneSoccerRole.Center));
                    blueDefenders = CreateAgents(
                        DroneSoccerTeam.Blue, DroneSoccerRole.Defender, defenderPrefab,
                        GetSpawns(DroneSoccerTeam.Blue, DroneSoccerRole.Defender));
                    redDefenders = CreateAgents(
                        DroneSoccerTeam.Red, DroneSoccerRole.Defender, defenderPrefab,
                        GetSpawns(DroneSoccerTeam.Red, DroneSoccerRole.Defender));
                }
                // Single references are pointed at the first generated agent of each role so the
                // public accessors and later validation see them.
                blueStrike = blueStrikes.Length > 0 ? blueStrikes[0] : null;
                blueCenter = blueCenters.Length > 0 ? blueCenters[0] : null;
                blueDefender = blueDefenders.Length > 0 ? blueDefenders[0] : null;
                redStrike = redStrikes.Length > 0 ? redStrikes[0] : null;
                redCenter = redCenters.Length > 0 ? redCenters[0] : null;
                redDefender = redDefenders.Length > 0 ? redDefenders[0] : null;
                // Records what this lineup was built for, so the next start can reuse it.
                generatedPlayerSlot = playerSlot;
                generatedPlayerSlotConfigured = playerSlotConfigured;
                generatedPlayerPrefab = playerSlotConfigured ? playerPrefab : null;
            }
        }

        /// <summary>
        /// Without a player, Blue strikes and Red defends. With a player, the player's team takes
        /// the player's role and the other team takes the opposite: a Strike player faces a
        /// Defender, and any other player role faces a Strike.
        /// </summary>
        private DroneSoccerRole GetOneVsOneRole(DroneSoccerTeam team)
        {
            if (!playerSlotConfigured)
            {
                return team == DroneSoccerTeam.Blue
                    ? DroneSoccerRole.Strike
                    : DroneSoccerRole.Defender;
            }
            return playerSlot.Team == team
                ? playerSlot.Role
                : playerSlot.Role == DroneSoccerRole.Strike
                    ? DroneSoccerRole.Defender
                    : DroneSoccerRole.Strike;
        }

        /// <summary>
        /// Creates one agent per spawn; a spawn that yields no agent leaves a null entry, which
        /// validation then reports.
        /// </summary>
        private DroneSoccerAgent[] CreateAgents(
            DroneSoccerTeam team,
            DroneSoccerRole role,
            GameObject prefab,
            Transform[] spawns)
        {
            var result = new DroneSoccerAgent[spawns.Length];
            for (int i = 0; i < spawns.Length; i++)
            {
                result[i] = CreateAgent(team, role, prefab, spawns[i], i);
            }

            return result;
        }

        /// <summary>
        /// Returns null for a missing spawn or prefab, or for an instance that lacks the needed
        /// components. The instance is placed on the ground below the spawn, keeps the spawn's
        /// rotation, and is parented under teamsRoot.
        /// </summary>
        private DroneSoccerAgent CreateAgent(
            DroneSoccerTeam team,
            DroneSoccerRole role,
            GameObject aiPrefab,
            Transform spawn,
            int roleIndex)
        {
            if (spawn == null)
            {
                return null;
            }

            // The slot matching this team, role and index uses playerPrefab; every other slot uses
            // the role's AI prefab.
            bool isPlayer = playerSlotConfigured && playerSlot.Matches(team, role, roleIndex);
            GameObject prefab = isPlayer ? playerPrefab : aiPrefab;
            if (prefab == null)
            {
                return null;
            }
            Vector3 startPosition = ResolveGroundStartPosition(spawn.position);
            GameObject instance = Object.Instantiate(
                prefab,
                startPosition,
                spawn.rotation,
                teamsRoot);
            // roleIndex is zero-based, so names count from 1, as in Blue Strike 1.
            instance.name = $"{team} {role} {roleIndex + 1}";
            DroneSoccerAgent agent = instance.GetComponent<DroneSoccerAgent>();
            if (isPlayer)
            {
                // A player instance carrying a navigation agent is destroyed and its slot left
                // empty.
                if (instance.GetComponent<DroneNavigationAgent>() != null)
                {
                    Debug.LogError(
                        "The dedicated player prefab must not contain DroneNavigationAgent.",
                        instance);
                    DestroyGeneratedObject(instance);
                    return null;
                }
                // A player prefab may lack DroneSoccerAgent and gets one added, whereas an AI
                // instance without one is discarded.
                if (agent == null)
                {
                    agent = instance.AddComponent<DroneSoccerAgent>();
                }
            }
            else if (agent == null)
            {
                DestroyGeneratedObject(instance);
                return null;
            }

            // Tracked before the further checks so that ClearGeneratedLineup can destroy it; the
            // navigation failure below removes it again.
            generatedTeamObjects.Add(instance);
            // Motion and power are reset so the drone starts still and disarmed; TryStartMatch
            // arms the player once the match runs.
            ResetInitialMotionAndPower(instance);
            ApplyTeamColor(instance, team);
            agent.AssignLineup(team, role, spawn);
            // An AI agent must expose Navigation; otherwise the instance is untracked, destroyed
            // and null is returned.
            if (!isPlayer && agent.Navigation == null)
            {
                Debug.LogError(
                    $"AI prefab for {role} must contain DroneNavigationAgent.",
                    instance);
                generatedTeamObjects.Remove(instance);
                DestroyGeneratedObject(instance);
                return null;
            }
            // The human agent is flagged and its flight input enabled here, and ApplyPlayerControl
            // checks it again at start.
            if (isPlayer)
            {
                agent.SetHumanControlled(true);
                SetPlayerFlightControlEnabled(instance, true);
            }
            return agent;
        }

        /// <summary>
        /// Finds input behaviours by full type name, so no compile-time reference to that type is
        /// needed. Inactive children are searched too, and every match is toggled.
        /// </summary>
        private static void SetPlayerFlightControlEnabled(
            GameObject instance,
            bool enabled)
        {
            const string controllerType = "Drone.DroneInputController";
            Behaviour[] behaviours = instance.GetComponentsInChildren<Behaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                Behaviour behaviour = behaviours[i];
                if (behaviour != null && behaviour.GetType().FullName == controllerType)
                {
                    behaviour.enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Sets the public armed field on the first behaviour of the named physics type and returns
        /// true only when it was written. A missing instance, component or field returns false.
        /// </summary>
        private static bool SetPlayerFlightPhysicsArmed(GameObject instance, bool armed)
        {
            if (instance == null)
            {
                return false;
            }

            Behaviour[] behaviours = instance.GetComponentsInChildren<Behaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                Behaviour behaviour = behaviours[i];
                if (behaviour == null ||
                    behaviour.GetType().FullName != "LeafDronePhysics.YeDronePhysics")
                {
                    continue;
                }
                System.Reflection.FieldInfo field = behaviour.GetType().GetField("armed");
                if (field == null)
                {
                    return false;
                }
                field.SetValue(behaviour, armed);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Casts a ray down from just above the formation point, ignoring triggers and any collider
        /// belonging to a drone agent, and takes the nearest remaining hit as ground. With no hit
        /// it uses the flight volume floor, or the formation height minus clearance. Example:
        /// clearance 0.35, floor 0 and formation y 3 cast from 3.05 over 5.05 units, and ground hit
        /// at 0.2 gives y 0.55.
        /// </summary>
        private Vector3 ResolveGroundStartPosition(Vector3 formationPosition)
        {
            float clearance = Mathf.Max(0.01f, config != null ? config.groundSpawnClearance : 0.35f);
            float fallback = flightVolume != null
                ? flightVolume.WorldBounds.min.y
                : formationPosition.y - clearance;
            Vector3 probeOrigin = formationPosition + Vector3.up * 0.05f;
            float distance = Mathf.Max(1f, probeOrigin.y - fallback + 2f);
            RaycastHit[] hits = Physics.RaycastAll(
                probeOrigin,
                Vector3.down,
                distance,
                Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits in no set order, so the nearest one is tracked by hand.
            float nearest = float.PositiveInfinity;
            float groundY = fallback;
            bool found = false;
            for (int i = 0; i < hits.Length; i++)
            {
                RaycastHit hit = hits[i];
                if (hit.collider == null ||
                    hit.collider.GetComponentInParent<DroneSoccerAgent>() != null ||
                    hit.distance >= nearest)
                {
                    continue;
                }
                nearest = hit.distance;
                groundY = hit.point.y;
                found = true;
            }
            return CalculateGroundStartPosition(
                formationPosition, found ? groundY : fallback, clearance);
        }

        /// <summary>
        /// Keeps x and z and sets the height to ground plus clearance, with clearance at least
        /// 0.01; for example, ground 1.2 and clearance 0.35 give 1.55.
        /// </summary>
        public static Vector3 CalculateGroundStartPosition(
            Vector3 formationPosition,
            float groundSurfaceY,
            float clearance)
        {
            formationPosition.y = groundSurfaceY + Mathf.Max(0.01f, clearance);
            return formationPosition;
        }

        /// <summary>
        /// Clears leftover dynamics and switches off the motor, prop and arming
        /// state of the drone controllers.
        /// </summary>
        private static void ResetInitialMotionAndPower(GameObject instance)
        {
            foreach (Rigidbody body in instance.GetComponentsInChildren<Rigidbody>(true))
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }

            // Controllers are matched by full type name through reflection, and any missing
            // property or field is skipped.
            foreach (Behaviour behaviour in instance.GetComponentsInChildren<Behaviour>(true))
            {
                if (behaviour == null)
                {
                    continue;
                }

                System.Type type = behaviour.GetType();
                if (type.FullName == "Drone.DroneController")
                {
                    PropertyInfo motorOn = type.GetProperty("IsMotorOn");
                    FieldInfo propSpin = type.GetField("IsPropSpin");
                    motorOn?.SetValue(behaviour, false, null);
                    propSpin?.SetValue(behaviour, false);
                }
                else if (type.FullName == "Drone.DroneInputController")
                {
                    type.GetField("IsGeneralMotorOn")?.SetValue(behaviour, false);
                }
                else if (type.FullName == "LeafDronePhysics.YeDronePhysics")
                {
                    type.GetField("armed")?.SetValue(behaviour, false);
                }
            }
        }

        /// <summary>
        /// Unbinds the third-person camera if it follows the player, forgets the player and the
        /// generated-selection snapshot, then destroys every tracked instance, so the next
        /// EnsureLineup rebuilds.
        /// </summary>
        private void ClearGeneratedLineup()
        {
            if (Application.isPlaying)
            {
                DroneSoccerThirdPersonCamera playerCamera =
                    FindObjectOfType<DroneSoccerThirdPersonCamera>();
                if (playerCamera != null && playerAgent != null &&
                    playerCamera.Target == playerAgent.transform)
                {
                    playerCamera.Bind(null, false);
                }
            }
            playerAgent = null;
            generatedPlayerSlotConfigured = false;
            generatedPlayerPrefab = null;
            for (int i = 0; i < generatedTeamObjects.Count; i++)
            {
                DestroyGeneratedObject(generatedTeamObjects[i]);
            }

            generatedTeamObjects.Clear();
        }

        /// <summary>
        /// In play mode the object is deactivated at once because Destroy only takes effect at the
        /// end of the frame. Outside play mode DestroyImmediate is used, since Destroy is not
        /// allowed in edit mode.
        /// </summary>
        private static void DestroyGeneratedObject(GameObject instance)
        {
            if (instance == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                instance.SetActive(false);
                Destroy(instance);
            }
            else
            {
                DestroyImmediate(instance);
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a single spawn is used for a striker, for a
        /// center outside FiveVsFive, and for any role in OneVsOne. Defenders in other modes and
        /// centers in FiveVsFive get two spawns. A missing second spawn yields only the first, and
        /// a missing first spawn in the single case yields an empty array.
        /// </summary>
        private Transform[] GetSpawns(DroneSoccerTeam team, DroneSoccerRole role)
        {
            Transform first = GetSpawn(team, role, 0);
            if (role == DroneSoccerRole.Strike || role == DroneSoccerRole.Center &&
                LineupMode != DroneSoccerLineupMode.FiveVsFive ||
                LineupMode == DroneSoccerLineupMode.OneVsOne)
            {
                return first == null ? new Transform[0] : new[] { first };
            }

            Transform second = GetSpawn(team, role, 1);
            return second == null ? new[] { first } : new[] { first, second };
        }

        /// <summary>
        /// Strikers ignore the index; for centers and defenders, index 0 selects the primary spawn
        /// and any other index selects the second.
        /// </summary>
        private Transform GetSpawn(
            DroneSoccerTeam team,
            DroneSoccerRole role,
            int index)
        {
            if (team == DroneSoccerTeam.Blue)
            {
                if (role == DroneSoccerRole.Strike)
                {
                    return blueStrikeSpawn;
                }

                if (role == DroneSoccerRole.Center)
                {
                    return index == 0 ? blueCenterSpawn : blueCenterSpawn2;
                }

                return index == 0 ? blueDefenderSpawn : blueDefenderSpawn2;
            }

            if (role == DroneSoccerRole.Strike)
            {
                return redStrikeSpawn;
            }

            if (role == DroneSoccerRole.Center)
            {
                return index == 0 ? redCenterSpawn : redCenterSpawn2;
            }

            return index == 0 ? redDefenderSpawn : redDefenderSpawn2;
        }

        /// <summary>
        /// Null arrays and out-of-range indices give null.
        /// </summary>
        private static Transform GetArrayItem(Transform[] values, int index)
        {
            return values != null && index >= 0 && index < values.Length
                ? values[index]
                : null;
        }

        /// <summary>
        /// Tints each renderer through a MaterialPropertyBlock, so shared materials are not
        /// modified. Both _BaseColor and _Color are set to cover shaders that use either name.
        /// </summary>
        private static void ApplyTeamColor(GameObject instance, DroneSoccerTeam team)
        {
            Color color = team == DroneSoccerTeam.Blue
                ? new Color(0.08f, 0.28f, 1f, 1f)
                : new Color(0.9f, 0.08f, 0.06f, 1f);
            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>(true);
            var block = new MaterialPropertyBlock();
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (IsBackDirectionMarker(renderer.transform))
                {
                    continue;
                }
                // The block is cleared and then reloaded from this renderer, so overrides already
                // on it are kept and nothing carries over from the previous renderer.
                block.Clear();
                renderer.GetPropertyBlock(block);
                block.SetColor("_BaseColor", color);
                block.SetColor("_Color", color);
                renderer.SetPropertyBlock(block);
            }
        }

        /// <summary>
        /// Walks from the renderer up through every parent, so any renderer under an object named
        /// Back, in any letter case, keeps its own colour.
        /// </summary>
        private static bool IsBackDirectionMarker(Transform target)
        {
            for (Transform current = target; current != null; current = current.parent)
            {
                if (string.Equals(current.name, "Back", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
