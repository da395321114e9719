/*
 * Moves a demo drone from keyboard and mouse input through a four-state flight cycle and rotates
 * it for camera look and visual roll. Each frame Update handles the takeoff and landing keys.
 * UpdateLook then writes the rotation, UpdateHorizontalMovement adds yaw-relative planar motion,
 * and UpdateAltitude adjusts height and advances the state once a target height is reached.
 * Takeoff and landing heights are measured from the y position captured in Awake. When a
 * DroneHudController is assigned, it is initialized in Start and can request camera pitch through
 * an event subscribed while the component is enabled.
 */
using UnityEngine;

namespace DroneUI.ThermalVision
{
    [DisallowMultipleComponent]
    public sealed class SimpleDroneController : MonoBehaviour
    {
        [Header("Demo界面初始化")]
        [SerializeField, Tooltip("仅供Demo场景使用：运行时自动调用此界面控制器的Init方法。"), InspectorName("无人机界面控制器")]
        private DroneHudController demoHudController; // 仅供本场景 Demo 初始化界面使用，不参与飞行控制。
        [SerializeField, Tooltip("仅供Demo场景初始化界面使用的无人机相机。"), InspectorName("无人机相机")]
        private Camera droneCamera;

        /// <summary>
        /// Landed goes to TakingOff on TakeOff, then to Flying once the takeoff height is reached;
        /// Land moves Flying or TakingOff to Landing, which becomes Landed at ground height.
        /// TakeOff during Landing goes straight back to TakingOff.
        /// </summary>
        public enum FlightState
        {
            Landed,
            TakingOff,
            Flying,
            Landing
        }

        [Header("飞行控制")]
        [SerializeField, Min(0.1f), Tooltip("按下起飞键后，无人机相对地面的目标悬停高度。"), InspectorName("起飞高度（米）")]
        private float takeoffHeight = 2.5f;
        [SerializeField, Min(0.1f), Tooltip("使用前后左右移动键控制无人机时的最大水平速度。"), InspectorName("水平移动速度（米/秒）")]
        private float moveSpeed = 4f;
        [SerializeField, Min(0.1f), Tooltip("无人机水平速度响应输入变化的快慢。"), InspectorName("水平移动加速度")]
        private float moveAcceleration = 10f;
        [SerializeField, Min(0.1f), Tooltip("无人机起飞、降落和手动升降时的垂直移动速度。"), InspectorName("升降速度（米/秒）")]
        private float verticalSpeed = 1.8f;
        [SerializeField, Tooltip("飞行状态下按住该键持续提升飞行高度，不限制最高高度。"), InspectorName("上升键")]
        private KeyCode ascendKey = KeyCode.Space;
        [SerializeField, Tooltip("飞行状态下按住该键持续降低飞行高度。"), InspectorName("下降键")]
        private KeyCode descendKey = KeyCode.LeftControl;

        [Header("相机控制")]
        [SerializeField, Min(0.01f), Tooltip("鼠标移动控制无人机相机旋转的灵敏度。"), InspectorName("鼠标灵敏度")]
        private float mouseSensitivity = 2.5f;
        [SerializeField, Tooltip("相机允许向上转动的俯仰角下限。"), InspectorName("最小俯仰角（度）")]
        private float minimumPitch = -75f;
        [SerializeField, Tooltip("相机允许向下转动的俯仰角上限。"), InspectorName("最大俯仰角（度）")]
        private float maximumPitch = 90f;
        [SerializeField, Min(0.01f), Tooltip("相机切换预设角度或跟随鼠标输入时的平滑时间。"), InspectorName("俯仰平滑时间（秒）")]
        private float cameraPitchSmoothTime = 0.12f;

        [Header("横滚控制")]
        [SerializeField, Tooltip("按住该键使无人机向左横滚倾斜。"), InspectorName("左倾键")]
        private KeyCode rollLeftKey = KeyCode.Z;
        [SerializeField, Tooltip("按住该键使无人机向右横滚倾斜。"), InspectorName("右倾键")]
        private KeyCode rollRightKey = KeyCode.C;
        [SerializeField, Range(0f, 60f), Tooltip("按住左倾键或右倾键时无人机允许达到的最大倾斜角度。"), InspectorName("最大横滚角（度）")]
        private float maximumRollAngle = 25f;
        [SerializeField, Min(0.01f), Tooltip("无人机进入倾斜状态以及松开按键后自动回正所需的平滑时间。"), InspectorName("横滚平滑时间（秒）")]
        private float rollSmoothTime = 0.1f;
        /// <summary>
        /// Fixed at Awake; takeoff targets are this plus takeoffHeight, and landing always returns
        /// to it however far the drone has moved horizontally.
        /// </summary>
        private float groundHeight;
        /// <summary>
        /// Height the automatic climb or descent moves toward; while Flying it is kept equal to the
        /// current height.
        /// </summary>
        private float targetHeight;
        private float yaw;
        private float pitch;
        private float targetPitch;
        /// <summary>
        /// Velocity state for SmoothDampAngle, carried between frames and zeroed whenever pitch is
        /// snapped.
        /// </summary>
        private float pitchVelocity;
        private float roll;
        /// <summary>
        /// Same role as pitchVelocity, for roll smoothing.
        /// </summary>
        private float rollVelocity;
        private Vector3 horizontalVelocity;

        public FlightState State { get; private set; }
        /// <summary>
        /// True while climbing too, which lets horizontal input steer during takeoff; Landing and
        /// Landed block movement input.
        /// </summary>
        public bool IsFlying => State == FlightState.TakingOff || State == FlightState.Flying;
        public float CameraPitchDegrees => pitch;
        /// <summary>
        /// Clamped to 0..90, so an upward mouse pitch such as -30 reports 0.
        /// </summary>
        public float TargetCameraDownwardAngle => Mathf.Clamp(targetPitch, 0f, 90f);
        public float RollDegrees => roll;

        private void Awake()
        {
            groundHeight = transform.position.y;
            targetHeight = groundHeight;
            var euler = transform.eulerAngles;
            yaw = euler.y;
            // eulerAngles gives 0..360, so values above 180 are shifted into the signed range; 350
            // becomes -10, which keeps pitch comparable with minimumPitch.
            pitch = NormalizeAngle(euler.x);
            targetPitch = pitch;
            roll = NormalizeAngle(euler.z);
        }

        private void Start()
        {
            if (demoHudController == null)
            {
                return;
            }

            // Falls back to a Camera on this GameObject when none is assigned; GetComponent
            // returns null if there is none.
            var cameraForInit = droneCamera != null ? droneCamera : GetComponent<Camera>();
            demoHudController.Init(cameraForInit, transform);
        }

        private void OnEnable()
        {
            if (demoHudController != null)
            {
                // Paired with the removal in OnDisable so disabling and re-enabling does not add
                // the handler twice.
                demoHudController.CameraAngleRequested += SetCameraDownwardAngle;
            }
        }

        private void OnDisable()
        {
            if (demoHudController != null)
            {
                demoHudController.CameraAngleRequested -= SetCameraDownwardAngle;
            }
        }

        private void OnValidate()
        {
            // Repeats the Min and Range limits in code, since those attributes only constrain
            // inspector editing.
            cameraPitchSmoothTime = Mathf.Max(0.01f, cameraPitchSmoothTime);
            maximumRollAngle = Mathf.Clamp(maximumRollAngle, 0f, 60f);
            rollSmoothTime = Mathf.Max(0.01f, rollSmoothTime);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                TakeOff();
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                Land();
            }

            // Order matters: UpdateAltitude reads transform.position after
            // UpdateHorizontalMovement has written it, so neither overwrites the other's change.
            UpdateLook();
            UpdateHorizontalMovement();
            UpdateAltitude();
        }

        public void TakeOff()
        {
            if (State == FlightState.Flying || State == FlightState.TakingOff)
            {
                return;
            }

            // Also reverses an in-progress landing; with ground at 0 and the default 2.5, the
            // target is 2.5 m.
            targetHeight = groundHeight + takeoffHeight;
            State = FlightState.TakingOff;
        }

        public void Land()
        {
            if (State == FlightState.Landed || State == FlightState.Landing)
            {
                return;
            }

            targetHeight = groundHeight;
            // Horizontal speed is zeroed at once, and IsFlying is false while landing, so no new
            // input is accepted and the descent is vertical.
            horizontalVelocity = Vector3.zero;
            State = FlightState.Landing;
        }

        public void SetCameraDownwardAngle(float downwardAngle)
        {
            // Sets only the target; UpdateLook eases pitch toward it unless the right mouse button
            // is held. This 0..90 clamp applies instead of minimumPitch and maximumPitch.
            targetPitch = Mathf.Clamp(downwardAngle, 0f, 90f);
        }

        private void UpdateLook()
        {
            // While the right mouse button is held, pitch follows the mouse directly and its
            // smoothing velocity is cleared, so releasing the button does not resume an earlier
            // ease.
            if (Input.GetMouseButton(1))
            {
                yaw += Input.GetAxis("Mouse X") * mouseSensitivity;
                targetPitch -= Input.GetAxis("Mouse Y") * mouseSensitivity;
                targetPitch = Mathf.Clamp(targetPitch, minimumPitch, maximumPitch);
                pitch = targetPitch;
                pitchVelocity = 0f;
            }
            else
            {
                // Uses unscaled time, so easing continues when Time.timeScale is zero, unlike
                // movement, which uses scaled time.
                pitch = Mathf.SmoothDampAngle(
                    pitch,
                    targetPitch,
                    ref pitchVelocity,
                    cameraPitchSmoothTime,
                    Mathf.Infinity,
                    Time.unscaledDeltaTime);
                // Snaps once within 0.01 degrees so pitch settles exactly on the target rather
                // than approaching it indefinitely.
                if (Mathf.Abs(Mathf.DeltaAngle(pitch, targetPitch)) < 0.01f)
                {
                    pitch = targetPitch;
                    pitchVelocity = 0f;
                }
            }

            // The left key gives +maximumRollAngle and the right gives its negative; holding both
            // cancels to 0, and releasing both eases back to level.
            var targetRoll = 0f;
            if (Input.GetKey(rollLeftKey))
            {
                targetRoll += maximumRollAngle;
            }

            if (Input.GetKey(rollRightKey))
            {
                targetRoll -= maximumRollAngle;
            }

            roll = Mathf.SmoothDampAngle(
                roll,
                targetRoll,
                ref rollVelocity,
                rollSmoothTime,
                Mathf.Infinity,
                Time.unscaledDeltaTime);
            if (Mathf.Abs(Mathf.DeltaAngle(roll, targetRoll)) < 0.01f)
            {
                roll = targetRoll;
                rollVelocity = 0f;
            }

            // Roll only affects rotation; movement reads yaw alone.
            transform.rotation = Quaternion.Euler(pitch, yaw, roll);
        }

        private void UpdateHorizontalMovement()
        {
            var targetVelocity = Vector3.zero;
            if (IsFlying)
            {
                var strafe = 0f;
                var speed = 0f;
                if (Input.GetKey(KeyCode.A))
                {
                    strafe -= 1f;
                }

                if (Input.GetKey(KeyCode.D))
                {
                    strafe += 1f;
                }

                if (Input.GetKey(KeyCode.S))
                {
                    speed -= 1f;
                }

                if (Input.GetKey(KeyCode.W))
                {
                    speed += 1f;
                }

                // Direction uses yaw only, so camera pitch and roll never tilt movement out of the
                // horizontal plane.
                var yawRotation = Quaternion.Euler(0f, yaw, 0f);
                var forward = yawRotation * Vector3.forward;
                var right = yawRotation * Vector3.right;
                // ClampMagnitude keeps diagonals from being faster: W plus D gives length about
                // 1.41, clamped to 1, then multiplied by moveSpeed 4 for 4 m/s.
                targetVelocity = Vector3.ClampMagnitude(forward * speed + right * strafe, 1f) * moveSpeed;
            }

            // Velocity changes by at most moveAcceleration per second; with defaults, going from
            // rest to 4 m/s takes 0.4 s, and it slows to zero the same way when input stops.
            horizontalVelocity = Vector3.MoveTowards(
                horizontalVelocity,
                targetVelocity,
                moveAcceleration * Time.deltaTime);
            transform.position += horizontalVelocity * Time.deltaTime;
        }

        private void UpdateAltitude()
        {
            var position = transform.position;
            if (State == FlightState.Flying)
            {
                var vertical = 0f;
                if (Input.GetKey(ascendKey))
                {
                    vertical += 1f;
                }

                if (Input.GetKey(descendKey))
                {
                    vertical -= 1f;
                }

                // Manual climb or descent at verticalSpeed while Flying; targetHeight is then kept
                // equal to the new height.
                position.y += vertical * verticalSpeed * Time.deltaTime;
                targetHeight = position.y;
                transform.position = position;
                return;
            }

            // Automatic climb or descent: with defaults, a 2.5 m takeoff at 1.8 m/s lasts about
            // 1.4 s. MoveTowards returns the target exactly once it is within one step, so the
            // Approximately check below is reached.
            position.y = Mathf.MoveTowards(position.y, targetHeight, verticalSpeed * Time.deltaTime);
            transform.position = position;
            if (!Mathf.Approximately(position.y, targetHeight))
            {
                return;
            }

            // Reaching the target ends a transition: TakingOff becomes Flying and Landing becomes
            // Landed; a Landed drone simply stays at targetHeight.
            if (State == FlightState.TakingOff)
            {
                State = FlightState.Flying;
            }
            else if (State == FlightState.Landing)
            {
                State = FlightState.Landed;
            }
        }

        private static float NormalizeAngle(float angle)
        {
            // Expects input in 0..360 as returned by eulerAngles.
            return angle > 180f ? angle - 360f : angle;
        }
    }
}
