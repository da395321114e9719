/*
 * Moves a Lattice deformer to the impact point of each collision. The lattice is detached from the
 * drone at start; on every collision enter and stay it is placed at the first contact point,
 * shifted along the contact normal by deformDepth, and turned to face along that normal.
 */
using Lattice;
using UnityEngine;

namespace Drone
{
    public class DroneLatticeCollisionDeform : MonoBehaviour
    {
        public Lattice.Lattice lattice;

        [Header("凹陷参数")] public float deformDepth = -0.5f; // 凹陷深度

        private void Start()
        {
            // Unparenting keeps the lattice where OnDroneDeform places it instead of following the
            // drone.
            lattice.transform.parent = null; //断开绑定
        }

        void OnCollisionStay(Collision collision)
        {
            // Only the first contact is used, even when the collision has several.
            ContactPoint contact = collision.contacts[0];
            Vector3 collisionPoint = contact.point;
            Vector3 normal = contact.normal;
            OnDroneDeform(collisionPoint, normal);
        }

        private void OnCollisionEnter(Collision collision)
        {
            ContactPoint contact = collision.contacts[0];
            Vector3 collisionPoint = contact.point;
            Vector3 normal = contact.normal;
            OnDroneDeform(collisionPoint, normal);
        }

        /// <summary>
        /// A linear scan over all handles by world distance. Returns Vector3Int.zero when the
        /// lattice has no handles.
        /// </summary>
        private Vector3Int FindNearestHandle(Vector3 worldPos)
        {
            float minDistance = float.MaxValue;
            Vector3Int closestHandle = Vector3Int.zero;
            foreach (var handle in lattice.GetHandles())
            {
                Vector3 handlePos = lattice.GetHandleWorldPosition(handle);
                float distance = Vector3.Distance(worldPos, handlePos);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestHandle = handle;
                }
            }

            return closestHandle;
        }

        // 碰撞时凹陷变形

        public void OnDroneDeform(Vector3 point, Vector3 normalDirection)
        {
            // For example, a contact at (0, 0, 0) with normal (0, 1, 0) and deformDepth -0.5 puts
            // the lattice at (0, -0.5, 0).
            lattice.transform.position = point + normalDirection * deformDepth;
            lattice.transform.rotation = Quaternion.LookRotation(normalDirection);
        }
    }
}
