/*
 * Describes drone steering goals and contact rules, and predicts where a moving target can be met.
 * DroneNavigationGoal records a fixed point or a Rigidbody to intercept, with speed, acceleration
 * and arrival settings. DroneContactPolicy decides which bodies to separate from. PredictIntercept
 * solves for the earliest time a pursuer at constant speed reaches a target moving in a straight
 * line.
 */
using System;
using UnityEngine;

namespace DroneSoccerAI
{
    [Serializable]
    public struct DroneNavigationGoal
    {
        public DroneNavigationGoalKind Kind;
        public Vector3 Position;
        public Rigidbody MovingTarget;
        public Vector3 InterceptOffset;
        public float ArrivalRadius;
        public float SpeedMultiplier;
        public float AccelerationMultiplier;
        public bool ConstrainToFlightVolume;
        public bool AvoidObstacles;

        /// <summary>
        /// Builds a Position goal; MovingTarget and InterceptOffset keep their default values.
        /// </summary>
        public static DroneNavigationGoal At(
            Vector3 position,
            float radius = 0.35f,
            float speed = 1.0f,
            bool constrainToFlightVolume = true,
            bool avoidObstacles = true,
            float acceleration = 1.0f)
        {
            return new DroneNavigationGoal
            {
                Kind = DroneNavigationGoalKind.Position,
                Position = position,
                ArrivalRadius = radius,
                SpeedMultiplier = speed,
                AccelerationMultiplier = acceleration,
                ConstrainToFlightVolume = constrainToFlightVolume,
                AvoidObstacles = avoidObstacles
            };
        }

        /// <summary>
        /// Intercept goals always set ConstrainToFlightVolume and AvoidObstacles to true; only
        /// position goals can turn them off.
        /// </summary>
        public static DroneNavigationGoal Intercept(
            Rigidbody target,
            float radius = 0.5f,
            float speed = 1.0f,
            Vector3 interceptOffset = default,
            float acceleration = 1.0f)
        {
            return new DroneNavigationGoal
            {
                Kind = DroneNavigationGoalKind.Intercept,
                MovingTarget = target,
                InterceptOffset = interceptOffset,
                ArrivalRadius = radius,
                SpeedMultiplier = speed,
                AccelerationMultiplier = acceleration,
                ConstrainToFlightVolume = true,
                AvoidObstacles = true
            };
        }
    }

    [Serializable]
    public struct DroneContactPolicy
    {
        public bool AllowAllAgentContact;
        public bool AllowDesignatedContact;
        public Rigidbody DesignatedTarget;

        /// <summary>
        /// Separation is skipped for null, for every body when AllowAllAgentContact is set, or for
        /// DesignatedTarget alone when AllowDesignatedContact is set.
        /// </summary>
        public bool ShouldSeparateFrom(Rigidbody other)
        {
            return other != null
                && !AllowAllAgentContact
                && (!AllowDesignatedContact || other != DesignatedTarget);
        }
    }

    public static class DroneSoccerNavigationMath
    {
        public static Vector3 PredictIntercept(
            Vector3 targetPosition,
            Vector3 targetVelocity,
            Vector3 pursuerPosition,
            float pursuerSpeed,
            float maxPrediction)
        {
            // The 0.1 floor keeps the division and the quadratic away from zero speed.
            float speed = Mathf.Max(0.1f, pursuerSpeed);
            Vector3 toTarget = targetPosition - pursuerPosition;
            // Straight-line travel time is the fallback when no non-negative root exists.
            float time = toTarget.magnitude / speed;

            // The coefficients come from |toTarget + targetVelocity·t| = speed·t.
            float a = targetVelocity.sqrMagnitude - speed * speed;
            float b = 2f * Vector3.Dot(toTarget, targetVelocity);
            float c = toTarget.sqrMagnitude;

            if (Mathf.Abs(a) < 0.0001f)
            {
                // When the speeds are equal the equation is linear, and it has a positive root
                // only when the target approaches (b < 0).
                if (b < -0.0001f) time = -c / b;
            }
            else
            {
                float disc = b * b - 4f * a * c;
                if (disc >= 0f)
                {
                    float root = Mathf.Sqrt(disc);
                    float t0 = (-b - root) / (2f * a);
                    float t1 = (-b + root) / (2f * a);
                    if (t0 >= 0f && t1 >= 0f) time = Mathf.Min(t0, t1);
                    else if (t0 >= 0f) time = t0;
                    else if (t1 >= 0f) time = t1;
                }
            }

            // Example: a still target 10 ahead at speed 5 gives roots 2 and −2, so time is 2; a
            // maxPrediction of 1.5 clamps it to 1.5.
            time = Mathf.Clamp(time, 0f, Mathf.Max(0f, maxPrediction));
            return targetPosition + targetVelocity * time;
        }
    }
}
