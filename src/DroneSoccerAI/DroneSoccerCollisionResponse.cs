/*
 * Sets the drone's Rigidbody mass and drag from the shared AI config. After a collision with
 * another configured drone at enough relative speed, it opens a recovery window in which steering
 * acceleration is capped. Configure must run first: it caches the Rigidbody and config, closes the
 * window, applies body settings and, for a human-controlled agent in play mode, attaches a contact
 * component found through reflection. The window is stored as an absolute Time.fixedTime deadline,
 * so IsRecovering only compares against it, and ResetRecovery or OnDisable close it by zeroing it.
 */
using UnityEngine;

namespace DroneSoccerAI
{
    /// <summary>
    /// Applies collision body settings and briefly limits steering after drone-to-drone impacts.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class DroneSoccerCollisionResponse : MonoBehaviour
    {
        Rigidbody body;
        DroneSoccerAIConfig config;
        /// <summary>
        /// Absolute Time.fixedTime at which recovery ends; 0 means closed, because fixedTime starts
        /// at 0 and the check is strictly less-than.
        /// </summary>
        float recoveryUntil;

        public bool IsConfigured => config != null && body != null;
        public bool IsRecovering => isActiveAndEnabled && IsConfigured && Time.fixedTime < recoveryUntil;

        public void Configure(DroneSoccerAIConfig settings)
        {
            body = GetComponent<Rigidbody>();
            config = settings;
            ResetRecovery();
            ApplyBodySettings();
            ConfigurePlayerContact();
        }

        void ConfigurePlayerContact()
        {
            if (!Application.isPlaying)
                return;

            var agent = GetComponent<DroneSoccerAgent>();
            if (agent == null || !agent.IsHumanControlled)
                return;

            // Resolved by name through reflection; when that type isn't loaded, or isn't attached
            // to this object, no contact component is added.
            var physicsType = System.Type.GetType("LeafDronePhysics.YeDronePhysics, Assembly-CSharp");
            if (physicsType == null || GetComponent(physicsType) == null)
                return;

            var actorType = System.Type.GetType("Drone.DroneSoccerPlayerContact, Assembly-CSharp");
            if (actorType == null)
            {
                Debug.LogError("Soccer player contact component is missing.", this);
                return;
            }
            // Reuses an existing component of that type before adding one, so repeated Configure
            // calls don't stack duplicates.
            var actor = (IDroneSoccerPlayerContact)(GetComponent(actorType) ?? gameObject.AddComponent(actorType));
            actor.Configure(this);
        }

        public void ApplyBodySettings()
        {
            if (!IsConfigured)
                return;

            // Mass is floored at 0.01 so a zero or negative config value never reaches the
            // Rigidbody; drag is floored at 0.
            body.mass = Mathf.Max(0.01f, config.collisionMass);
            body.drag = Mathf.Max(0f, config.collisionDrag);
        }

        public bool HandlesCollisionWith(Rigidbody otherBody)
        {
            // Both drones must be enabled and configured, and a drone never responds to its own
            // body.
            if (!isActiveAndEnabled || !IsConfigured || otherBody == null || otherBody == body)
                return false;
            var other = otherBody.GetComponent<DroneSoccerCollisionResponse>();
            return other != null && other.isActiveAndEnabled && other.IsConfigured;
        }

        public float LimitSteeringAcceleration(float acceleration)
        {
            // Only ever lowers the value: with a recovery cap of 3, an input of 10 returns 3 and
            // an input of 2 stays 2; a negative cap counts as 0.
            return IsRecovering
                ? Mathf.Min(acceleration, Mathf.Max(0f, config.collisionRecoveryAcceleration))
                : acceleration;
        }

        public void ResetRecovery()
        {
            recoveryUntil = 0f;
        }

        void OnCollisionEnter(Collision collision)
        {
            // A squared speed under 0.25 means a relative speed below 0.5, so light touches don't
            // start recovery; each qualifying hit restarts the window from now rather than
            // extending it.
            if (!HandlesCollisionWith(collision.rigidbody) || collision.relativeVelocity.sqrMagnitude < 0.25f)
                return;
            recoveryUntil = Time.fixedTime + Mathf.Max(0f, config.collisionRecoveryDuration);
        }

        void OnDisable()
        {
            ResetRecovery();
        }
    }
}
