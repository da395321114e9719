using UnityEngine;

namespace DroneSoccerAI
{
    /// <summary>
    /// Lightweight over-shoulder third-person camera for the Drone Soccer Demo.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    [DisallowMultipleComponent]
    public sealed class DroneSoccerThirdPersonCamera : MonoBehaviour
    {
        /// <summary>
        /// Execution order 1000 runs this LateUpdate after default-order scripts that move the
        /// target in the same frame.
        /// </summary>
        public const float DefaultDistance = 2.8f;
        public const float DefaultHeight = 1.5f;
        public const float DefenderDistance = 4.2f;
        public const float DefenderHeight = 2.2f;

        [SerializeField] private Transform target;
        [SerializeField, Min(0.1f)] private float distance = DefaultDistance;
        [SerializeField, Min(0f)] private float height = DefaultHeight;
        [SerializeField] private float lookHeight = 0.6f;
        [SerializeField, Min(0.01f)] private float positionSmoothTime = 0.12f;
        [SerializeField, Min(0.01f)] private float rotationSharpness = 12f;

        private Vector3 followVelocity;
        /// <summary>
        /// Until Bind runs, the offset is the default distance behind world −Z and the default
        /// height up, which is (0, 1.5, −2.8).
        /// </summary>
        private Vector3 worldPositionOffset = Vector3.back * DefaultDistance + Vector3.up * DefaultHeight;
        private Rigidbody targetBody;

        public Transform Target => target;
        public float Distance => distance;
        public float Height => height;
        public Vector3 WorldPositionOffset => worldPositionOffset;

        /// <summary>
        /// Creates or attaches the camera to Unity's main camera and makes it follow the
        /// supplied transform. The caller should invoke this after the runtime drone model exists.
        /// </summary>
        public static DroneSoccerThirdPersonCamera AttachToMainCamera(Transform followTarget)
        {
            Vector3 referenceForward = followTarget != null ? followTarget.forward : Vector3.forward;
            return AttachToMainCamera(followTarget, referenceForward);
        }

        /// <summary>
        /// Attaches the camera to the main camera using an explicit reference heading.
        /// The defender role uses a farther and higher view than the default strike role.
        /// </summary>
        public static DroneSoccerThirdPersonCamera AttachToMainCamera(
            Transform followTarget,
            Vector3 referenceForward,
            DroneSoccerRole role = DroneSoccerRole.Strike)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                // The new camera is tagged MainCamera so later Camera.main lookups find it. It
                // also gets an AudioListener.
                GameObject cameraObject = new GameObject("Main Camera")
                {
                    tag = "MainCamera",
                };
                camera = cameraObject.AddComponent<Camera>();
                cameraObject.AddComponent<AudioListener>();
            }

            DroneSoccerThirdPersonCamera followCamera =
                camera.GetComponent<DroneSoccerThirdPersonCamera>();
            if (followCamera == null)
            {
                followCamera = camera.gameObject.AddComponent<DroneSoccerThirdPersonCamera>();
            }

            followCamera.Bind(followTarget, referenceForward, true, role);
            return followCamera;
        }

        /// <summary>
        /// Rebinds the camera to a new target using the target's current forward direction.
        /// Supports teleport/reset.
        /// </summary>
        public void Bind(Transform followTarget, bool snapImmediately)
        {
            Vector3 referenceForward = followTarget != null ? followTarget.forward : Vector3.forward;
            Bind(followTarget, referenceForward, snapImmediately, DroneSoccerRole.Strike);
        }

        /// <summary>
        /// Rebinds the follow camera and immediately derives its rear offset from the
        /// horizontal component of the current facing direction. This keeps the third-person
        /// viewpoint stable relative to the drone's initial orientation instead of continuously
        /// following every yaw change during gameplay.
        /// Without a target the camera is disabled.
        /// </summary>
        public void Bind(
            Transform followTarget,
            Vector3 referenceForward,
            bool snapImmediately,
            DroneSoccerRole role = DroneSoccerRole.Strike)
        {
            target = followTarget;
            targetBody = target != null ? target.GetComponent<Rigidbody>() : null;
            // Clearing the velocity stops SmoothDamp momentum from the previous target carrying
            // over.
            followVelocity = Vector3.zero;
            if (target != null)
            {
                // Computing from the origin yields a pure world offset, which is fixed here and
                // does not follow later yaw. Defender overrides the serialized distance and
                // height. With forward (0,0,1), defender gives (0, 2.2, −4.2).
                worldPositionOffset = CalculateDesiredPosition(
                    Vector3.zero,
                    referenceForward,
                    role == DroneSoccerRole.Defender ? DefenderDistance : distance,
                    role == DroneSoccerRole.Defender ? DefenderHeight : height);
            }
            // Disabling without a target stops both the FixedUpdate and the LateUpdate follow
            // paths.
            enabled = target != null;

            if (enabled && snapImmediately)
            {
                SnapToTarget();
            }
        }

        public void SnapToTarget()
        {
            if (target == null)
            {
                return;
            }

            // Snapping sets the exact pose with no smoothing, for teleports and resets.
            transform.position = target.position + worldPositionOffset;
            transform.rotation = CalculateDesiredRotation(transform.position, target.position, lookHeight);
        }

        /// <summary>
        /// A non-interpolated rigidbody only moves on the physics step, so the camera follows it
        /// in FixedUpdate. Interpolated targets are left to the normal late-update path.
        /// </summary>
        private bool FollowOnPhysicsStep
        {
            get
            {
                return targetBody != null
                    && targetBody.interpolation == RigidbodyInterpolation.None;
            }
        }

        private void FixedUpdate()
        {
            // In each step exactly one of FixedUpdate or LateUpdate moves the camera, chosen by
            // the target's interpolation setting.
            if (FollowOnPhysicsStep)
            {
                FollowTarget(Time.fixedDeltaTime);
            }
        }

        private void LateUpdate()
        {
            if (!FollowOnPhysicsStep)
            {
                FollowTarget(Time.deltaTime);
            }
        }

        /// <summary>
        /// Advances camera translation and smooth rotation from one coherent target pose. Velocity
        /// smoothing uses the same delta supplied by the caller, avoiding mismatched blend rates while
        /// physics and presentation update at different cadences.
        /// </summary>
        private void FollowTarget(float deltaTime)
        {
            if (target == null)
            {
                return;
            }

            Vector3 desiredPosition = target.position + worldPositionOffset;
            // An unlimited max speed and an explicit delta let the fixed step smooth with
            // fixedDeltaTime.
            transform.position = Vector3.SmoothDamp(
                transform.position,
                desiredPosition,
                ref followVelocity,
                positionSmoothTime,
                Mathf.Infinity,
                deltaTime);

            // Aims from the smoothed position, not the desired one, so the view looks at the
            // target while the camera lags.
            Quaternion desiredRotation = CalculateDesiredRotation(
                transform.position,
                target.position,
                lookHeight);
            // An exponential blend stays frame-rate independent. With sharpness 12 at 1/60 s, the
            // blend is 1 − e^−0.2 ≈ 0.18.
            float blend = 1f - Mathf.Exp(-rotationSharpness * deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, blend);
        }

        /// <summary>
        /// Places the camera behind and above the target along the horizontal part of the reference heading.
        /// </summary>
        public static Vector3 CalculateDesiredPosition(
            Vector3 targetPosition,
            Vector3 referenceForward,
            float followDistance,
            float followHeight)
        {
            Vector3 horizontalForward = CalculateHorizontalForward(referenceForward);
            // Distance is clamped to at least 0.1 and height to at least 0, for callers that
            // bypass the inspector minimums.
            return targetPosition
                - horizontalForward * Mathf.Max(0.1f, followDistance)
                + Vector3.up * Mathf.Max(0f, followHeight);
        }

        private static Vector3 CalculateHorizontalForward(Vector3 referenceForward)
        {
            Vector3 horizontal = Vector3.ProjectOnPlane(referenceForward, Vector3.up);
            // A heading within 0.01 of vertical has no usable horizontal part, so it falls back to
            // world forward.
            if (horizontal.sqrMagnitude < 0.0001f)
            {
                return Vector3.forward;
            }

            return horizontal.normalized;
        }

        public static Quaternion CalculateDesiredRotation(
            Vector3 cameraPosition,
            Vector3 targetPosition,
            float targetLookHeight)
        {
            // The camera aims lookHeight above the target's pivot rather than at the pivot itself.
            Vector3 focus = targetPosition + Vector3.up * targetLookHeight;
            Vector3 direction = focus - cameraPosition;
            // When the camera sits on the focus point, LookRotation would get a zero vector, so
            // identity is returned instead.
            if (direction.sqrMagnitude < 0.0001f)
            {
                return Quaternion.identity;
            }

            return Quaternion.LookRotation(direction.normalized, Vector3.up);
        }
    }
}
