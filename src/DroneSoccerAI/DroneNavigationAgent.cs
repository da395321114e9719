/*
 * Steers a Rigidbody toward a navigation goal on each physics step. It blends goal seeking,
 * separation from other agents, obstacle avoidance and flight-volume containment into one desired
 * velocity, clamps it, and applies a velocity change capped by acceleration. SetGoal resolves the
 * target and restarts progress tracking only when the goal's kind or moving target changes. Tick
 * does nothing without body, config, flight volume and a goal, or while the owner is
 * human-controlled. MonitorProgress raises IsStuck and counts recovery attempts. Callers answer
 * through GetRecoveryPoint, AcknowledgeStuck, CompleteRecovery and SafeReset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DroneSoccerAI
{
    public enum DroneNavigationGoalKind { None, Position, Intercept }

    [RequireComponent(typeof(Rigidbody))]
    public sealed class DroneNavigationAgent : MonoBehaviour
    {
        /// <summary>
        /// This list is shared by every instance and maintained by OnEnable and OnDisable, so only
        /// enabled agents are considered in separation.
        /// </summary>
        private static readonly List<DroneNavigationAgent> ActiveAgents = new List<DroneNavigationAgent>();

        [SerializeField] private Rigidbody body;
        [SerializeField] private DroneFlightVolume flightVolume;
        [SerializeField] private DroneSoccerAIConfig config;

        private DroneNavigationGoal goal;
        private DroneContactPolicy contactPolicy;
        /// <summary>
        /// These three values snapshot where a stuck-check window began. MonitorProgress compares
        /// against them and then refreshes them.
        /// </summary>
        private Vector3 progressStart;
        private Vector3 progressTarget;
        private float progressStartDistance;
        private float progressTimer;
        private int recoveryAttempts;
        private Vector3 resolvedGoalTarget;
        private DroneSoccerCollisionResponse collisionResponse;
        private DroneSoccerAgent owner;
        /// <summary>
        /// The moving target's position and velocity are cached and resampled only every reaction
        /// interval, so intercept prediction works from data that can be up to one interval old.
        /// </summary>
        private bool hasTargetObservation;
        private float targetObservationAge;
        private Vector3 observedTargetPosition;
        private Vector3 observedTargetVelocity;

        public Rigidbody Body => body;
        public Vector3 CurrentTarget { get; private set; }
        public Vector3 FinalTarget => resolvedGoalTarget;
        public bool HasGoal => goal.Kind != DroneNavigationGoalKind.None;
        /// <summary>
        /// Goal multipliers are floored at 0.1 so a zero multiplier still moves the drone. The
        /// result is 0 when there is no goal.
        /// </summary>
        public float CurrentSpeedMultiplier =>
            HasGoal ? Mathf.Max(0.1f, goal.SpeedMultiplier) * DifficultySpeedMultiplier : 0.0f;
        public float CurrentAccelerationMultiplier =>
            HasGoal ? Mathf.Max(0.1f, goal.AccelerationMultiplier) * DifficultyAccelerationMultiplier : 0.0f;
        private float DifficultySpeedMultiplier =>
            owner != null && config != null ? config.GetAISpeedMultiplier(owner.Team) : 1.0f;
        private float DifficultyAccelerationMultiplier =>
            owner != null && config != null ? config.GetAIAccelerationMultiplier(owner.Team) : 1.0f;
        public bool IsStuck { get; private set; }
        public int RecoveryAttempts => recoveryAttempts;
        /// <summary>
        /// MonitorProgress caps recoveryAttempts at this same limit, so once this becomes true it
        /// stays true until CompleteRecovery or SafeReset resets the count.
        /// </summary>
        public bool RequiresSafeReset =>
            config != null && recoveryAttempts >= Mathf.Max(1, config.maxRecoveryAttempts);
        public bool AllowsContactWith(Rigidbody other)
        {
            return other != null && !contactPolicy.ShouldSeparateFrom(other);
        }

        public void Configure(DroneFlightVolume volume, DroneSoccerAIConfig aiConfig)
        {
            flightVolume = volume;
            config = aiConfig;
            // The owner may be absent; the difficulty multipliers then fall back to 1.
            owner = GetComponent<DroneSoccerAgent>();
            hasTargetObservation = false;
            if (body == null)
            {
                body = GetComponent<Rigidbody>();
            }
            collisionResponse = GetComponent<DroneSoccerCollisionResponse>();
            // This dereferences body, so a Rigidbody must be present, which RequireComponent
            // ensures.
            progressStart = body.position;
            progressStartDistance = 0.0f;
            progressTimer = 0.0f;
            recoveryAttempts = 0;
            IsStuck = false;
        }

        public void SetGoal(DroneNavigationGoal newGoal, DroneContactPolicy policy = default)
        {
            // Only a change of kind or moving target counts as a new goal. Calling SetGoal again
            // with a new Position of the same kind keeps the progress window and the cached
            // observation, so per-frame updates do not reset stuck detection.
            var changedVisibleGoal = goal.Kind != newGoal.Kind || goal.MovingTarget != newGoal.MovingTarget;
            if (changedVisibleGoal)
            {
                hasTargetObservation = false;
            }
            goal = newGoal;
            contactPolicy = policy;
            if (body != null)
            {
                // This first target is the raw target position plus offset, without prediction;
                // Tick replaces it with the predicted intercept.
                CurrentTarget = newGoal.Kind == DroneNavigationGoalKind.Intercept && newGoal.MovingTarget != null
                    ? newGoal.MovingTarget.position + newGoal.InterceptOffset
                    : newGoal.Position;
                resolvedGoalTarget = CurrentTarget;
                if (newGoal.ConstrainToFlightVolume && flightVolume != null && config != null)
                {
                    resolvedGoalTarget = flightVolume.Constrain(
                        resolvedGoalTarget,
                        config.boundaryBuffer * 0.25f);
                }
                if (changedVisibleGoal)
                {
                    progressStart = body.position;
                    progressTarget = resolvedGoalTarget;
                    progressStartDistance = Vector3.Distance(body.position, resolvedGoalTarget);
                    progressTimer = 0.0f;
                }
            }
        }

        public void ClearGoal()
        {
            goal = default;
            hasTargetObservation = false;
            contactPolicy = default;
            IsStuck = false;
            // While idle, FinalTarget and CurrentTarget report the drone's own position.
            resolvedGoalTarget = body != null ? body.position : transform.position;
            CurrentTarget = resolvedGoalTarget;
            progressTimer = 0.0f;
        }

        public void AcknowledgeStuck()
        {
            // Only the flag is cleared; recoveryAttempts is kept, so repeated stuck detections
            // still build toward RequiresSafeReset.
            IsStuck = false;
        }

        public void CompleteRecovery()
        {
            recoveryAttempts = 0;
            IsStuck = false;
            progressTimer = 0.0f;
            if (body != null)
            {
                progressStart = body.position;
            }
        }

        public Vector3 GetRecoveryPoint(float heightOffset)
        {
            if (body == null || config == null || flightVolume == null)
            {
                return transform.position;
            }

            // Backward is the fallback escape direction when no usable obstacle is found nearby.
            var direction = -transform.forward;
            var closestDistance = float.PositiveInfinity;
            var colliders = Physics.OverlapSphere(
                body.position,
                config.obstacleProbeDistance * 2.0f,
                config.obstacleMask,
                QueryTriggerInteraction.Ignore);
            foreach (var collider in colliders)
            {
                if (collider == null || collider.attachedRigidbody == body)
                {
                    continue;
                }

                // A mesh field can be non-convex. Its collider bounds remain
                // available for open wall panels, unlike ClosestPoint on an
                // unreadable non-convex mesh collider.
                var meshCollider = collider as MeshCollider;
                var closest = meshCollider != null && !meshCollider.convex
                    ? collider.bounds.ClosestPoint(body.position)
                    : collider.ClosestPoint(body.position);
                var distance = Vector3.Distance(body.position, closest);
                // Farther hits are skipped, as are hits at almost zero distance, where the body
                // touches or overlaps the collider and the away direction is undefined.
                if (distance >= closestDistance || distance <= 0.001f)
                {
                    continue;
                }

                closestDistance = distance;
                direction = (body.position - closest).normalized;
            }

            // The drone moves at least 1 unit away from the nearest obstacle and heightOffset up,
            // then the point is clamped with the full boundary buffer.
            var recoveryDistance = Mathf.Max(1.0f, config.obstacleProbeDistance);
            var point = body.position + direction * recoveryDistance + Vector3.up * heightOffset;
            return flightVolume.Constrain(point, config.boundaryBuffer);
        }

        public bool HasArrived(float radius = -1.0f)
        {
            // A radius of zero or less falls back to the goal's arrival radius, floored at 0.1.
            var effective = radius > 0.0f ? radius : Mathf.Max(goal.ArrivalRadius, 0.1f);
            return HasGoal
                && body != null
                && Vector3.Distance(body.position, resolvedGoalTarget) <= effective;
        }

        public void SafeReset(Transform spawn)
        {
            if (spawn == null || body == null) return;
            body.position = spawn.position;
            body.rotation = spawn.rotation;
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            collisionResponse?.ResetRecovery();
            recoveryAttempts = 0;
            progressStart = body.position;
            progressStartDistance = 0.0f;
            progressTimer = 0.0f;
            IsStuck = false;
            // ClearGoal runs last, so the drone stays idle after a reset until a new goal is set.
            ClearGoal();
        }

        private void Awake()
        {
            if (body == null) body = GetComponent<Rigidbody>();
        }

        private void OnEnable()
        {
            // The check keeps re-enabling from adding a duplicate entry, which would double this
            // agent's separation weight.
            if (!ActiveAgents.Contains(this)) ActiveAgents.Add(this);
        }

        private void OnDisable()
        {
            ActiveAgents.Remove(this);
        }

        private void FixedUpdate()
        {
            Tick(Time.fixedDeltaTime);
        }

        public void Tick(float deltaTime)
        {
            if (body == null
                || config == null
                || flightVolume == null
                || !HasGoal
                || (owner != null && owner.IsHumanControlled))
            {
                return;
            }

            deltaTime = Mathf.Max(0.0f, deltaTime);
            targetObservationAge += deltaTime;
            resolvedGoalTarget = ResolveTarget();
            if (goal.ConstrainToFlightVolume)
            {
                resolvedGoalTarget = flightVolume.Constrain(
                    resolvedGoalTarget,
                    config.boundaryBuffer * 0.25f);
            }
            CurrentTarget = resolvedGoalTarget;
            var toTarget = CurrentTarget - body.position;
            var distance = toTarget.magnitude;
            // Speed ramps down near the target. With ArrivalRadius 1 the ramp spans 3 units: at
            // distance 1.5 the drone seeks at half of max speed, and at 3 or more at full speed.
            // The ramp span never drops below 0.5.
            var speedBlend = Mathf.Clamp01(distance / Mathf.Max(goal.ArrivalRadius * 3.0f, 0.5f));
            var desired = distance > 0.01f
                ? toTarget / distance * config.maxSpeed * CurrentSpeedMultiplier * speedBlend
                : Vector3.zero;

            desired += CalculateSeparation();
            if (goal.AvoidObstacles)
            {
                desired += CalculateObstacleAvoidance(desired);
            }
            if (goal.ConstrainToFlightVolume)
            {
                // The containment offset is scaled by maxAcceleration, so being 1 unit outside the
                // padded box adds maxAcceleration to the desired velocity.
                desired += flightVolume.GetContainment(
                                body.position,
                                config.boundaryBuffer * 0.25f) * config.maxAcceleration;
            }

            // Clamping after all contributions keeps separation, avoidance and containment from
            // exceeding the speed cap.
            desired = Vector3.ClampMagnitude(desired, config.maxSpeed * CurrentSpeedMultiplier);
            var acceleration = config.maxAcceleration * CurrentAccelerationMultiplier;
            if (collisionResponse != null)
            {
                acceleration = collisionResponse.LimitSteeringAcceleration(acceleration);
            }
            // The velocity change per step is capped. For example, acceleration 10 and deltaTime
            // 0.02 allow at most 0.2 per step.
            var steering = Vector3.ClampMagnitude(desired - body.velocity, acceleration * deltaTime);
            body.velocity += steering;

            // Below a speed of about 0.32 the heading is left unchanged, which avoids LookRotation
            // on a near-zero direction.
            if (body.velocity.sqrMagnitude > 0.1f)
            {
                var rotation = Quaternion.LookRotation(body.velocity.normalized, Vector3.up);
                body.MoveRotation(Quaternion.RotateTowards(
                    body.rotation,
                    rotation,
                    config.rotationSpeed * deltaTime));
            }

            // The distance passed on is the one measured before this step's velocity change.
            MonitorProgress(distance, deltaTime);
        }

        private Vector3 ResolveTarget()
        {
            if (goal.Kind == DroneNavigationGoalKind.Intercept && goal.MovingTarget != null)
            {
                // Without an owner the interval is 0, so the target is resampled on every tick.
                var observationInterval = owner != null ? config.GetAIReactionInterval(owner.Team) : 0.0f;
                if (!hasTargetObservation || targetObservationAge >= observationInterval)
                {
                    observedTargetPosition = goal.MovingTarget.position;
                    observedTargetVelocity = goal.MovingTarget.velocity;
                    targetObservationAge = 0.0f;
                    hasTargetObservation = true;
                }
                var intercept = DroneSoccerNavigationMath.PredictIntercept(
                    observedTargetPosition,
                    observedTargetVelocity,
                    body.position,
                    config.maxSpeed * CurrentSpeedMultiplier,
                    config.predictionTime);
                return intercept + goal.InterceptOffset;
            }
            return goal.Position;
        }

        private Vector3 CalculateSeparation()
        {
            var separation = Vector3.zero;
            for (var i = 0; i < ActiveAgents.Count; i++)
            {
                var other = ActiveAgents[i];
                // Two centers of the same team skip each other here and in obstacle avoidance.
                if (other == this || other.body == null || IsSameTeamCenter(other.body))
                {
                    continue;
                }
                if (!contactPolicy.ShouldSeparateFrom(other.body))
                {
                    continue;
                }
                var away = body.position - other.body.position;
                var distance = away.magnitude;
                if (distance > 0.001f && distance < config.separationRadius)
                {
                    // Push strength falls linearly from 1 at contact to 0 at separationRadius.
                    // With radius 2 and distance 0.5, it is 0.75 along the away direction.
                    separation += away / distance * (1.0f - distance / config.separationRadius);
                }
            }
            return separation * config.separationWeight;
        }

        private Vector3 CalculateObstacleAvoidance(Vector3 desiredVelocity)
        {
            if (desiredVelocity.sqrMagnitude < 0.01f)
            {
                return Vector3.zero;
            }

            var direction = desiredVelocity.normalized;
            if (!Physics.SphereCast(
                body.position,
                config.obstacleProbeRadius,
                direction,
                out var hit,
                config.obstacleProbeDistance,
                config.obstacleMask,
                QueryTriggerInteraction.Ignore))
            {
                return Vector3.zero;
            }
            var otherBody = hit.rigidbody;
            // A static collider has no rigidbody, so it always passes this check and is avoided.
            if (otherBody == body
                || IsSameTeamCenter(otherBody)
                || (otherBody != null && !contactPolicy.ShouldSeparateFrom(otherBody)))
            {
                return Vector3.zero;
            }
            // The push follows the hit surface's normal with a slight upward bias, at a fixed
            // magnitude set by obstacleAvoidanceWeight.
            return (hit.normal + Vector3.up * 0.2f).normalized * config.obstacleAvoidanceWeight;
        }

        private bool IsSameTeamCenter(Rigidbody otherBody)
        {
            if (otherBody == null)
            {
                return false;
            }

            var self = GetComponent<DroneSoccerAgent>();
            var other = otherBody.GetComponentInParent<DroneSoccerAgent>();
            return self != null
                && other != null
                && self.Role == DroneSoccerRole.Center
                && other.Role == DroneSoccerRole.Center
                && self.Team == other.Team;
        }

        private void MonitorProgress(float targetDistance, float deltaTime)
        {
            progressTimer += deltaTime;
            // The drone is judged only once per stuckCheckDuration of accumulated ticking.
            if (progressTimer < config.stuckCheckDuration) return;

            var movedFromStart = Vector3.Distance(progressStart, body.position);
            var approach = progressStartDistance - Vector3.Distance(body.position, progressTarget);
            // A drone is stuck only while still beyond twice the arrival radius, and only if
            // within the window it moved less than stuckDistance and closed less than
            // stuckDistance on the target. With stuckDistance 0.3, a drone that moved 0.2 and
            // closed 0.1 is stuck.
            IsStuck = targetDistance > goal.ArrivalRadius * 2.0f
                && movedFromStart < config.stuckDistance
                && approach < config.stuckDistance;
            if (IsStuck)
            {
                recoveryAttempts = Mathf.Min(
                    recoveryAttempts + 1,
                    Mathf.Max(1, config.maxRecoveryAttempts));
            }
            // A new window begins after every check, whether or not the drone was stuck.
            progressStart = body.position;
            progressTarget = resolvedGoalTarget;
            progressStartDistance = targetDistance;
            progressTimer = 0.0f;
        }
    }
}
