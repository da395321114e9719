/*
 * An axis-aligned box, centered on this object's position and sized by `size`, that clamps
 * positions into itself, tests whether they are inside, and gives push-back vectors for steering.
 * The other helpers build on WorldBounds or Constrain. The attack-half helpers measure distance
 * along the attack goal anchor's forward axis from the volume's center.
 */
using UnityEngine;

namespace DroneSoccerAI
{
    public sealed class DroneFlightVolume : MonoBehaviour
    {
        [SerializeField] private Vector3 size = new Vector3(7.0f, 5.0f, 10.0f);

        public Vector3 Size => size;
        public Bounds WorldBounds => new Bounds(transform.position, size);

        public Vector3 Constrain(Vector3 worldPosition, float padding = 0.0f)
        {
            var bounds = WorldBounds;
            // Padding insets every face by the same amount, so the allowed box shrinks by twice
            // the padding on each axis.
            var min = bounds.min + Vector3.one * padding;
            var max = bounds.max - Vector3.one * padding;
            return new Vector3(
                Mathf.Clamp(worldPosition.x, min.x, max.x),
                Mathf.Clamp(worldPosition.y, min.y, max.y),
                Mathf.Clamp(worldPosition.z, min.z, max.z));
        }

        public bool Contains(Vector3 worldPosition, float padding = 0.0f)
        {
            var limits = WorldBounds;
            // Bounds.Expand changes the total size, so -padding * 2 moves each face in by padding,
            // which matches the inset Constrain uses.
            limits.Expand(-padding * 2.0f);
            return limits.Contains(worldPosition);
        }

        public Vector3 GetContainment(Vector3 worldPosition, float buffer)
        {
            // This is zero inside the padded box and otherwise points back inside. For example,
            // size x = 7 at the origin gives max x 3.5; with buffer 0.5 and x = 4, the clamp is
            // 3.0 and the result is -1.0.
            return Constrain(worldPosition, buffer) - worldPosition;
        }

        /// <summary>
        /// Teams play toward opposite walls. These helpers express whether a
        /// position lies on a team's attacking half and provide its retreat
        /// point without moving the whole volume off the pitch center.
        /// </summary>
        public bool IsAttackHalf(Vector3 position, Transform attackGoalAnchor)
        {
            // A null anchor gives false. Points on the center plane count as the attack half,
            // because the comparison is <= 0.
            return attackGoalAnchor != null
                && Vector3.Dot(position - transform.position, attackGoalAnchor.forward) <= 0.0f;
        }

        public Vector3 ConstrainToAttackHalf(
            Vector3 position,
            Transform attackGoalAnchor,
            float padding = 0.0f)
        {
            var constrained = Constrain(position, padding);
            if (attackGoalAnchor == null)
            {
                return constrained;
            }

            var distanceFromCenter = Vector3.Dot(
                constrained - transform.position,
                attackGoalAnchor.forward);
            // Points closer than padding to the center plane, or on the far side of it, are pushed
            // back along forward until they sit exactly at -padding. With padding 0.5 and distance
            // 2, the point moves back 2.5. The shifted point is not clamped again.
            return distanceFromCenter > -padding
                ? constrained - attackGoalAnchor.forward * (distanceFromCenter + padding)
                : constrained;
        }

        public Vector3 GetGuardPoint(Transform attackGoalAnchor, float guardDistance, float padding = 0.0f)
        {
            if (attackGoalAnchor == null)
            {
                return Constrain(transform.position, padding);
            }

            // The guard point is guardDistance behind the anchor along its forward axis, then
            // clamped to the padded box.
            return Constrain(
                attackGoalAnchor.position - attackGoalAnchor.forward * guardDistance,
                padding);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0.1f, 0.8f, 1.0f, 0.5f);
            Gizmos.DrawWireCube(transform.position, size);
        }
    }
}
