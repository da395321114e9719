/*
 * Runs one drone soccer player as a role-specific state machine that, each frame, turns the
 * drone's current state into navigation goals for its DroneNavigationAgent. Configure or
 * AssignLineup set the role and home, Initialize wires in the match, config, flight volume, attack
 * goal and two other agents, and OnMatchPhaseChanged resets per-round fields and picks the opening
 * state. Tick then handles the frame gate, reverse goal entry, stuck recovery and state timeouts
 * before dispatching to the Strike, Center or Defender update. Every state change goes through
 * TransitionTo, which also resets per-state fields, locks Center targets for the current strategy
 * attempt and plans the staged route home. While a human controls the drone, navigation is
 * disabled and the agent stays in PlayerControlled.
 */
using System;
using UnityEngine;

#nullable disable
namespace DroneSoccerAI
{
    /// <summary>
    /// Strike reads secondaryOther as the defender to beat. Center pushes secondaryOther and
    /// follows primaryOther's lane as its partner. Defender watches primaryOther as the striker.
    /// </summary>
    public sealed class DroneSoccerAgent : MonoBehaviour
    {
        /// <summary>
        /// Stages of the route home around the goal ring. NavigateHome moves to the next stage each
        /// time the drone arrives within twice the arrival radius. The bypass stages end in Direct,
        /// which flies to the spawn point or, when returnToAttackFront is set, to the attack front.
        /// </summary>
        private enum HomeReturnStage
        {
            Direct,
            ClearGoalExterior,
            MoveOutsideAperture,
            CrossOutsideAperture
        }

        [SerializeField] private DroneSoccerRole role;
        [SerializeField] private DroneSoccerTeam team;
        [SerializeField] private Transform spawnPoint;
        [SerializeField] private DroneNavigationAgent navigation;
        /// <summary>
        /// These behaviours are enabled only while a human controls the drone. Awake switches them
        /// off, and Configure and SetHumanControlled set them to match the human-control flag.
        /// </summary>
        [SerializeField] private Behaviour[] disableWhileAIControls;
        private DroneSoccerMatchController match;
        private DroneSoccerAIConfig config;
        private DroneFlightVolume flightVolume;
        private Transform goalAnchor;
        /// <summary>
        /// Read by Defender as the striker to track, and by Center as the partner whose lane it
        /// screens.
        /// </summary>
        private DroneSoccerAgent primaryOther;
        /// <summary>
        /// Read by Strike and Center as the defender, both for contact policies and for collision
        /// bookkeeping.
        /// </summary>
        private DroneSoccerAgent secondaryOther;
        /// <summary>
        /// Seconds spent in the current state. TransitionTo resets it, and it drives every state
        /// timeout in this class.
        /// </summary>
        private float stateTime;
        /// <summary>
        /// Seconds the drone has stayed continuously inside the home radius. Any frame spent
        /// outside that radius resets it to zero.
        /// </summary>
        private float homeStableTime;
        /// <summary>
        /// Lateral offset in the goal plane that the striker aims through. AdvanceStrategyAttempt
        /// zeroes it, so after a failed attempt the goal centre is the default.
        /// </summary>
        private Vector3 selectedLaneOffset;
        private Vector3 recoveryTarget;
        /// <summary>
        /// Current leg of the home route. PrepareHomeReturnRoute chooses it and NavigateHome
        /// advances it.
        /// </summary>
        private HomeReturnStage homeReturnStage;
        /// <summary>
        /// Sideways offset from the goal axis, one bypass radius along a goal axis, used to pass
        /// outside the ring.
        /// </summary>
        private Vector3 homeBypassOffset;
        /// <summary>
        /// Distance past the goal plane, along goalAnchor.forward, that the ClearGoalExterior leg
        /// flies to.
        /// </summary>
        private float homeExteriorDepth;
        /// <summary>
        /// Bypass axis index (0 to 3) used by the previous home route. The value -1 means none has
        /// been picked yet, so no axis is excluded.
        /// </summary>
        private int lastHomeBypassDirection = -1;
        /// <summary>
        /// Failure counter for the current round, reset in Preparing. It rotates lane candidates
        /// and the Center push axis, and a change in it invalidates every locked Center target.
        /// </summary>
        private int strategyAttempt;
        /// <summary>
        /// The three attempt markers start at -1 so they differ from strategyAttempt (0) and force
        /// the first computation. Each locked value is recomputed only when its marker no longer
        /// equals strategyAttempt.
        /// </summary>
        private int centerPushDirectionAttempt = -1;
        private int centerChargeTargetAttempt = -1;
        private int centerDislodgeTargetAttempt = -1;
        /// <summary>
        /// First frame on which Tick may act after the round starts. The value -1 means no gate.
        /// </summary>
        private int movementReleaseFrame = -1;
        private bool goalAttemptActive;
        /// <summary>
        /// When set, the home route ends at a point in front of the goal on the approach side
        /// instead of at the spawn point.
        /// </summary>
        private bool returnToAttackFront;
        /// <summary>
        /// Set once the striker reaches the attack front. ChooseLane then clears
        /// strikeForwardDashStarted only when this flag is set.
        /// </summary>
        private bool attackFrontReady;
        private bool strikeForwardDashStarted;
        /// <summary>
        /// Set by collision callbacks while in DashThrough. Entering DashThrough clears it again.
        /// </summary>
        private bool strikeContactedDefender;
        private float strikeDefenderContactTime;
        /// <summary>
        /// Signed plane distance from the previous check, used to detect a move from the far side
        /// of the goal plane back through it.
        /// </summary>
        private float previousStrikeGoalSignedDistance;
        private bool hasPreviousStrikeGoalSignedDistance;
        private bool centerContactedDefender;
        private Vector3 centerContactPosition;
        /// <summary>
        /// Largest distance the defender has moved along the locked push direction since the first
        /// contact.
        /// </summary>
        private float centerDefenderDisplacement;
        private Vector3 centerPushDirection;
        private Vector3 centerChargeTarget;
        private float centerChargeDistance;
        private Vector3 centerDislodgeTarget;
        private Vector3 strikeWanderTarget;
        private float strikeWanderNextChangeTime;
        private bool strikeWanderTargetActive;
        /// <summary>
        /// Random sideways offset added to the attack-front target after a blocked dash, so the
        /// retry starts from a different spot.
        /// </summary>
        private Vector3 strikeRetryRetreatOffset;
        private Vector3 strikeChargeRetreatTarget;
        /// <summary>
        /// Active while the striker backs away from a defender hugging it during alignment.
        /// Completed stops further retreats until the next ChooseLane.
        /// </summary>
        private bool strikeChargeRetreatActive;
        private bool strikeChargeRetreatCompleted;
        private bool isHumanControlled;
        /// <summary>
        /// Seconds since the defender last sampled the striker. Because of this, the defender
        /// reacts to data up to one reaction interval old.
        /// </summary>
        private float defenderObservationAge;
        private bool hasDefenderObservation;
        private Vector3 observedStrikePosition;
        private Vector3 observedStrikeVelocity;

        public DroneSoccerRole Role => this.role;
        public DroneSoccerTeam Team => this.team;
        public Transform SpawnPoint => this.spawnPoint;
        public DroneSoccerAgentStateId State { get; private set; }
        /// <summary>
        /// Home radius is max(0.5, 2 × arrivalRadius), or 0.5 without a config. For example, an
        /// arrivalRadius of 0.4 gives 0.8. The drone must also have stayed inside that radius for
        /// at least 0.2 s, as counted by UpdateHomeStability.
        /// </summary>
        public bool IsHomeStable => this.spawnPoint != null && this.navigation != null && Vector3.Distance(this.transform.position, this.spawnPoint.position) <= Mathf.Max(0.5f, this.config != null ? this.config.arrivalRadius * 2f : 0.5f) && this.homeStableTime >= 0.2000000029802322;
        public DroneNavigationAgent Navigation => this.navigation;
        /// <summary>
        /// Falls back to the drone's own position when there is no navigation agent, so callers
        /// always get a point.
        /// </summary>
        public Vector3 NavigationTarget => !(this.navigation != null) ? this.transform.position : this.navigation.CurrentTarget;
        public int StrategyAttempt => this.strategyAttempt;
        public string LastTransitionReason { get; private set; } = "Not initialized";
        public int DefenderContactCount { get; private set; }
        public bool IsHumanControlled => this.isHumanControlled;

        public bool IsGoalAttemptActive => this.goalAttemptActive;

        public bool HasStartedForwardDash => this.role == DroneSoccerRole.Strike && this.strikeForwardDashStarted;

        public bool IsAttackFrontReady => this.role == DroneSoccerRole.Strike && this.attackFrontReady;

        /// <summary>
        /// The threshold is max(0.1, 0.75 × agentCollisionRadius). For example, a radius of 0.3
        /// requires the defender to have moved 0.225 along the push axis since first contact.
        /// Without a config the threshold is 0.25.
        /// </summary>
        public bool HasOpenedGoalLane => this.role == DroneSoccerRole.Center
            && this.centerContactedDefender
            && this.centerDefenderDisplacement >= Mathf.Max(0.1f, this.config != null ? this.config.agentCollisionRadius * 0.75f : 0.25f);

        /// <summary>
        /// Sets the role, home and navigation without touching team or match wiring. The given
        /// behaviours are switched to the current human-control flag right away, and the role
        /// ribbon is refreshed.
        /// </summary>
        public void Configure(
        DroneSoccerRole assignedRole,
        Transform home,
        DroneNavigationAgent navigationAgent,
        Behaviour[] behavioursToDisable = null)
        {
            this.role = assignedRole;
            this.spawnPoint = home;
            this.navigation = navigationAgent;
            this.disableWhileAIControls = behavioursToDisable;
            if (behavioursToDisable != null)
            {
                for (int index = 0; index < behavioursToDisable.Length; ++index)
                {
                    if (behavioursToDisable[index] != null)
                        behavioursToDisable[index].enabled = this.isHumanControlled;
                }
            }
            this.UpdateRoleMarker();
        }

        /// <summary>
        /// Changes team, role and home between rounds. It does not change the human-control flag or
        /// the listed behaviours, and it fetches a navigation component only if none is set.
        /// </summary>
        public void AssignLineup(DroneSoccerTeam assignedTeam, DroneSoccerRole assignedRole, Transform home)
        {
            this.team = assignedTeam;
            this.role = assignedRole;
            this.spawnPoint = home;
            if (this.navigation == null)
                this.navigation = this.GetComponent<DroneNavigationAgent>();
            this.UpdateRoleMarker();
        }

        /// <summary>
        /// Clears the navigation goal before enabling or disabling the component, so AI control
        /// resumes with no stale goal. The transition to PlayerControlled or Ready then goes
        /// through TransitionTo like any other state change.
        /// </summary>
        public void SetHumanControlled(bool humanControlled)
        {
            this.isHumanControlled = humanControlled;
            if (this.navigation == null)
                this.navigation = this.GetComponent<DroneNavigationAgent>();
            if (this.navigation != null)
            {
                this.navigation.ClearGoal();
                this.navigation.enabled = !humanControlled;
            }

            if (this.disableWhileAIControls != null)
            {
                for (int index = 0; index < this.disableWhileAIControls.Length; ++index)
                {
                    Behaviour controlledBehaviour = this.disableWhileAIControls[index];
                    if (controlledBehaviour != null)
                        controlledBehaviour.enabled = humanControlled;
                }
            }
            this.TransitionTo(humanControlled ? DroneSoccerAgentStateId.PlayerControlled : DroneSoccerAgentStateId.Ready,
            humanControlled ? "Player control enabled" : "AI control enabled");
        }

        /// <summary>
        /// Starts with every listed behaviour off, which matches the default AI-controlled state
        /// until SetHumanControlled or Configure says otherwise.
        /// </summary>
        private void Awake()
        {
            if (this.disableWhileAIControls != null)
            {
                for (int index = 0; index < this.disableWhileAIControls.Length; ++index)
                {
                    if (this.disableWhileAIControls[index] != null)
                        this.disableWhileAIControls[index].enabled = false;
                }
            }
            this.UpdateRoleMarker();
        }

        /// <summary>
        /// Shows the "ribbon" object under the "Back" child only for the Strike role. If either
        /// object is missing, nothing happens.
        /// </summary>
        private void UpdateRoleMarker()
        {
            Transform back = FindChildByName(this.transform, "Back");
            if (back == null)
                return;

            Transform ribbon = FindChildByName(back, "ribbon");
            if (ribbon != null)
                ribbon.gameObject.SetActive(this.role == DroneSoccerRole.Strike);
        }

        /// <summary>
        /// Searches all descendants, including inactive ones and the root itself, ignoring case,
        /// and returns the first match in GetComponentsInChildren order, or null.
        /// </summary>
        private static Transform FindChildByName(Transform root, string targetName)
        {
            if (root == null)
                return null;

            Transform[] candidates = root.GetComponentsInChildren<Transform>(true);
            for (int index = 0; index < candidates.Length; index++)
            {
                if (string.Equals(candidates[index].name, targetName, StringComparison.OrdinalIgnoreCase))
                    return candidates[index];
            }

            return null;
        }

        /// <summary>
        /// Must run before Tick does anything, because Tick returns early while config is null.
        /// Call it again to rewire the agent for a new match.
        /// </summary>
        public void Initialize(
          DroneSoccerMatchController controller,
          DroneSoccerAIConfig aiConfig,
          DroneFlightVolume volume,
          Transform attackGoal,
          DroneSoccerAgent firstOther,
          DroneSoccerAgent secondOther)
        {
            this.match = controller;
            this.config = aiConfig;
            this.flightVolume = volume;
            this.goalAnchor = attackGoal;
            this.primaryOther = firstOther;
            this.secondaryOther = secondOther;
            // Drops any old striker sample so the defender samples fresh on its next update.
            hasDefenderObservation = false;
            if (this.navigation == null)
                this.navigation = this.GetComponent<DroneNavigationAgent>();
            this.EnsureAgentCollisionCollider(aiConfig);
            Rigidbody body = this.GetComponent<Rigidbody>();
            // Interpolation is set only for AI drones. The collision response is added on demand
            // and configured whenever a Rigidbody exists, whoever controls the drone.
            if (body != null)
            {
                if (!this.isHumanControlled)
                    body.interpolation = RigidbodyInterpolation.Interpolate;
                DroneSoccerCollisionResponse soccerCollisionResponse = this.GetComponent<DroneSoccerCollisionResponse>();
                if (soccerCollisionResponse == null)
                    soccerCollisionResponse = this.gameObject.AddComponent<DroneSoccerCollisionResponse>();
                soccerCollisionResponse.Configure(aiConfig);
            }
            if (this.isHumanControlled)
            {
                this.TransitionTo(DroneSoccerAgentStateId.PlayerControlled, "Initialized");
            }
            else
            {
                // An AI drone without navigation cannot move, so it is parked in Disabled and an
                // error is logged.
                if (this.navigation == null)
                {
                    Debug.LogError("DroneSoccerAgent AI initialization requires DroneNavigationAgent.", this);
                    this.TransitionTo(DroneSoccerAgentStateId.Disabled, "AI Navigation missing");
                }
                else
                {
                    // The navigation agent is configured before the Ready transition, so the first
                    // goal set from the new state uses this volume and config.
                    this.navigation.Configure(volume, aiConfig);
                    this.TransitionTo(DroneSoccerAgentStateId.Ready, "Initialized");
                }
            }
        }

        /// <summary>
        /// A human-controlled drone only has its goal cleared. An AI drone is stopped dead and then
        /// moved to the state that fits the phase.
        /// </summary>
        public void OnMatchPhaseChanged(DroneSoccerMatchPhase phase)
        {
            if (isHumanControlled)
            {
                this.navigation?.ClearGoal();
                this.TransitionTo(DroneSoccerAgentStateId.PlayerControlled, "Player retains control");
                return;
            }
            this.StopNavigationForPhaseTransition();
            hasDefenderObservation = false;
            switch (phase)
            {
                case DroneSoccerMatchPhase.Disabled:
                    this.TransitionTo(DroneSoccerAgentStateId.Disabled, "Match disabled");
                    break;
                // Clears all per-round Strike fields and, for Center, the locked targets and
                // contact data, so the next round starts at attempt 0 with nothing locked.
                case DroneSoccerMatchPhase.Preparing:
                    this.strategyAttempt = 0;
                    this.strikeWanderTargetActive = false;
                    this.strikeWanderNextChangeTime = 0f;
                    this.strikeRetryRetreatOffset = Vector3.zero;
                    this.strikeChargeRetreatTarget = Vector3.zero;
                    this.strikeChargeRetreatActive = false;
                    this.strikeChargeRetreatCompleted = false;
                    this.strikeForwardDashStarted = false;
                    this.strikeContactedDefender = false;
                    strikeDefenderContactTime = 0f;
                    previousStrikeGoalSignedDistance = 0f;
                    hasPreviousStrikeGoalSignedDistance = false;
                    if (this.role == DroneSoccerRole.Center)
                    {
                        this.DefenderContactCount = 0;
                        this.centerPushDirection = Vector3.zero;
                        this.centerPushDirectionAttempt = -1;
                        this.centerChargeTarget = Vector3.zero;
                        this.centerChargeDistance = 0f;
                        this.centerChargeTargetAttempt = -1;
                        this.centerDislodgeTarget = Vector3.zero;
                        this.centerDislodgeTargetAttempt = -1;
                        centerContactPosition = Vector3.zero;
                        centerDefenderDisplacement = 0;
                    }
                    returnToAttackFront = false;
                    attackFrontReady = false;
                    this.TransitionTo(DroneSoccerAgentStateId.Ready, "Round preparing");
                    break;
                case DroneSoccerMatchPhase.Playing:
                    // Gates Tick until the next frame, so the opening state entered here does not
                    // move the drone in the frame the phase changed. Outside play mode the gate is
                    // off.
                    movementReleaseFrame = Application.isPlaying ? Time.frameCount + 1 : -1;
                    this.TransitionTo(this.GetOpeningState(), "Round started");
                    break;
                // All end-of-round phases send the drone home by the normal spawn route, with no
                // attack-front return.
                case DroneSoccerMatchPhase.GoalConfirmed:
                case DroneSoccerMatchPhase.DefenseTimeout:
                case DroneSoccerMatchPhase.Resetting:
                    returnToAttackFront = false;
                    attackFrontReady = false;
                    this.TransitionTo(DroneSoccerAgentStateId.ReturnHome, "Round ended");
                    break;
            }
        }

        /// <summary>
        /// Teleports the drone to its spawn through SafeReset and leaves it in Ready.
        /// Human-controlled drones are left alone.
        /// </summary>
        public void ForceHome()
        {
            if (isHumanControlled)
                return;
            this.navigation.SafeReset(this.spawnPoint);
            this.TransitionTo(DroneSoccerAgentStateId.Ready, "Reset timeout safety teleport");
        }

        /// <summary>
        /// Strike-only. The striker goes home to the attack front rather than the spawn point, so
        /// it can start another goal attempt without a full reset.
        /// </summary>
        public void BeginGoalLoopReset()
        {
            if (isHumanControlled || role != DroneSoccerRole.Strike)
                return;

            returnToAttackFront = true;
            attackFrontReady = false;
            goalAttemptActive = false;
            TransitionTo(DroneSoccerAgentStateId.ReturnHome, "Goal scored; reset to attack front");
        }

        /// <summary>
        /// Besides clearing the goal, it zeroes both velocities, so the drone does not drift into
        /// the next phase.
        /// </summary>
        private void StopNavigationForPhaseTransition()
        {
            this.navigation?.ClearGoal();
            if (this.navigation?.Body == null)
                return;
            this.navigation.Body.velocity = Vector3.zero;
            this.navigation.Body.angularVelocity = Vector3.zero;
        }

        private void Update() => this.Tick(Time.deltaTime);

        /// <summary>
        /// The order matters: the frame gate, clocks and home stability come first, then reverse
        /// goal entry, then stuck handling by state, then the timeout, then the per-role update.
        /// Any earlier branch that returns skips everything after it for this frame.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (isHumanControlled || this.navigation == null || this.config == null)
                return;
            // During play, Tick does nothing until movementReleaseFrame.
            if (Application.isPlaying && this.match != null && this.match.Phase == DroneSoccerMatchPhase.Playing && Time.frameCount < movementReleaseFrame)
                return;
            this.stateTime += Mathf.Max(0.0f, deltaTime);
            defenderObservationAge += Mathf.Max(0.0f, deltaTime);
            // Negative deltas are clamped to zero, so a bad delta cannot rewind any timer.
            this.UpdateHomeStability(Mathf.Max(0.0f, deltaTime));
            // Checked before stuck handling, so a striker slipping back through the goal is moved
            // out even when navigation also reports it stuck.
            if (ShouldPreventReverseGoalIngress())
            {
                PreventReverseGoalIngress();
                return;
            }
            // Contact time counts only during the dash after contact. Entering DashThrough resets
            // it, and IsStrikeFullyBlockedByDefender compares it with its threshold.
            if (role == DroneSoccerRole.Strike && State == DroneSoccerAgentStateId.DashThrough && strikeContactedDefender)
                strikeDefenderContactTime += Mathf.Max(0.0f, deltaTime);
            // A stuck drone on its way home first gets a fresh bypass route with a new axis. Only
            // when navigation asks for a safe reset is it teleported home.
            if (this.navigation.IsStuck && this.State == DroneSoccerAgentStateId.ReturnHome)
            {
                if (this.navigation.RequiresSafeReset)
                {
                    RecoverReturnHomeStuck();
                    return;
                }
                this.navigation.AcknowledgeStuck();
                PrepareHomeReturnRoute();
                this.stateTime = 0.0f;
            }
            // A dash stopped by the defender is treated as a blocked attack, not a navigation
            // fault, so the striker retreats to retry instead of entering Recover.
            if (this.navigation.IsStuck && this.role == DroneSoccerRole.Strike && this.State == DroneSoccerAgentStateId.DashThrough && this.IsStrikeFullyBlockedByDefender())
            {
                this.BeginStrikeBlockedRetreat();
                return;
            }
            // Any other stuck state counts as a failed attempt. The drone either teleports home
            // and restarts, or acknowledges the stall and flies to a recovery point.
            if (this.navigation.IsStuck && this.State != DroneSoccerAgentStateId.Recover && this.State != DroneSoccerAgentStateId.ReturnHome)
            {
                this.AdvanceStrategyAttempt();
                if (this.navigation.RequiresSafeReset)
                {
                    this.navigation.SafeReset(this.spawnPoint);
                    this.TransitionTo(this.match != null && this.match.Phase == DroneSoccerMatchPhase.Playing ? this.GetOpeningState() : DroneSoccerAgentStateId.Ready, "Recovery limit reached; safely reset home");
                    return;
                }
                this.navigation.AcknowledgeStuck();
                this.TransitionTo(DroneSoccerAgentStateId.Recover, "Navigation progress stalled");
                return;
            }
            // Timeout exemptions: Center while acquiring, Defender while blocking, and Strike
            // while dashing or retreating from a charge. These states end on their own conditions
            // instead of stateTimeout.
            bool isCenterAcquisition = role == DroneSoccerRole.Center
            && State == DroneSoccerAgentStateId.AcquireDefender;
            if (this.stateTime > this.config.stateTimeout && IsTacticalState(State)
            && !isCenterAcquisition
            && (this.role != DroneSoccerRole.Defender || this.State != DroneSoccerAgentStateId.BlockLane)
            && (this.role != DroneSoccerRole.Strike
            || (this.State != DroneSoccerAgentStateId.DashThrough && !strikeChargeRetreatActive)))
            {
                this.AdvanceStrategyAttempt();
                this.TransitionTo(this.GetOpeningState(), "State timeout");
            }
            else
            {
                // Each role's update handles only its own states. States such as PlayerControlled
                // or Disabled fall through, and no goal is set for them.
                switch (this.State)
                {
                    case DroneSoccerAgentStateId.Ready:
                    case DroneSoccerAgentStateId.ReturnHome:
                        NavigateHome();
                        // A drone that reaches home during play and stays there starts its opening
                        // state again. In Ready it only hovers at home until the phase changes.
                        if (State == DroneSoccerAgentStateId.ReturnHome && match != null && match.Phase == DroneSoccerMatchPhase.Playing && IsHomeStable)
                            TransitionTo(GetOpeningState(), "Returned home; retry started");
                        break;
                    case DroneSoccerAgentStateId.Recover:
                        this.UpdateRecover();
                        break;
                    case DroneSoccerAgentStateId.ChooseLane:
                    case DroneSoccerAgentStateId.ApproachGoal:
                    case DroneSoccerAgentStateId.AlignWithRing:
                    case DroneSoccerAgentStateId.DashThrough:
                    case DroneSoccerAgentStateId.ClearRing:
                        this.UpdateStrike();
                        break;
                    case DroneSoccerAgentStateId.AcquireDefender:
                    case DroneSoccerAgentStateId.InterceptDefender:
                    case DroneSoccerAgentStateId.Dislodge:
                    case DroneSoccerAgentStateId.ScreenGoalLane:
                        this.UpdateCenter();
                        break;
                    case DroneSoccerAgentStateId.GuardRing:
                    case DroneSoccerAgentStateId.PredictStrike:
                    case DroneSoccerAgentStateId.BlockLane:
                    case DroneSoccerAgentStateId.RecoverToRing:
                        this.UpdateDefender();
                        break;
                }
            }
        }

        /// <summary>
        /// Maps each role to the state where its loop starts. An unknown role goes to Disabled.
        /// </summary>
        private DroneSoccerAgentStateId GetOpeningState()
        {
            switch (this.role)
            {
                case DroneSoccerRole.Strike:
                    return DroneSoccerAgentStateId.ChooseLane;
                case DroneSoccerRole.Center:
                    return DroneSoccerAgentStateId.AcquireDefender;
                case DroneSoccerRole.Defender:
                    return DroneSoccerAgentStateId.GuardRing;
                default:
                    return DroneSoccerAgentStateId.Disabled;
            }
        }

        /// <summary>
        /// The striker's loop is ChooseLane → ApproachGoal → AlignWithRing → DashThrough →
        /// ClearRing → ReturnHome. Positions on the approach side lie along -goalAnchor.forward,
        /// and a goal needs SignedGoalDistance to go past crossingConfirmationDistance on the
        /// +forward side.
        /// </summary>
        private void UpdateStrike()
        {
            DroneSoccerAgent defender = this.secondaryOther;
            switch (this.State)
            {
                case DroneSoccerAgentStateId.ChooseLane:
                    // ChooseLane lasts one tick: it picks the lane, switches to ApproachGoal and
                    // sets the approach goal right away, so there is no idle frame.
                    selectedLaneOffset = GetStrikeAttackLaneOffset(defender);
                    this.TransitionTo(DroneSoccerAgentStateId.ApproachGoal, "Clear lane selected");
                    this.SetPositionGoal(this.goalAnchor.position - this.goalAnchor.forward * this.config.approachDistance + selectedLaneOffset, 1f, false, true);
                    break;
                case DroneSoccerAgentStateId.ApproachGoal:
                    SetPositionGoal(goalAnchor.position - goalAnchor.forward * config.approachDistance + selectedLaneOffset, 1f, false, true);
                    // The approach uses the wider 2 × arrivalRadius arrival check. Alignment then
                    // corrects the depth.
                    if (this.navigation.HasArrived(this.config.arrivalRadius * 2f))
                    {
                        this.TransitionTo(DroneSoccerAgentStateId.AlignWithRing, "Reached negative approach side");
                        break;
                    }
                    break;
                case DroneSoccerAgentStateId.AlignWithRing:
                    // A defender hugging the striker first triggers a one-time back-off, and
                    // alignment waits until it finishes.
                    float alignmentDistance = GetStrikeAlignmentDistance();
                    if (PrepareStrikeChargeRetreat())
                        break;
                    this.SetPositionGoal(this.goalAnchor.position - this.goalAnchor.forward * alignmentDistance + selectedLaneOffset, 0.8f, false, true);
                    // Aligned means the striker is on the lane within tolerance and at the
                    // alignment depth. Only then does the dash start.
                    if (IsStrikeLaneAligned(alignmentDistance))
                    {
                        this.TransitionTo(DroneSoccerAgentStateId.DashThrough, "Aligned with aperture");
                        break;
                    }
                    // Reaching the alignment point without passing IsStrikeLaneAligned counts as a
                    // blocked angle: a new attempt with a new lane.
                    if (this.navigation.HasArrived(this.config.arrivalRadius * 1.5f))
                    {
                        this.AdvanceStrategyAttempt();
                        this.TransitionTo(DroneSoccerAgentStateId.ChooseLane, "Angle blocked; searching a new attack angle");
                        break;
                    }
                    break;
                case DroneSoccerAgentStateId.DashThrough:
                    // This check runs every dash tick, so a sustained block is caught even when
                    // navigation never reports stuck.
                    if (IsStrikeFullyBlockedByDefender())
                    {
                        BeginStrikeBlockedRetreat();
                        return;
                    }
                    // The dash aims through the goal to the exterior depth. It has no
                    // flight-volume clamp and no obstacle avoidance, and contact is allowed with
                    // the defender.
                    SetStrikeDashGoal(goalAnchor.position + goalAnchor.forward * GetGoalExteriorDepth() + selectedLaneOffset, config.dashSpeedMultiplier, false, false);
                    // Crossing is confirmed by depth past the plane, not by arrival. ClearRing
                    // then carries the striker out.
                    if (SignedGoalDistance() > this.config.crossingConfirmationDistance)
                    {
                        this.TransitionTo(DroneSoccerAgentStateId.ClearRing, "Crossed goal plane");
                        break;
                    }
                    break;
                case DroneSoccerAgentStateId.ClearRing:
                    // If the striker has drifted outside the scoring radius after crossing, the
                    // attempt is dropped and it routes back around the goal.
                    if (!IsDashLaneValid())
                    {
                        AdvanceStrategyAttempt();
                        this.returnToAttackFront = true;
                        this.TransitionTo(DroneSoccerAgentStateId.ReturnHome, "Strike displaced beyond goal lane");
                        break;
                    }
                    SetPositionGoal(goalAnchor.position + goalAnchor.forward * GetGoalExteriorDepth() + selectedLaneOffset, 1f, false, false);
                    // Once clear of the goal on the far side, the striker goes back to the attack
                    // front for the next try.
                    if (this.navigation.HasArrived(this.config.arrivalRadius * 2f))
                    {
                        this.AdvanceStrategyAttempt();
                        this.returnToAttackFront = true;
                        this.TransitionTo(DroneSoccerAgentStateId.ReturnHome, "Attempt cleared; reset from safe side");
                        break;
                    }
                    break;
            }
        }
        private void UpdateStrikePreAttackWander()
        {
            if (this.config.strikePreAttackWanderRadius <= 0.00999999977648258)
            {
                this.navigation.ClearGoal();
            }
            else
            {
                if (this.strikeWanderTargetActive && !this.navigation.HasArrived(this.config.arrivalRadius * 1.5f) && this.stateTime < this.strikeWanderNextChangeTime)
                    return;
                Vector3 wanderCenter = this.goalAnchor != null ? this.goalAnchor.position - this.goalAnchor.forward * this.config.approachDistance : this.transform.position;
                if (this.selectedLaneOffset.sqrMagnitude > 1.0 / 1000.0)
                    wanderCenter += this.selectedLaneOffset;
                Vector3 wanderOffset = UnityEngine.Random.insideUnitSphere * this.config.strikePreAttackWanderRadius;
                if ((double)wanderOffset.sqrMagnitude < (double)this.config.arrivalRadius * (double)this.config.arrivalRadius)
                    wanderOffset = UnityEngine.Random.onUnitSphere * this.config.strikePreAttackWanderRadius;
                Vector3 wanderTarget = wanderCenter + wanderOffset;
                if (this.goalAnchor != null && this.flightVolume != null)
                    wanderTarget = this.flightVolume.ConstrainToAttackHalf(wanderTarget, this.goalAnchor, Mathf.Max(this.config.boundaryBuffer * 0.25f, this.config.droneClearanceRadius));
                if (this.flightVolume != null)
                    wanderTarget = this.flightVolume.Constrain(wanderTarget, this.config.boundaryBuffer * 0.25f);
                if (Vector3.Distance(wanderTarget, this.transform.position) <= this.config.arrivalRadius * 1.25)
                {
                    Vector3 sideOffset = this.goalAnchor != null ? this.goalAnchor.right * this.config.strikePreAttackWanderRadius : this.transform.right * this.config.strikePreAttackWanderRadius;
                    wanderTarget = wanderCenter + sideOffset;
                    if (this.goalAnchor != null && this.flightVolume != null)
                        wanderTarget = this.flightVolume.ConstrainToAttackHalf(wanderTarget, this.goalAnchor, Mathf.Max(this.config.boundaryBuffer * 0.25f, this.config.droneClearanceRadius));
                    if (this.flightVolume != null)
                        wanderTarget = this.flightVolume.Constrain(wanderTarget, this.config.boundaryBuffer * 0.25f);
                }
                this.strikeWanderTarget = wanderTarget;
                this.strikeWanderTargetActive = true;
                this.strikeWanderNextChangeTime = this.stateTime + Mathf.Max(0.1f, this.config.strikePreAttackWanderInterval);
                this.navigation.SetGoal(DroneNavigationGoal.At(this.strikeWanderTarget, this.config.arrivalRadius, this.config.strikePreAttackWanderSpeedMultiplier, true, true, 1f));
            }
        }

        /// <summary>
        /// Center loops AcquireDefender → InterceptDefender → Dislodge → ScreenGoalLane →
        /// AcquireDefender, against a push axis locked per strategy attempt. Every miss bumps the
        /// attempt, which rotates the axis and rebuilds the locked targets.
        /// </summary>
        private void UpdateCenter()
        {
            DroneSoccerAgent defender = this.secondaryOther;
            if (defender == null)
                return;
            Rigidbody defenderBody = DroneSoccerAgent.GetAgentBody(defender);
            if (defenderBody == null)
                return;

            // Keeps the largest displacement. For example, contact at x = 0 with push (1,0,0) and
            // the defender at x = 0.3 gives 0.3; a later bounce back to 0.1 keeps 0.3.
            // HasOpenedGoalLane reads this value.
            if (centerContactedDefender)
            {
                Vector3 pushDirection = GetLockedCenterPushDirection(defender.transform.position);
                centerDefenderDisplacement = Mathf.Max(
                centerDefenderDisplacement,
                Vector3.Dot(defender.transform.position - centerContactPosition, pushDirection));
            }

            // Lets navigation allow contact with the designated defender body during intercept and
            // dislodge.
            DroneContactPolicy centerPolicy = new DroneContactPolicy
            {
                AllowDesignatedContact = true,
                DesignatedTarget = defenderBody
            };
            switch (this.State)
            {
                // Flies to the locked charge point behind the defender on the approach side of the
                // push axis, then launches only once it has built up enough run-up distance.
                case DroneSoccerAgentStateId.AcquireDefender:
                    SetLockedCenterChargeGoal(defender.transform.position);
                    // Tolerance is min(0.1, arrivalRadius / 4). For example, an arrivalRadius of
                    // 0.4 gives 0.1.
                    float reachedDistanceTolerance = Mathf.Min(0.1f, config.arrivalRadius * 0.25f);
                    // Required run-up is min(centerContactDistance, max(0.5, locked charge
                    // distance)). For example, a contact distance of 2 and a target pushed 1.2
                    // from the defender requires 1.2 (within tolerance).
                    float requiredChargeDistance = Mathf.Min(
                    config.centerContactDistance,
                    Mathf.Max(0.5f, centerChargeDistance));
                    float remainingChargeDistance = Vector3.Distance(
                    transform.position,
                    centerChargeTarget);
                    bool chargeArrived = navigation.HasArrived(
                    Mathf.Max(config.arrivalRadius, reachedDistanceTolerance));
                    bool chargeDistanceReached = chargeArrived
                    && Vector3.Distance(transform.position, defender.transform.position)
                    >= requiredChargeDistance - reachedDistanceTolerance;
                    if (chargeDistanceReached)
                    {
                        this.TransitionTo(DroneSoccerAgentStateId.InterceptDefender, "Charge distance reached; attacking defender");
                    }
                    else if (remainingChargeDistance <= reachedDistanceTolerance
                    || (chargeArrived && stateTime >= config.stuckCheckDuration))
                    {
                        AdvanceStrategyAttempt();
                        this.TransitionTo(DroneSoccerAgentStateId.AcquireDefender,
                        "Defender invalidated locked charge distance; rebuilding charge target");
                    }
                    break;
                case DroneSoccerAgentStateId.InterceptDefender:
                    // Separation is measured before the intercept goal is updated, so the contact
                    // decision below uses this frame's positions.
                    Vector3 interceptPush = GetLockedCenterPushDirection(defender.transform.position);
                    float separationBeforeIntercept = Vector3.Distance(transform.position, defender.transform.position);
                    navigation.SetGoal(DroneNavigationGoal.Intercept(defenderBody,
                    config.arrivalRadius,
                    config.centerInterceptSpeedMultiplier,
                    -interceptPush * config.centerDislodgeStartDistance * 0.35f,
                    config.centerInterceptAccelerationMultiplier),
                    centerPolicy);
                    // Inside the dislodge start distance, the drone either commits to Dislodge
                    // (already touching, or the defender is ahead and inside the contact corridor)
                    // or rebuilds the charge because the defender slipped off the axis.
                    if (separationBeforeIntercept < config.centerDislodgeStartDistance)
                    {
                        float alongPush = Vector3.Dot(defender.transform.position - transform.position, interceptPush);
                        Vector3 lateralOffset = defender.transform.position - transform.position - interceptPush * alongPush;
                        // Corridor radius is the largest of 2 × agentCollisionRadius, 2 ×
                        // droneClearanceRadius and 1.5 × arrivalRadius.
                        float contactCorridorRadius = Mathf.Max(
                        config.agentCollisionRadius * 2f,
                        config.droneClearanceRadius * 2f,
                        config.arrivalRadius * 1.5f);
                        if (centerContactedDefender
                        || (alongPush > 0f && lateralOffset.magnitude <= contactCorridorRadius))
                        {
                            this.TransitionTo(DroneSoccerAgentStateId.Dislodge, "Contact range reached on locked axis");
                        }
                        else
                        {
                            AdvanceStrategyAttempt();
                            this.TransitionTo(DroneSoccerAgentStateId.AcquireDefender,
                            "Defender passed locked approach side; rebuilding charge distance");
                        }
                    }
                    break;
                // Pushes toward a meeting point locked when Dislodge began, carried on along the
                // push axis by centerPushThroughDistance, so the drone drives through the
                // defender.
                case DroneSoccerAgentStateId.Dislodge:
                    Vector3 dislodgePush = GetLockedCenterPushDirection(defender.transform.position);
                    Vector3 predictedTarget = GetLockedCenterDislodgeTarget(defenderBody, dislodgePush);
                    this.navigation.SetGoal(DroneNavigationGoal.At(predictedTarget, this.config.arrivalRadius, this.config.centerDislodgeSpeedMultiplier, true, false, this.config.centerDislodgeAccelerationMultiplier), centerPolicy);
                    if (this.centerContactedDefender)
                    {
                        this.TransitionTo(DroneSoccerAgentStateId.ScreenGoalLane, "Defender contact confirmed");
                    }
                    else if (Vector3.Dot(defender.transform.position - this.transform.position, dislodgePush) < -Mathf.Max(0.05f, this.config.droneClearanceRadius * 0.5f)
                    || this.navigation.HasArrived(this.config.arrivalRadius * 1.5f))
                    {
                        this.AdvanceStrategyAttempt();
                        this.TransitionTo(DroneSoccerAgentStateId.AcquireDefender, "Dislodge passed Defender without contact; rebuilding charge distance");
                    }
                    else if (this.stateTime >= this.config.dislodgeDuration)
                    {
                        this.AdvanceStrategyAttempt();
                        this.TransitionTo(DroneSoccerAgentStateId.AcquireDefender, "Dislodge missed; rebuilding charge distance");
                    }
                    break;
                // Holds a point at guard depth beside the partner's lane, shifted toward the
                // defender's side by at least the separation distance, for screenDuration. Then it
                // starts a new charge.
                case DroneSoccerAgentStateId.ScreenGoalLane:
                    Vector3 attackLaneOffset = this.GetPartnerAttackLaneOffset();
                    Vector3 partnerLateralDirection = Vector3.ProjectOnPlane(defender.transform.position - this.goalAnchor.position, this.goalAnchor.forward) - attackLaneOffset;
                    // If the defender is almost on the partner lane, the direction would be near
                    // zero, so the locked push axis is used instead.
                    if (partnerLateralDirection.sqrMagnitude < 0.00999999977648258)
                        partnerLateralDirection = GetLockedCenterPushDirection(defender.transform.position);
                    // Minimum separation is max(separationRadius, 2 × agentCollisionRadius +
                    // arrivalRadius), which keeps the screen from overlapping the partner lane.
                    float minimumSeparation = Mathf.Max(this.config.separationRadius, this.config.agentCollisionRadius * 2f + this.config.arrivalRadius);
                    Vector3 screenPosition = this.goalAnchor.position - this.goalAnchor.forward * this.config.guardDistance + attackLaneOffset + partnerLateralDirection.normalized * minimumSeparation;
                    this.SetPositionGoal(screenPosition, 1f, true, true);
                    if (this.stateTime >= this.config.screenDuration)
                    {
                        this.AdvanceStrategyAttempt();
                        this.TransitionTo(DroneSoccerAgentStateId.AcquireDefender, "Screen window ended");
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Enter and Stay both record, so a contact that starts before the matching state still
        /// counts once that state is active.
        /// </summary>
        private void OnCollisionEnter(Collision collision) => RecordDefenderContact(collision.rigidbody);

        private void OnCollisionStay(Collision collision) => RecordDefenderContact(collision.rigidbody);

        /// <summary>
        /// Strike marks contact only during DashThrough. Center records only its first contact per
        /// intercept, since entering InterceptDefender clears the flag, so DefenderContactCount
        /// rises once per intercept attempt.
        /// </summary>
        private void RecordDefenderContact(Rigidbody otherBody)
        {
            Rigidbody defenderBody = GetAgentBody(this.secondaryOther);
            if (this.role == DroneSoccerRole.Strike
            && defenderBody != null
            && this.State == DroneSoccerAgentStateId.DashThrough
            && otherBody == defenderBody)
            {
                this.strikeContactedDefender = true;
                return;
            }
            if (this.role != DroneSoccerRole.Center || defenderBody == null || this.State != DroneSoccerAgentStateId.InterceptDefender && this.State != DroneSoccerAgentStateId.Dislodge)
                return;
            if (otherBody == defenderBody && !this.centerContactedDefender)
            {
                this.centerContactedDefender = true;
                // The defender's position at first contact is the zero point for measuring
                // displacement along the push axis.
                centerContactPosition = otherBody.position;
                centerDefenderDisplacement = 0f;
                DefenderContactCount++;
            }
        }

        private void EnsureAgentCollisionCollider(DroneSoccerAIConfig aiConfig)
        {
            Collider[] colliders = GetComponents<Collider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] != null && !colliders[i].isTrigger)
                    return;
            }
        }

        /// <summary>
        /// The defender samples the striker only every reaction interval for its team and acts on
        /// that sample in between. Guard depth, speed, threat range and prediction all scale with
        /// per-team multipliers.
        /// </summary>
        private void UpdateDefender()
        {
            DroneSoccerAgent primaryStriker = this.primaryOther;
            if (primaryStriker == null)
                return;
            Rigidbody strikerBody = DroneSoccerAgent.GetAgentBody(primaryStriker);
            if (!hasDefenderObservation
            || defenderObservationAge >= config.GetAIReactionInterval(team))
            {
                observedStrikePosition = strikerBody != null
                ? strikerBody.position
                : primaryStriker.transform.position;
                observedStrikeVelocity = strikerBody != null
                ? strikerBody.velocity
                : Vector3.zero;
                defenderObservationAge = 0f;
                hasDefenderObservation = true;
            }
            Vector3 strikeBallPosition = observedStrikePosition;
            Vector3 ballVelocity = observedStrikeVelocity;
            float guardDistance = config.guardDistance
            * config.GetDefenderGuardDepthMultiplier(team);
            Vector3 guardPosition = goalAnchor.position
            - goalAnchor.forward * guardDistance;
            float guardDistanceNow = UnityEngine.Vector3.Distance(base.transform.position, guardPosition);
            float defenderSpeed = config.GetDefenderSpeedMultiplier(team);
            float threatRange = config.threatDistance
            * config.GetDefenderThreatRangeMultiplier(team);
            // A threat needs the striker to be no further than crossingConfirmationDistance past
            // the goal plane, and either human-controlled or in an active state (not going home,
            // idle or disabled).
            bool ballThreat = UnityEngine.Vector3.Dot(strikeBallPosition - goalAnchor.position, goalAnchor.forward) <= this.config.crossingConfirmationDistance
                && (primaryStriker.IsHumanControlled || primaryStriker.State != DroneSoccerAgentStateId.ReturnHome && primaryStriker.State != DroneSoccerAgentStateId.Ready && primaryStriker.State != DroneSoccerAgentStateId.Disabled);
            switch (State)
            {
                case DroneSoccerAgentStateId.GuardRing:
                    SetDefenderGoal(guardPosition, defenderSpeed);
                    // Entering threat range goes through PredictStrike, which lasts one tick,
                    // before BlockLane starts.
                    if (ballThreat && UnityEngine.Vector3.Distance(strikeBallPosition, goalAnchor.position) <= threatRange)
                        this.TransitionTo(DroneSoccerAgentStateId.PredictStrike, "Strike entered threat range");
                    break;
                case DroneSoccerAgentStateId.PredictStrike:
                    this.TransitionTo(DroneSoccerAgentStateId.BlockLane, "Strike path predicted");
                    break;
                case DroneSoccerAgentStateId.BlockLane:
                    // The exit range is 1.25 × threat range, higher than the entry range, so a
                    // striker hovering at the edge does not make the defender flip states every
                    // frame.
                    if (!ballThreat || UnityEngine.Vector3.Distance(strikeBallPosition, this.goalAnchor.position) > threatRange * 1.25)
                    {
                        this.SetDefenderGoal(guardPosition, defenderSpeed);
                        this.TransitionTo(DroneSoccerAgentStateId.GuardRing, "Threat cleared");
                        break;
                    }
                    // Lead time is interceptAhead / approachSpeed, capped by predictionTime × team
                    // multiplier. For example, a striker 2 units out closing at 4 u/s gives 0.5 s.
                    // A striker that is not approaching, or is already inside the guard depth,
                    // gets 0 s.
                    float approachSpeed = UnityEngine.Vector3.Dot(ballVelocity, this.goalAnchor.forward);
                    float interceptAhead = UnityEngine.Vector3.Dot(guardPosition - strikeBallPosition, this.goalAnchor.forward);
                    float predictedTime = approachSpeed > 0.00999999977648258 && interceptAhead > 0.0 ? UnityEngine.Mathf.Min(interceptAhead / approachSpeed, this.config.predictionTime * config.GetDefenderPredictionMultiplier(team)) : 0.0f;
                    // The predicted point is reduced to its offset in the goal plane and clamped
                    // to the scoring radius, so the defender slides across the ring face at guard
                    // depth.
                    Vector3 predictedOffset = strikeBallPosition + ballVelocity * predictedTime - this.goalAnchor.position;
                    predictedOffset -= this.goalAnchor.forward * UnityEngine.Vector3.Dot(predictedOffset, this.goalAnchor.forward);
                    predictedOffset = UnityEngine.Vector3.ClampMagnitude(predictedOffset, this.config.EffectiveScoringRadius);
                    this.SetDefenderGoal(guardPosition + predictedOffset, defenderSpeed);
                    // Displacement is judged against 2.5 × the base guardDistance, without the
                    // team multiplier.
                    if (guardDistanceNow > this.config.guardDistance * 2.5)
                    {
                        this.TransitionTo(DroneSoccerAgentStateId.RecoverToRing, "Displaced from guard zone");
                        break;
                    }
                    break;
                case DroneSoccerAgentStateId.RecoverToRing:
                    // Returns at 1.15 × the team's recovery speed multiplier, and goes back to
                    // GuardRing once near the guard point.
                    this.SetDefenderGoal(guardPosition, 1.15f * config.GetDefenderRecoverySpeedMultiplier(team));
                    if (this.navigation.HasArrived(this.config.arrivalRadius * 2f))
                    {
                        this.TransitionTo(DroneSoccerAgentStateId.GuardRing, "Guard position recovered");
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// On arrival, navigation is told recovery is complete. If the waypoint is not reached
        /// within min(2 s, stateTimeout), the opening state restarts without that acknowledgement.
        /// </summary>
        private void UpdateRecover()
        {
            this.SetPositionGoal(this.recoveryTarget, 0.8f);
            if (this.navigation.HasArrived(this.config.arrivalRadius * 2f))
            {
                this.navigation.CompleteRecovery();
                this.TransitionTo(this.GetOpeningState(), "Recovery completed");
            }
            else if (this.stateTime >= Mathf.Min(2f, this.config.stateTimeout))
                this.TransitionTo(this.GetOpeningState(), "Recovery waypoint timed out");
        }

        /// <summary>
        /// Runs the bypass stages first. Only in Direct does it fly to the attack front, when
        /// requested, or else to the spawn point. Bypass legs skip the flight-volume clamp so they
        /// can pass around the ring edge.
        /// </summary>
        private void NavigateHome()
        {
            if (this.spawnPoint == null)
                return;
            if (returnToAttackFront && this.homeReturnStage == HomeReturnStage.Direct)
            {
                // The attack-front target sits strikeRetryRetreatDistance further out than the
                // normal approach point, plus any random retreat offset.
                float approachDistance = config.approachDistance + config.strikeRetryRetreatDistance;
                Vector3 attackFrontTarget = goalAnchor.position
                - goalAnchor.forward * approachDistance + strikeRetryRetreatOffset;
                this.SetPositionGoal(attackFrontTarget, config.resetSpeedMultiplier, false, true);
                if (this.navigation.HasArrived(this.config.arrivalRadius * 2f))
                {
                    // Reaching the attack front ends the reset loop: the offset is cleared and a
                    // new lane is chosen right away.
                    returnToAttackFront = false;
                    attackFrontReady = true;
                    strikeRetryRetreatOffset = Vector3.zero;
                    TransitionTo(DroneSoccerAgentStateId.ChooseLane, "Returned to attack front");
                }
                return;
            }
            switch (this.homeReturnStage)
            {
                case HomeReturnStage.ClearGoalExterior:
                    // First leg: out along the lane to the exterior depth on the far side, away
                    // from the ring.
                    SetPositionGoal(goalAnchor.position + goalAnchor.forward * homeExteriorDepth + selectedLaneOffset,
                    config.resetSpeedMultiplier,
                    false,
                    false);
                    if (!this.navigation.HasArrived(this.config.arrivalRadius * 2f))
                        break;
                    this.homeReturnStage = HomeReturnStage.MoveOutsideAperture;
                    break;
                case HomeReturnStage.MoveOutsideAperture:
                    // Second leg: sideways at the same depth to the bypass offset, outside the
                    // aperture.
                    SetPositionGoal(goalAnchor.position + goalAnchor.forward * homeExteriorDepth + homeBypassOffset,
                    config.resetSpeedMultiplier,
                    false,
                    true);
                    if (!this.navigation.HasArrived(this.config.arrivalRadius * 2f))
                        break;
                    this.homeReturnStage = HomeReturnStage.CrossOutsideAperture;
                    break;
                case HomeReturnStage.CrossOutsideAperture:
                    // Third leg: back to the approach side while staying outside the aperture,
                    // after which Direct finishes the trip.
                    SetPositionGoal(goalAnchor.position - goalAnchor.forward * config.approachDistance + homeBypassOffset,
                    config.resetSpeedMultiplier,
                    false,
                    true);
                    if (!this.navigation.HasArrived(this.config.arrivalRadius * 2f))
                        break;
                    this.homeReturnStage = HomeReturnStage.Direct;
                    break;
                default:
                    this.SetPositionGoal(this.spawnPoint.position, this.config.resetSpeedMultiplier);
                    break;
            }
        }

        /// <summary>
        /// Called from TransitionTo(ReturnHome) and after a stuck return. It picks the bypass stage
        /// from where the drone is relative to the goal, and stops the drone so it does not coast
        /// into the ring.
        /// </summary>
        private void PrepareHomeReturnRoute()
        {
            this.homeReturnStage = HomeReturnStage.Direct;
            this.homeBypassOffset = Vector3.zero;
            this.homeExteriorDepth = this.GetGoalExteriorDepth();
            // A drone already on the approach side, more than the crossing distance back, needs no
            // bypass and goes Direct.
            if (this.goalAnchor == null || this.config == null || this.SignedGoalDistance() < -this.config.crossingConfirmationDistance)
                return;
            // Bypass radius clears the ring: goalRadius + clearance + max(arrivalRadius, 0.25) +
            // padding.
            float bypassRadius = this.config.goalRadius + this.config.droneClearanceRadius + Mathf.Max(this.config.arrivalRadius, 0.25f) + this.config.homeBypassPadding;
            // Draws 0 to 2 and bumps any draw at or above the last axis by one, giving one of four
            // axes that differs from the last. For example, with last = 1, draws 0, 1 and 2 become
            // 0, 2 and 3.
            int bypassDirection = UnityEngine.Random.Range(0, 3);
            if (this.lastHomeBypassDirection >= 0 && bypassDirection >= this.lastHomeBypassDirection)
                ++bypassDirection;
            this.lastHomeBypassDirection = bypassDirection;
            Vector3 bypassAxis;
            switch (bypassDirection)
            {
                case 0:
                    bypassAxis = this.goalAnchor.right;
                    break;
                case 1:
                    bypassAxis = this.goalAnchor.up;
                    break;
                case 2:
                    bypassAxis = -this.goalAnchor.right;
                    break;
                default:
                    bypassAxis = -this.goalAnchor.up;
                    break;
            }
            this.homeBypassOffset = bypassAxis * bypassRadius;
            Vector3 relativePosition = this.transform.position - this.goalAnchor.position;
            float planeDistance = Vector3.Dot(relativePosition, this.goalAnchor.forward);
            Vector3 aperturePlaneOffset = relativePosition - this.goalAnchor.forward * planeDistance;
            // At least 0.5 past the plane, so the exterior leg never targets a point on the ring
            // itself.
            this.homeExteriorDepth = Mathf.Max(0.5f, planeDistance);
            if (returnToAttackFront)
            {
                // A striker resetting to the attack front from the approach side needs no bypass:
                // it goes Direct after being stopped.
                if (planeDistance <= 0f)
                {
                    homeReturnStage = HomeReturnStage.Direct;
                    if (navigation != null && navigation.Body != null)
                    {
                        navigation.Body.velocity = Vector3.zero;
                        navigation.Body.angularVelocity = Vector3.zero;
                    }
                    return;
                }

                // The exterior depth is at least the drone's current depth. If the drone is
                // already that deep, within arrival radius, it skips straight to the sideways leg.
                homeExteriorDepth = Mathf.Max(GetGoalExteriorDepth(), planeDistance);
                homeReturnStage = planeDistance >= homeExteriorDepth - config.arrivalRadius
                ? HomeReturnStage.MoveOutsideAperture
                : HomeReturnStage.ClearGoalExterior;
                if (navigation != null && navigation.Body != null)
                {
                    navigation.Body.velocity = Vector3.zero;
                    navigation.Body.angularVelocity = Vector3.zero;
                }
                return;
            }
            // A drone already laterally outside the bypass radius, within arrival radius, can go
            // straight back along the outside.
            if ((double)aperturePlaneOffset.magnitude >= (double)bypassRadius - (double)this.config.arrivalRadius)
            {
                this.homeReturnStage = HomeReturnStage.CrossOutsideAperture;
            }
            else
            {
                // A drone deep past the plane first clears to the exterior depth. One near the
                // plane sidesteps right away.
                if (planeDistance >= this.config.clearDistance - this.config.arrivalRadius * 0.25)
                {
                    this.homeExteriorDepth = this.GetGoalExteriorDepth();
                    this.homeReturnStage = HomeReturnStage.ClearGoalExterior;
                }
                else
                    this.homeReturnStage = HomeReturnStage.MoveOutsideAperture;
            }
            if (this.navigation == null || this.navigation.Body == null)
                return;
            this.navigation.Body.velocity = Vector3.zero;
            this.navigation.Body.angularVelocity = Vector3.zero;
        }

        /// <summary>
        /// Gives up on the route: teleports to the spawn point, drops any attack-front request, and
        /// restarts the opening state during play.
        /// </summary>
        private void RecoverReturnHomeStuck()
        {
            this.navigation.SafeReset(this.spawnPoint);
            returnToAttackFront = false;
            attackFrontReady = false;
            this.TransitionTo(this.match != null && this.match.Phase == DroneSoccerMatchPhase.Playing ? this.GetOpeningState() : DroneSoccerAgentStateId.Ready, "Return route recovery limit; safely reset home");
        }

        /// <summary>
        /// Returns how far past the goal to fly: clearDistance, shortened to stop before static
        /// geometry found by a sphere cast along the lane. Only hits on colliders without a
        /// Rigidbody count, so drones never shorten it.
        /// </summary>
        private float GetGoalExteriorDepth()
        {
            float preferredExteriorDepth = this.config.clearDistance;
            if (this.goalAnchor == null || this.navigation == null || this.navigation.Body == null)
                return preferredExteriorDepth;
            // For example, clearDistance 3 and crossing distance 0.5 give a cast from 0.5 for 2.5
            // units. A hit at 1.2 with a stop margin of 0.4 gives 0.5 + 0.8 = 1.3, clamped to [0.5
            // + clearance, 3].
            float startDepth = Mathf.Min(this.config.crossingConfirmationDistance, preferredExteriorDepth);
            float maxDistance = preferredExteriorDepth - startDepth;
            if (maxDistance <= 0.0)
                return preferredExteriorDepth;
            RaycastHit[] hits = Physics.SphereCastAll(this.goalAnchor.position + this.selectedLaneOffset + this.goalAnchor.forward * startDepth, this.config.droneClearanceRadius, this.goalAnchor.forward, maxDistance, this.config.obstacleMask, QueryTriggerInteraction.Ignore);
            float nearestHitDistance = float.PositiveInfinity;
            foreach (RaycastHit raycastHit in hits)
            {
                if (!(raycastHit.collider == null) && !(raycastHit.rigidbody == this.navigation.Body) && !(raycastHit.rigidbody != null))
                    nearestHitDistance = Mathf.Min(nearestHitDistance, raycastHit.distance);
            }
            if (float.IsPositiveInfinity(nearestHitDistance))
                return preferredExteriorDepth;
            float stopMargin = Mathf.Max(this.config.arrivalRadius, this.config.droneClearanceRadius);
            return Mathf.Clamp(startDepth + Mathf.Max(0.0f, nearestHitDistance - stopMargin), this.config.crossingConfirmationDistance + this.config.droneClearanceRadius, preferredExteriorDepth);
        }

        /// <summary>
        /// By default the goal is clamped to the flight volume and avoids obstacles. Callers pass
        /// false for moves that must go around or through the goal ring.
        /// </summary>
        private void SetPositionGoal(Vector3 position, float speed = 1f, bool constrainToFlightVolume = true, bool avoidObstacles = true)
        {
            this.navigation.SetGoal(DroneNavigationGoal.At(position, this.config.arrivalRadius, speed, constrainToFlightVolume, avoidObstacles));
        }

        /// <summary>
        /// Rebuilds the contact policy on each call, so the defender body is looked up fresh.
        /// </summary>
        private void SetStrikeDashGoal(Vector3 position, float speed, bool constrainToFlightVolume, bool avoidObstacles)
        {
            DroneContactPolicy contactPolicy = new DroneContactPolicy
            {
                AllowDesignatedContact = true,
                DesignatedTarget = GetAgentBody(secondaryOther)
            };
            navigation.SetGoal(DroneNavigationGoal.At(position,
            config.arrivalRadius,
            speed,
            constrainToFlightVolume,
            avoidObstacles),
            contactPolicy);
        }

        /// <summary>
        /// Allows contact with every agent and applies the team's acceleration multiplier. No
        /// flight-volume clamp is applied here.
        /// </summary>
        private void SetDefenderGoal(Vector3 position, float speed)
        {
            DroneContactPolicy contactPolicy = new DroneContactPolicy
            {
                AllowAllAgentContact = true
            };
            navigation.SetGoal(DroneNavigationGoal.At(position,
            config.arrivalRadius,
            speed,
            false,
            true,
            config.GetDefenderAccelerationMultiplier(team)),
            contactPolicy);
        }

        /// <summary>
        /// Negative on the approach side, positive past the goal plane along goalAnchor.forward.
        /// </summary>
        private float SignedGoalDistance() => Vector3.Dot(this.transform.position - this.goalAnchor.position, this.goalAnchor.forward);

        /// <summary>
        /// Alignment depth is guardDistance + separationRadius, clamped to [0.75, 1] ×
        /// approachDistance. For example, approach 4, guard 2 and separation 1.5 give 3.5.
        /// </summary>
        private float GetStrikeAlignmentDistance()
        {
            float minimumDistance = this.config.approachDistance * 0.75f;
            float desiredDistance = this.config.guardDistance + this.config.separationRadius;
            return Mathf.Clamp(desiredDistance, minimumDistance, this.config.approachDistance);
        }

        /// <summary>
        /// The striker counts as aligned only when it is on the approach side beyond the crossing
        /// distance, within the lane tolerance of selectedLaneOffset, and within the depth
        /// tolerance of the alignment distance.
        /// </summary>
        private bool IsStrikeLaneAligned(float alignmentDistance)
        {
            Vector3 relativePosition = this.transform.position - this.goalAnchor.position;
            float planeDistance = Vector3.Dot(relativePosition, this.goalAnchor.forward);
            if (planeDistance >= -this.config.crossingConfirmationDistance)
                return false;

            Vector3 planeOffset = relativePosition - this.goalAnchor.forward * planeDistance;
            float assignedLaneTolerance = Mathf.Max(this.config.arrivalRadius * 1.5f, this.config.droneClearanceRadius);
            float alignmentTolerance = Mathf.Max(this.config.arrivalRadius * 2f, this.config.separationRadius * 0.5f);
            return Vector3.Distance(planeOffset, this.selectedLaneOffset) <= assignedLaneTolerance
            && Mathf.Abs(-planeDistance - alignmentDistance) <= alignmentTolerance;
        }

        /// <summary>
        /// Returns true while it is steering the striker away. It runs at most once per ChooseLane,
        /// triggered when the defender is level with the striker (not ahead by more than the
        /// approach radius, not behind by more than the collision radius) and inside the lateral
        /// contact corridor.
        /// </summary>
        private bool PrepareStrikeChargeRetreat()
        {
            if (this.strikeChargeRetreatCompleted || this.goalAnchor == null || this.config == null)
                return false;

            if (this.strikeChargeRetreatActive)
            {
                this.SetPositionGoal(this.strikeChargeRetreatTarget, 1f, false, false);
                if (this.navigation.HasArrived(this.config.arrivalRadius * 1.5f))
                {
                    this.strikeChargeRetreatActive = false;
                    this.strikeChargeRetreatCompleted = true;
                }
                return true;
            }

            if (this.secondaryOther == null)
                return false;
            Vector3 defenderPlaneOffset = this.secondaryOther.transform.position - this.goalAnchor.position;
            float defenderPlaneDistance = Vector3.Dot(defenderPlaneOffset, this.goalAnchor.forward);
            float strikerPlaneDistance = this.SignedGoalDistance();
            if (defenderPlaneDistance >= this.config.crossingConfirmationDistance
            || (double)defenderPlaneDistance < (double)strikerPlaneDistance - (double)this.config.agentCollisionRadius)
                return false;

            Vector3 defenderLateralOffset = defenderPlaneOffset - this.goalAnchor.forward * defenderPlaneDistance;
            Vector3 strikerLateralOffset = this.transform.position - this.goalAnchor.position;
            strikerLateralOffset -= this.goalAnchor.forward * strikerPlaneDistance;
            float lateralError = Vector3.Distance(defenderLateralOffset, strikerLateralOffset);
            float contactCorridorRadius = Mathf.Max(
            this.config.agentCollisionRadius * 2.25f,
            this.config.arrivalRadius * 1.5f);
            float leadingDistance = defenderPlaneDistance - strikerPlaneDistance;
            float contactApproachRadius = Mathf.Max(0.1f, this.config.arrivalRadius * 0.75f);
            if (lateralError > contactCorridorRadius
            || leadingDistance > contactApproachRadius)
                return false;

            // The retreat moves back by max(strikeRetryRetreatDistance, separationRadius) from the
            // drone's current depth or from the approach point, whichever is further out. For
            // example, at depth -3 with approach 4 and retreat 1, the target is at depth -5 on the
            // lane.
            float retreatDistance = Mathf.Max(
            this.config.strikeRetryRetreatDistance,
            this.config.separationRadius);
            float minimumPlaneDistance = Mathf.Max(
            -strikerPlaneDistance + retreatDistance,
            this.config.approachDistance + retreatDistance);
            this.strikeChargeRetreatTarget = this.goalAnchor.position
            - this.goalAnchor.forward * minimumPlaneDistance
            + this.selectedLaneOffset;
            this.strikeChargeRetreatActive = true;
            this.SetPositionGoal(this.strikeChargeRetreatTarget, 1f, false, false);
            if (this.navigation.HasArrived(this.config.arrivalRadius * 1.5f))
            {
                this.strikeChargeRetreatActive = false;
                this.strikeChargeRetreatCompleted = true;
            }
            return true;
        }

        /// <summary>
        /// Blocked means the defender is ahead of the striker by more than half a collision radius,
        /// is not yet past the crossing distance, and sits within the contact corridor of the
        /// chosen lane.
        /// </summary>
        private bool IsStrikeLaneBlockedByDefender()
        {
            if (this.secondaryOther == null || this.goalAnchor == null)
                return false;

            Vector3 relativePosition = this.secondaryOther.transform.position - this.goalAnchor.position;
            float planeDistance = Vector3.Dot(relativePosition, this.goalAnchor.forward);
            float strikerPlaneDistance = this.SignedGoalDistance();
            if (planeDistance <= strikerPlaneDistance + this.config.agentCollisionRadius * 0.5
            || planeDistance >= this.config.crossingConfirmationDistance)
                return false;

            Vector3 planeOffset = relativePosition - this.goalAnchor.forward * planeDistance;
            float lateralError = Vector3.Distance(planeOffset, this.selectedLaneOffset);
            float contactCorridorRadius = Mathf.Max(
            this.config.agentCollisionRadius * 2.25f,
            this.config.arrivalRadius * 1.5f);
            return lateralError <= contactCorridorRadius;
        }

        /// <summary>
        /// A full block needs the lane blocked, contact made, and either navigation stuck or
        /// contact held for max(0.5, 0.75 × stuckCheckDuration) seconds.
        /// </summary>
        private bool IsStrikeFullyBlockedByDefender()
        {
            if (!IsStrikeLaneBlockedByDefender() || !strikeContactedDefender)
                return false;

            float requiredDuration = Mathf.Max(
            0.5f,
            config.stuckCheckDuration * 0.75f);
            return navigation.IsStuck || strikeDefenderContactTime >= requiredDuration;
        }

        /// <summary>
        /// Watches a striker that is dashing, clearing or going home while inside the aperture. It
        /// fires when the drone has crossed from the far side back through the plane, or is just
        /// past the plane and moving or aiming backward.
        /// </summary>
        private bool ShouldPreventReverseGoalIngress()
        {
            if (this.role != DroneSoccerRole.Strike
            || this.goalAnchor == null
            || this.navigation == null
            || this.navigation.Body == null
            || this.config == null
            || this.State != DroneSoccerAgentStateId.DashThrough
            && this.State != DroneSoccerAgentStateId.ClearRing
            && this.State != DroneSoccerAgentStateId.ReturnHome)
                return false;

            Vector3 relativePosition = this.navigation.Body.position - this.goalAnchor.position;
            float planeDistance = Vector3.Dot(relativePosition, this.goalAnchor.forward);
            Vector3 lateralOffset = relativePosition - this.goalAnchor.forward * planeDistance;
            float apertureRadius = this.config.EffectiveScoringRadius + this.config.droneClearanceRadius;
            // Outside the aperture the depth is still recorded, so a later crossing check compares
            // against a fresh value.
            if ((double)lateralOffset.sqrMagnitude > (double)apertureRadius * (double)apertureRadius)
            {
                this.previousStrikeGoalSignedDistance = planeDistance;
                this.hasPreviousStrikeGoalSignedDistance = true;
                return false;
            }

            bool crossedIt = this.hasPreviousStrikeGoalSignedDistance
            && this.previousStrikeGoalSignedDistance > 0.0
            && planeDistance <= 0.0;
            bool actuallyMovingReverse = Vector3.Dot(
            this.navigation.Body.velocity,
            this.goalAnchor.forward)
            < -0.01f;
            bool seeksReverseTarget = this.navigation.HasGoal
            && Vector3.Dot(
            this.navigation.CurrentTarget - this.navigation.Body.position,
            this.goalAnchor.forward)
            < -0.01f;
            // The previous depth is updated before the result is returned, so each crossing is
            // seen once.
            this.previousStrikeGoalSignedDistance = planeDistance;
            this.hasPreviousStrikeGoalSignedDistance = true;

            bool postContactSafetyMargin = planeDistance > 0.0
            && planeDistance <= this.config.crossingConfirmationDistance;
            return crossedIt
            || (postContactSafetyMargin && (actuallyMovingReverse || seeksReverseTarget));
        }

        /// <summary>
        /// Teleports the body past the plane to max(clearDistance, crossing distance + clearance),
        /// stops it, cancels the goal attempt, and routes home around the goal exterior.
        /// </summary>
        private void PreventReverseGoalIngress()
        {
            float attackSideDepth = Mathf.Max(
            this.config.clearDistance,
            this.config.crossingConfirmationDistance + this.config.droneClearanceRadius);
            Vector3 attackSideExterior = this.goalAnchor.position + this.goalAnchor.forward * attackSideDepth;
            if (this.flightVolume != null)
                attackSideExterior = this.flightVolume.Constrain(
                attackSideExterior,
                this.config.boundaryBuffer * 0.25f);

            this.navigation.Body.position = attackSideExterior;
            this.navigation.Body.velocity = Vector3.zero;
            this.navigation.Body.angularVelocity = Vector3.zero;
            this.returnToAttackFront = true;
            this.attackFrontReady = false;
            this.goalAttemptActive = false;
            this.TransitionTo(
            DroneSoccerAgentStateId.ReturnHome,
            "Reverse goal ingress blocked; routing around goal exterior");
        }

        /// <summary>
        /// The retry offset is chosen before TransitionTo, because PrepareHomeReturnRoute and
        /// NavigateHome read returnToAttackFront and this offset.
        /// </summary>
        private void BeginStrikeBlockedRetreat()
        {
            this.AdvanceStrategyAttempt();
            this.strikeRetryRetreatOffset = this.GetStrikeRetryRetreatOffset();
            this.returnToAttackFront = true;
            this.attackFrontReady = false;
            this.TransitionTo(
            DroneSoccerAgentStateId.ReturnHome,
            "Defender blocked attack lane; retreating before a new attack angle");
        }

        /// <summary>
        /// Picks one of four goal axes at random, each scaled by max(0.1, 0.75 ×
        /// strikeRetryRetreatDistance).
        /// </summary>
        private Vector3 GetStrikeRetryRetreatOffset()
        {
            if (goalAnchor == null || config == null)
                return Vector3.zero;

            Vector3 retreatAxis;
            switch (UnityEngine.Random.Range(0, 4))
            {
                case 0:
                    retreatAxis = goalAnchor.right;
                    break;
                case 1:
                    retreatAxis = -goalAnchor.right;
                    break;
                case 2:
                    retreatAxis = goalAnchor.up;
                    break;
                default:
                    retreatAxis = -goalAnchor.up;
                    break;
            }
            return retreatAxis * Mathf.Max(0.1f, config.strikeRetryRetreatDistance * 0.75f);
        }

        /// <summary>
        /// Checks only the lateral distance from the goal axis against the scoring radius. Depth is
        /// ignored.
        /// </summary>
        private bool IsDashLaneValid()
        {
            if (this.goalAnchor == null)
                return false;
            Vector3 relativePosition = this.transform.position - this.goalAnchor.position;
            float planeDistance = Vector3.Dot(relativePosition, this.goalAnchor.forward);
            Vector3 planeOffset = relativePosition - this.goalAnchor.forward * planeDistance;
            float scoringRadius = this.config.EffectiveScoringRadius;
            return (double)planeOffset.sqrMagnitude <= (double)scoringRadius * (double)scoringRadius;
        }

        /// <summary>
        /// The push direction is computed once per strategy attempt and reused. It is recomputed if
        /// the stored value has collapsed to near zero.
        /// </summary>
        private Vector3 GetLockedCenterPushDirection(Vector3 defenderPosition)
        {
            if (this.centerPushDirectionAttempt != strategyAttempt || this.centerPushDirection.sqrMagnitude < 0.00999999977648258)
            {
                centerPushDirection = CalculateCenterPushAwayDirection(defenderPosition);
                centerPushDirectionAttempt = strategyAttempt;
            }
            return centerPushDirection;
        }

        /// <summary>
        /// Charge point is centerContactDistance behind the defender along the push axis, clamped
        /// to the flight volume and moved off any obstacle. The distance actually achieved is
        /// stored for the run-up check.
        /// </summary>
        private Vector3 GetLockedCenterChargeTarget(Vector3 defenderPosition)
        {
            if (centerChargeTargetAttempt != strategyAttempt)
            {
                Vector3 pushDirection = GetLockedCenterPushDirection(defenderPosition);
                centerChargeTarget = defenderPosition - pushDirection * config.centerContactDistance;
                if (flightVolume != null && config != null)
                    centerChargeTarget = flightVolume.Constrain(
                    centerChargeTarget,
                    config.boundaryBuffer * 0.25f);
                centerChargeTarget = ResolveClearCenterChargeTarget(
                centerChargeTarget,
                defenderPosition,
                pushDirection);
                centerChargeDistance = Vector3.Distance(
                centerChargeTarget,
                defenderPosition);
                centerChargeTargetAttempt = strategyAttempt;
            }
            return centerChargeTarget;
        }
        /// <summary>
        /// During play, if the target overlaps an obstacle, it steps toward the defender by
        /// max(agentCollisionRadius, probeRadius / 2) up to 12 times. The last step is returned
        /// even if it is still blocked.
        /// </summary>
        private Vector3 ResolveClearCenterChargeTarget(
        Vector3 target,
        Vector3 defenderPosition,
        Vector3 pushDirection)
        {
            if (!IsRuntimeMatch()
            || config == null
            || flightVolume == null
            || IsCenterChargeTargetClear(target))
                return target;

            Vector3 unlockDirection = defenderPosition - target;
            if (unlockDirection.sqrMagnitude < 0.0001f)
                unlockDirection = -pushDirection;
            unlockDirection.Normalize();
            float unlockStep = Mathf.Max(
            config.agentCollisionRadius,
            config.obstacleProbeRadius * 0.5f);
            for (int step = 0; step < 12; step++)
            {
                target = flightVolume.Constrain(
                target + unlockDirection * unlockStep,
                config.boundaryBuffer * 0.25f);
                if (IsCenterChargeTargetClear(target))
                    return target;
            }
            return target;
        }

        /// <summary>
        /// Overlaps on the obstacle mask that belong to any DroneSoccerAgent hierarchy are ignored,
        /// so drones never make a target count as blocked.
        /// </summary>
        private bool IsCenterChargeTargetClear(Vector3 target)
        {
            if (config == null)
                return true;

            float clearance = Mathf.Max(
            config.agentCollisionRadius,
            config.obstacleProbeRadius);
            Collider[] overlaps = Physics.OverlapSphere(
            target,
            clearance,
            config.obstacleMask,
            QueryTriggerInteraction.Ignore);
            foreach (Collider overlap in overlaps)
            {
                if (overlap == null
                || overlap.GetComponentInParent<DroneSoccerAgent>() != null)
                    continue;
                return false;
            }
            return true;
        }

        private static bool IsRuntimeMatch() => Application.isPlaying;

        private Vector3 SetLockedCenterChargeGoal(Vector3 defenderPosition)
        {
            Vector3 target = GetLockedCenterChargeTarget(defenderPosition);
            navigation.SetGoal(DroneNavigationGoal.At(target, config.arrivalRadius, config.centerInterceptSpeedMultiplier, true, true, config.centerInterceptAccelerationMultiplier));
            return target;
        }

        /// <summary>
        /// The meeting point comes from DroneSoccerNavigationMath.PredictIntercept at dislodge
        /// speed, then moves on along the push axis by centerPushThroughDistance. It is locked per
        /// strategy attempt.
        /// </summary>
        private Vector3 GetLockedCenterDislodgeTarget(Rigidbody defenderBody, Vector3 pushDirection)
        {
            if (centerDislodgeTargetAttempt != strategyAttempt)
            {
                Vector3 predictedMeetingPoint = defenderBody != null
                ? DroneSoccerNavigationMath.PredictIntercept(defenderBody.position, defenderBody.velocity, transform.position, config.maxSpeed * config.centerDislodgeSpeedMultiplier, config.predictionTime)
                : transform.position;
                centerDislodgeTarget = predictedMeetingPoint + pushDirection * config.centerPushThroughDistance;
                centerDislodgeTargetAttempt = strategyAttempt;
            }

            return centerDislodgeTarget;
        }
        /// <summary>
        /// Rotates a base axis in the goal plane by 137.50777° per attempt (the right axis at
        /// attempt 0), flips it toward the defender's side, and averages it with the defender's
        /// lateral direction. For example, at attempt 0 with the defender left of centre, the
        /// result is -right.
        /// </summary>
        private Vector3 CalculateCenterPushAwayDirection(Vector3 defenderPosition)
        {
            if (this.goalAnchor == null)
                return this.transform.right;

            // Both in-plane axes fall back in order to world-derived vectors, so a degenerate goal
            // transform still yields a usable unit axis.
            Vector3 forward = this.goalAnchor.forward.sqrMagnitude > 0.01f ? this.goalAnchor.forward.normalized : Vector3.forward;
            Vector3 preferredAxis = Vector3.ProjectOnPlane(this.goalAnchor.right, forward);
            if (preferredAxis.sqrMagnitude < 0.01f)
                preferredAxis = Vector3.Cross(Vector3.up, forward);
            if (preferredAxis.sqrMagnitude < 0.01f)
                preferredAxis = this.transform.right;
            preferredAxis.Normalize();

            Vector3 lateralAxis = Vector3.ProjectOnPlane(this.goalAnchor.up, forward);
            if (lateralAxis.sqrMagnitude < 0.01f)
                lateralAxis = Vector3.Cross(forward, preferredAxis);
            lateralAxis.Normalize();

            Vector3 defenderLateralOffset = Vector3.ProjectOnPlane(
                                                defenderPosition - this.goalAnchor.position,
                                                forward);

            float spinRadians = this.strategyAttempt * 137.50777f * Mathf.Deg2Rad;
            Vector3 primaryAxis = preferredAxis * Mathf.Cos(spinRadians) + lateralAxis * Mathf.Sin(spinRadians);
            primaryAxis.Normalize();

            // A defender within 0.05 of the goal axis gives no reliable side, so the rotated axis
            // is used as it is.
            if (defenderLateralOffset.sqrMagnitude > 0.0025f)
            {
                Vector3 defenderLateralDirection = defenderLateralOffset.normalized;
                if (Vector3.Dot(primaryAxis, defenderLateralDirection) < 0.0f)
                    primaryAxis = -primaryAxis;

                primaryAxis = (defenderLateralDirection + primaryAxis).normalized;
            }

            return primaryAxis.sqrMagnitude > 0.01f ? primaryAxis : preferredAxis;
        }

        /// <summary>
        /// Uses the same radius as IsHomeStable, so the two agree on what counts as home.
        /// </summary>
        private void UpdateHomeStability(float deltaTime)
        {
            float homeRadius = Mathf.Max(0.5f, this.config.arrivalRadius * 2f);
            if (this.spawnPoint != null && Vector3.Distance(this.transform.position, this.spawnPoint.position) <= homeRadius)
                this.homeStableTime += deltaTime;
            else
                this.homeStableTime = 0.0f;
        }

        /// <summary>
        /// Every state change goes through here. The steps below run in order, and some must run
        /// before State is set, for example locking the dislodge target while the old state is
        /// still current.
        /// </summary>
        private void TransitionTo(DroneSoccerAgentStateId next, string reason)
        {
            // A new intercept always starts without contact, so contact from an earlier attempt
            // cannot trigger Dislodge.
            if (next == DroneSoccerAgentStateId.InterceptDefender)
            {
                centerContactedDefender = false;
                centerContactPosition = Vector3.zero;
                centerDefenderDisplacement = 0f;
            }
            Rigidbody defenderBody = GetAgentBody(secondaryOther);
            // Locks the dislodge target when Dislodge starts, so it does not follow the defender.
            if (next == DroneSoccerAgentStateId.Dislodge
            && role == DroneSoccerRole.Center
            && config != null
            && navigation != null
            && defenderBody != null)
                GetLockedCenterDislodgeTarget(
                defenderBody,
                GetLockedCenterPushDirection(secondaryOther.transform.position));
            // A new lane choice allows one more charge retreat. The forward-dash flag is cleared
            // only after a completed attack-front reset.
            if (next == DroneSoccerAgentStateId.ChooseLane
            && role == DroneSoccerRole.Strike)
            {
                strikeWanderTargetActive = false;
                strikeChargeRetreatTarget = Vector3.zero;
                strikeChargeRetreatActive = false;
                strikeChargeRetreatCompleted = false;
                if (attackFrontReady)
                    strikeForwardDashStarted = false;
            }
            if (next == DroneSoccerAgentStateId.DashThrough
            && role == DroneSoccerRole.Strike)
            {
                strikeForwardDashStarted = true;
                strikeContactedDefender = false;
                strikeDefenderContactTime = 0f;
            }

            this.State = next;
            this.stateTime = 0.0f;
            this.LastTransitionReason = reason;
            // The recovery waypoint is fixed when Recover starts, and UpdateRecover flies to that
            // same point.
            if (next == DroneSoccerAgentStateId.Recover && this.navigation != null && this.config != null)
                this.recoveryTarget = this.navigation.GetRecoveryPoint(this.config.recoveryHeightOffset);
            // Entering AcquireDefender sets the charge goal immediately, so re-entering it after a
            // miss rebuilds and flies to the new locked target.
            if (next == DroneSoccerAgentStateId.AcquireDefender
            && this.role == DroneSoccerRole.Center
            && this.config != null
            && this.navigation != null
            && this.secondaryOther != null)
            {
                this.SetLockedCenterChargeGoal(this.secondaryOther.transform.position);
            }
            // During play, the attempt flag stays set across Strike's attack states. ClearRing
            // entered from another phase keeps whatever value the flag already had.
            if (this.match != null && this.match.Phase == DroneSoccerMatchPhase.Playing && this.role == DroneSoccerRole.Strike && (next == DroneSoccerAgentStateId.ChooseLane || next == DroneSoccerAgentStateId.ApproachGoal || next == DroneSoccerAgentStateId.AlignWithRing || next == DroneSoccerAgentStateId.DashThrough || next == DroneSoccerAgentStateId.ClearRing))
                this.goalAttemptActive = true;
            else if (next != DroneSoccerAgentStateId.ClearRing)
                this.goalAttemptActive = false;
            // The home route is planned after State is set and uses returnToAttackFront. That is
            // why callers set the flag before calling TransitionTo(ReturnHome).
            if (next == DroneSoccerAgentStateId.ReturnHome)
                this.PrepareHomeReturnRoute();

            if (next == DroneSoccerAgentStateId.Disabled)
                this.navigation?.ClearGoal();
        }

        /// <summary>
        /// Prefers the navigation agent's body, then a Rigidbody on the agent, then one on its
        /// children. Returns null for a null agent.
        /// </summary>
        private static Rigidbody GetAgentBody(DroneSoccerAgent agent)
        {
            if (agent == null)
                return null;
            if (agent.navigation != null && agent.navigation.Body != null)
                return agent.navigation.Body;
            Rigidbody componentRigidbody = agent.GetComponent<Rigidbody>();
            return componentRigidbody != null ? componentRigidbody : agent.GetComponentInChildren<Rigidbody>();
        }

        /// <summary>
        /// Clearing the lane makes goal-centre the default until ChooseLane runs again. The new
        /// count also invalidates every locked Center target.
        /// </summary>
        private void AdvanceStrategyAttempt()
        {
            ++this.strategyAttempt;
            this.selectedLaneOffset = Vector3.zero;
        }

        private Vector3 GetRetryLateralOffset(float magnitude)
        {
            if (this.strategyAttempt <= 0 || this.goalAnchor == null)
                return Vector3.zero;
            int side = this.strategyAttempt % 2 == 1 ? 1 : -1;
            float spreadScale = 1f + 0.25f * Mathf.Min((this.strategyAttempt - 1) / 2, 3);
            return this.goalAnchor.right * (side * magnitude * spreadScale);
        }

        /// <summary>
        /// Tries 16 points on a ring of radius min(goalRadius × clamped laneOffsetRatio, 0.9 ×
        /// scoring radius), rotated by the golden angle per attempt. The centre lane is kept unless
        /// a point scores more than 0.001 higher. For example, goalRadius 1 with ratio 0.5 gives
        /// radius 0.5.
        /// </summary>
        private Vector3 GetStrikeAttackLaneOffset(DroneSoccerAgent defender)
        {
            if (this.goalAnchor == null || this.config == null)
                return Vector3.zero;

            float laneRadius = Mathf.Min(
            this.config.goalRadius * Mathf.Clamp(this.config.laneOffsetRatio, 0f, 0.9f),
            this.config.EffectiveScoringRadius * 0.9f);
            Vector3 bestLane = Vector3.zero;
            float bestScore = this.ScoreAttackLane(bestLane, defender);

            const int candidateCount = 16;
            for (int i = 0; i < candidateCount; i++)
            {
                float angle = (180f + this.strategyAttempt * 137.50777f + i * 22.5f) * Mathf.Deg2Rad;
                Vector3 candidateLane = (this.goalAnchor.right * Mathf.Cos(angle)
                                         + this.goalAnchor.up * Mathf.Sin(angle)) * laneRadius;
                float candidateScore = this.ScoreAttackLane(candidateLane, defender);
                if (candidateScore > bestScore + 0.001f)
                {
                    bestScore = candidateScore;
                    bestLane = candidateLane;
                }
            }

            return bestLane;
        }
        /// <summary>
        /// The score is the distance from the lane to the nearest predicted defender in the goal
        /// plane, capped at 2 × goalRadius, minus 5% of the sideways move from the striker's
        /// current spot. Higher scores mean clearer, closer lanes.
        /// </summary>
        private float ScoreAttackLane(Vector3 lane, DroneSoccerAgent fallbackDefender)
        {
            float minimumObstacleDistance = this.config.goalRadius * 2f;
            DroneSoccerAgent[] defenders = this.match != null ? this.match.Defenders : null;
            int defenderCount = defenders != null && defenders.Length != 0 ? defenders.Length : 1;
            // Lead time is the shorter of predictionTime and the striker's time to the goal at
            // dash speed. For example, 6 units at 12 u/s gives 0.5 s.
            float predictionTime = Mathf.Min(
            this.config.predictionTime,
            Vector3.Distance(this.transform.position, this.goalAnchor.position)
            / Mathf.Max(0.1f, this.config.maxSpeed * this.config.dashSpeedMultiplier));

            // Uses every defender from the match when that list is non-empty, otherwise only the
            // given defender. Inactive or missing defenders are skipped.
            for (int index = 0; index < defenderCount; index++)
            {
                DroneSoccerAgent defender = defenders != null && defenders.Length != 0 ? defenders[index] : fallbackDefender;
                if (defender == null || !defender.isActiveAndEnabled)
                    continue;

                Rigidbody defenderBody = DroneSoccerAgent.GetAgentBody(defender);
                Vector3 defenderPosition = defenderBody != null
                ? defenderBody.position
                : defender.transform.position;
                Vector3 defenderVelocity = defenderBody != null
                ? defenderBody.velocity
                : Vector3.zero;
                Vector3 predictedLateralPosition = Vector3.ProjectOnPlane(
                defenderPosition + defenderVelocity * predictionTime
                - this.goalAnchor.position,
                this.goalAnchor.forward);
                minimumObstacleDistance = Mathf.Min(
                minimumObstacleDistance,
                Vector3.Distance(lane, predictedLateralPosition));
            }

            Vector3 currentLateralPosition = Vector3.ProjectOnPlane(
            this.transform.position - this.goalAnchor.position,
            this.goalAnchor.forward);
            return minimumObstacleDistance
            - Vector3.Distance(lane, currentLateralPosition) * 0.05f;
        }
        /// <summary>
        /// For an AI partner, returns its chosen lane. For a human partner, returns its in-plane
        /// offset predicted up to 0.25 s ahead and clamped to the scoring radius.
        /// </summary>
        private Vector3 GetPartnerAttackLaneOffset()
        {
            if (this.primaryOther == null)
                return Vector3.zero;
            if (!this.primaryOther.IsHumanControlled)
                return this.primaryOther.selectedLaneOffset;

            Rigidbody partnerBody = DroneSoccerAgent.GetAgentBody(this.primaryOther);
            Vector3 predictedPartnerPosition = this.primaryOther.transform.position;
            if (partnerBody != null)
                predictedPartnerPosition += partnerBody.velocity
                * Mathf.Min(0.25f, this.config.predictionTime);
            Vector3 partnerRelativePosition = predictedPartnerPosition
            - this.goalAnchor.position;
            return Vector3.ClampMagnitude(
            Vector3.ProjectOnPlane(partnerRelativePosition, this.goalAnchor.forward),
            this.config.EffectiveScoringRadius);
        }

        /// <summary>
        /// Tactical states are the role loops. Disabled, Ready, ReturnHome and Recover are never
        /// subject to stateTimeout.
        /// </summary>
        private static bool IsTacticalState(DroneSoccerAgentStateId state) => state != DroneSoccerAgentStateId.Disabled && state != DroneSoccerAgentStateId.Ready && state != DroneSoccerAgentStateId.ReturnHome && state != DroneSoccerAgentStateId.Recover;
    }
}
