/*
 * Keeps a camera within maxDistance of a target and aims it at the target each frame. The camera
 * only moves toward the target, never away from it.
 */
namespace LeafDronePhysics
{
    using UnityEngine;

    public class YeCameraController : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private float maxDistance = 2.5f;
        [SerializeField] private float followSpeed = 1f;
        [SerializeField] private float yOffset = 1f;

        private void Update()
        {
            var dirFromCameraToTarget = target.position - transform.position;

            if (dirFromCameraToTarget.magnitude > maxDistance)
            {
                // The step grows with the excess distance. At distance 4.5 with maxDistance 2.5,
                // followSpeed 1 and a 0.02 s frame, the camera moves 0.04 units.
                transform.position += dirFromCameraToTarget.normalized * followSpeed * Time.deltaTime *
                                      (dirFromCameraToTarget.magnitude - maxDistance);
            }

            transform.LookAt(target.position);
        }
    }
}
