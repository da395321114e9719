/*
 * For a human-controlled soccer agent, takes collision handling away from YeDronePhysics and runs
 * it with a DroneSoccerCollisionResponse. Control begins once both Configure and enabling have
 * happened, in either order. YeDronePhysics' collision speed threshold is then raised to infinity,
 * and a copy of its physics profile is installed and kept in sync each fixed step with the body
 * mass and drag the response applies. Collisions with objects the response does not handle start a
 * timed recovery that ResetContact ends, and disabling restores the saved threshold, profile, mass
 * and drag.
 */
using UnityEngine;
using UnityEngine.Scripting;

namespace Drone
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(LeafDronePhysics.YeDronePhysics))]
    [DefaultExecutionOrder(-50)]
    [Preserve]
    public sealed class DroneSoccerPlayerContact : MonoBehaviour, DroneSoccerAI.IDroneSoccerPlayerContact
    {
        private LeafDronePhysics.YeDronePhysics flight;
        private Rigidbody body;
        private DroneSoccerAI.DroneSoccerCollisionResponse response;
        private LeafDronePhysics.YeDronePhysicsConfiguration originalProfile;
        private LeafDronePhysics.YeDronePhysicsConfiguration matchProfile;
        private float collisionMinSpeed;
        private float resetAt;
        private Vector3 lastVelocity;
        private bool ownsContact;
        private bool recoveringFromEnvironment;

        public void Configure(DroneSoccerAI.DroneSoccerCollisionResponse collisionResponse)
        {
            response = collisionResponse;
            flight = GetComponent<LeafDronePhysics.YeDronePhysics>();
            body = GetComponent<Rigidbody>();
            if (isActiveAndEnabled) BeginContactControl();
        }

        private void OnEnable()
        {
            BeginContactControl();
        }

        private void BeginContactControl()
        {
            // ownsContact makes this run once per enable, so the saved threshold is never
            // overwritten by the infinite one.
            if (ownsContact || response == null || !response.IsConfigured || flight == null) return;
            var agent = GetComponent<DroneSoccerAI.DroneSoccerAgent>();
            if (agent == null || !agent.IsHumanControlled) return;

            collisionMinSpeed = flight.CollisionMinSpeed;
            flight.CollisionMinSpeed = float.PositiveInfinity;
            ownsContact = true;
            ApplyMatchProfile();
        }

        private void FixedUpdate()
        {
            if (ownsContact) ApplyMatchProfile();
        }

        private void ApplyMatchProfile()
        {
            if (flight.physicsConfig == null) return;
            // A profile set by other code is taken as the new original and copied again.
            if (flight.physicsConfig != matchProfile)
            {
                originalProfile = flight.physicsConfig;
                matchProfile = new LeafDronePhysics.YeDronePhysicsConfiguration(originalProfile);
                flight.physicsConfig = matchProfile;
            }

            response.ApplyBodySettings();
            matchProfile.mass = body.mass;
            matchProfile.drag = body.drag;
        }

        private void LateUpdate()
        {
            // The speed checked on impact comes from this last frame's value, not from the body's
            // velocity inside the collision callback.
            if (ownsContact) lastVelocity = body.velocity;
        }

        private void OnCollisionEnter(Collision collision)
        {
            // For example, with a stored threshold of 3, a hit at 2.5 is ignored, while a hit at 4
            // starts recovery unless a recovery is already running.
            if (!ownsContact || response.HandlesCollisionWith(collision.rigidbody) ||
                flight.IsCollision || lastVelocity.magnitude <= collisionMinSpeed) return;
            flight.IsCollision = true;
            body.maxAngularVelocity = flight.MaxAngularSpeed;
            recoveringFromEnvironment = true;
            // A negative ResetCollisionDuration is clamped to 0, so recovery ends on the next
            // Update.
            resetAt = Time.time + Mathf.Max(0f, flight.ResetCollisionDuration);
        }

        private void Update()
        {
            if (recoveringFromEnvironment && Time.time >= resetAt) ResetContact();
        }

        /// <summary>
        /// Public so recovery can be ended early. It restores the angular velocity limit of 50,
        /// aligns TargetQuad to the body's current rotation and clears the stored velocity.
        /// </summary>
        public void ResetContact()
        {
            if (!ownsContact || flight == null || body == null) return;
            recoveringFromEnvironment = false;
            flight.IsCollision = false;
            body.maxAngularVelocity = 50f;
            flight.TargetQuad.localRotation = body.rotation;
            lastVelocity = Vector3.zero;
            if (response != null) response.ResetRecovery();
        }

        private void OnDisable()
        {
            if (!ownsContact) return;
            ResetContact();
            if (flight != null)
            {
                flight.CollisionMinSpeed = collisionMinSpeed;
                // The original profile is put back only if the copy is still installed, which
                // leaves any profile set by other code in place.
                if (flight.physicsConfig == matchProfile) flight.physicsConfig = originalProfile;
                if (body != null && flight.physicsConfig != null)
                {
                    body.mass = flight.physicsConfig.mass;
                    body.drag = flight.physicsConfig.drag;
                }
            }

            ownsContact = false;
            originalProfile = matchProfile = null;
        }
    }
}
