/*
 * Detects goals by watching each strike agent's position against a plane through the attack goal
 * anchor, whose forward axis points out of the field. GoalCrossingTracker is a per-agent state
 * machine. It arms when the agent is at least the confirmation distance on the field side, records
 * whether a later field-to-goal crossing of the plane fell within the scoring radius, and reports
 * a score once the agent is that distance past the plane. DroneSoccerGoalSensor keeps one tracker
 * per strike at the same index, steps them every FixedUpdate, and passes each score to the match
 * controller, which decides whether it counts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DroneSoccerAI
{
    public sealed class GoalCrossingTracker
    {
        /// <summary>
        /// Set once the agent's depth is at or below minus the confirmation distance, i.e. clearly
        /// on the field side.
        /// </summary>
        bool armedFromNegativeSide;
        /// <summary>
        /// True if the attempt flag was set on some tick while armed; without it no score is
        /// reported.
        /// </summary>
        bool armedDuringActiveAttempt;
        bool crossedInsideAperture;
        /// <summary>
        /// Blocks a second score until the agent rearms on the field side.
        /// </summary>
        bool scoredThisTraversal;
        Vector3 previousPosition;
        bool hasPrevious;

        public void Reset()
        {
            armedFromNegativeSide = false;
            armedDuringActiveAttempt = false;
            crossedInsideAperture = false;
            scoredThisTraversal = false;
            previousPosition = Vector3.zero;
            hasPrevious = false;
        }

        public bool Observe(Vector3 position, Transform anchor, float effectiveRadius,
            float confirmationDistance, bool attemptActive = true)
        {
            if (anchor == null)
                return false;

            Vector3 normal = anchor.forward;
            // Signed distance along the anchor's forward: negative on the field side, positive
            // past the goal plane.
            float depth = Vector3.Dot(position - anchor.position, normal);

            // The first observation only seeds the previous position; a crossing needs two
            // samples, so this call never scores.
            if (!hasPrevious)
            {
                previousPosition = position;
                hasPrevious = true;
                armedFromNegativeSide = depth <= -confirmationDistance;
                armedDuringActiveAttempt = armedFromNegativeSide && attemptActive;
                return false;
            }

            float previousDepth = Vector3.Dot(previousPosition - anchor.position, normal);
            // Rearming on the field side also clears the aperture result and the scored latch,
            // which starts a fresh traversal.
            if (depth <= -confirmationDistance)
            {
                armedFromNegativeSide = true;
                armedDuringActiveAttempt |= attemptActive;
                crossedInsideAperture = false;
                scoredThisTraversal = false;
            }
            else if (previousDepth > 0f && depth < 0f)
            {
                // Moving back to the field side disarms the traversal.
                armedFromNegativeSide = false;
                armedDuringActiveAttempt = false;
                crossedInsideAperture = false;
                scoredThisTraversal = false;
            }
            if (armedFromNegativeSide && attemptActive)
                armedDuringActiveAttempt = true;

            // Only a field-to-goal crossing counts, and t locates where the segment meets the
            // plane. Example: previousDepth -0.2 and depth 0.3 give t = 0.2 / 0.5 = 0.4, so the
            // crossing point is 40% of the way from the previous position to the current one.
            if (armedFromNegativeSide && previousDepth <= 0f && depth > 0f)
            {
                float denominator = depth - previousDepth;
                float t = denominator > Mathf.Epsilon ? -previousDepth / denominator : 0f;
                Vector3 crossingPoint = Vector3.Lerp(previousPosition, position, Mathf.Clamp01(t));
                Vector3 lateral = crossingPoint - anchor.position;
                // Removes the normal component so only the in-plane offset from the anchor is
                // compared with the radius; squaring both sides avoids a square root.
                lateral -= normal * Vector3.Dot(lateral, normal);
                crossedInsideAperture = lateral.sqrMagnitude <= effectiveRadius * effectiveRadius;
            }

            // Scoring waits until the agent is a full confirmation distance past the plane.
            // Example with a distance of 0.5: depth 0.3 keeps waiting, while depth 0.6 scores if
            // the other conditions hold.
            bool depthConfirmed = depth >= confirmationDistance;
            bool scored = armedFromNegativeSide
                       && armedDuringActiveAttempt
                       && crossedInsideAperture
                       && depthConfirmed
                       && !scoredThisTraversal;
            // After a score the tracker disarms, so the agent must return to a depth at or below
            // minus the confirmation distance before another goal.
            if (scored)
            {
                scoredThisTraversal = true;
                armedFromNegativeSide = false;
                armedDuringActiveAttempt = false;
            }
            else if (depthConfirmed && !crossedInsideAperture)
            {
                // Reaching confirmation depth without an in-radius crossing disarms the traversal,
                // so passing outside the aperture and then drifting sideways can't score.
                armedFromNegativeSide = false;
                armedDuringActiveAttempt = false;
            }

            // The previous position advances on every call after the first, including calls that
            // score or disarm.
            previousPosition = position;
            return scored;
        }
    }

    /// <summary>Plane-crossing goal validation for the strike agents.</summary>
    public sealed class DroneSoccerGoalSensor : MonoBehaviour
    {
        [SerializeField] Transform attackGoalAnchor;
        [SerializeField] DroneSoccerMatchController matchController;
        /// <summary>
        /// Set to strikes[0] by Configure.
        /// </summary>
        [SerializeField] DroneSoccerAgent strike;
        /// <summary>
        /// Tracked strikes; strikeTrackers holds one tracker per entry at the same index, kept in
        /// step by EnsureTrackerCount.
        /// </summary>
        [SerializeField] DroneSoccerAgent[] strikes;
        [SerializeField] DroneSoccerAIConfig config;
        readonly List<GoalCrossingTracker> strikeTrackers = new List<GoalCrossingTracker>();

        public Transform AttackGoalAnchor => attackGoalAnchor;

        public void Configure(
            Transform anchor,
            DroneSoccerMatchController controller,
            DroneSoccerAgent strikeAgent,
            DroneSoccerAIConfig aiConfig)
        {
            // Wraps a single agent in a one-element array; a null agent becomes a null array,
            // which the array overload turns into an empty lineup.
            Configure(
                anchor,
                controller,
                strikeAgent == null ? null : new[] { strikeAgent },
                aiConfig);
        }

        public void Configure(
            Transform anchor,
            DroneSoccerMatchController controller,
            DroneSoccerAgent[] strikeAgents,
            DroneSoccerAIConfig aiConfig)
        {
            attackGoalAnchor = anchor;
            matchController = controller;
            strikes = strikeAgents ?? new DroneSoccerAgent[0];
            strike = strikes.Length > 0 ? strikes[0] : null;
            config = aiConfig;
            // Trackers are rebuilt rather than reused, so state from an earlier lineup can't carry
            // over to a different agent at the same index.
            strikeTrackers.Clear();
            for (int i = 0; i < strikes.Length; i++)
                strikeTrackers.Add(new GoalCrossingTracker());
            ResetAttempt();
        }

        public void ResetAttempt()
        {
            EnsureTrackerCount();
            for (int i = 0; i < strikeTrackers.Count; i++)
                strikeTrackers[i].Reset();
        }

        void FixedUpdate()
        {
            Tick();
        }

        /// <summary>
        /// Resets only the trackers whose slot holds this agent; an agent listed twice gets both
        /// reset, and an unknown agent resets nothing.
        /// </summary>
        public void ResetAttempt(DroneSoccerAgent agent)
        {
            EnsureTrackerCount();
            for (int i = 0; i < strikes.Length; i++)
                if (strikes[i] == agent)
                    strikeTrackers[i].Reset();
        }

        public void Tick()
        {
            // Without an anchor, controller or config nothing is observed, and tracker state is
            // left as it is.
            if (attackGoalAnchor == null || matchController == null || config == null)
                return;
            EnsureTrackerCount();

            for (int i = 0; i < strikes.Length; i++)
            {
                var candidate = strikes[i];
                if (candidate == null)
                    continue;

                // The attempt flag is always true for human-controlled strikes; AI strikes count
                // only while a goal attempt is active and the forward dash has begun. A true
                // result is passed on as a validated crossing, which skips the controller's own
                // active-attempt check.
                if (strikeTrackers[i].Observe(
                        candidate.transform.position,
                        attackGoalAnchor,
                        config.EffectiveScoringRadius,
                        config.crossingConfirmationDistance,
                        candidate.IsHumanControlled
                        || (candidate.IsGoalAttemptActive && candidate.HasStartedForwardDash)))
                {
                    matchController.TryRegisterValidatedCrossing(candidate);
                }
            }
        }

        /// <summary>
        /// Matches the tracker list to strikes before any index is used, so a strikes array set
        /// without Configure still lines up: missing trackers are appended and extra ones are
        /// dropped from the end.
        /// </summary>
        void EnsureTrackerCount()
        {
            strikes ??= new DroneSoccerAgent[0];
            while (strikeTrackers.Count < strikes.Length)
                strikeTrackers.Add(new GoalCrossingTracker());
            while (strikeTrackers.Count > strikes.Length)
                strikeTrackers.RemoveAt(strikeTrackers.Count - 1);
        }
    }
}
