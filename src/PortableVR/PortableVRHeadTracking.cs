/*
 * Rotates the object it sits on from one of three sources: the device gyroscope, poses pushed
 * through SetHeadOrientation, or right-button mouse look in the editor, and offsets its position
 * with a small neck model. Poses are relative: the first pose after a reset becomes the reference,
 * and later poses are applied on top of the rotation held at that reset. Gyro settings are saved
 * when first taken and restored when released. It also samples the frame rate every half second
 * and writes status and FPS to an optional TextMesh.
 */
using System.Globalization;
using UnityEngine;

namespace PortableVR
{
    /// <summary>
    /// Runs before PortableVRDisplay (10000), so the rotation is set before the display updates its
    /// output.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-1000)]
    public sealed class PortableVRHeadTracking : MonoBehaviour
    {
        [Tooltip("Allow gyro, external poses and editor mouse look to rotate the VR view.")]
        [SerializeField] private bool enableHeadTracking = true;
        [SerializeField] private bool useGyroscope = true;
        [SerializeField] private bool editorMouseLook = true;
        [SerializeField] private float mouseSensitivity = 0.12f;
        [SerializeField] private bool logFrameRate = true;
        [SerializeField] private bool useNeckModel = true;
        [SerializeField] private TextMesh statusText;
        public string TrackingStatus { get; private set; } = "Waiting for tracking";
        public bool HasHeadTracking { get; private set; }
        /// <summary>
        /// initial is the base rotation that poses are applied onto; reference is the first pose
        /// received after a reset.
        /// </summary>
        private Quaternion initial, reference;
        private Vector3 initialPosition;
        private bool hasReference;
        /// <summary>
        /// Once set, the gyro stays off and is not restarted until OnEnable clears this.
        /// </summary>
        private bool externalPose;
        /// <summary>
        /// While gyroOwned is true, the saved fields hold the gyro settings to restore.
        /// </summary>
        private bool gyroOwned, savedGyroEnabled, savedCompensation, focused = true;
        private float yaw, pitch, savedGyroInterval;
        private double lastExternalTime, elapsed, logElapsed;
        private Vector2 lastMousePosition;
        private ScreenOrientation screenOrientation;
        private int frames;
        private string fps = "FPS: --";
        private void OnEnable()
        {
            initial = transform.localRotation; initialPosition = transform.localPosition; hasReference = externalPose = false; yaw = pitch = 0f;
            screenOrientation = Screen.orientation;
            ResetFps();
            StartGyroscope();
            ApplyNeckModel();
        }
        private void StartGyroscope()
        {
            if (!enableHeadTracking)
            {
                StopGyroscope();
                SetStatus("Head tracking off", false);
                return;
            }
            // An active external pose or a lost focus leaves the gyro off.
            if (externalPose || !focused) return;
            if (!useGyroscope || !SystemInfo.supportsGyroscope)
            {
                SetStatus(Application.isEditor ? "Right mouse: look" : "No gyro - external pose required", false);
                return;
            }
            if (!gyroOwned)
            {
                // Values are saved only on the first take, so a restart does not overwrite them
                // with this component's own settings.
                savedGyroEnabled = Input.gyro.enabled; savedGyroInterval = Input.gyro.updateInterval; savedCompensation = Input.compensateSensors; gyroOwned = true;
            }
            // Clearing the reference makes the next gyro reading the new zero point.
            Input.compensateSensors = false; Input.gyro.updateInterval = 1f / 120f; Input.gyro.enabled = true; hasReference = false;
            SetStatus("Waiting for gyro", false);
        }
        private void StopGyroscope()
        {
            if (!gyroOwned) return;
            Input.gyro.enabled = savedGyroEnabled; Input.gyro.updateInterval = savedGyroInterval; Input.compensateSensors = savedCompensation; gyroOwned = false;
        }
        private void Update()
        {
            if (!focused) return;
            // Accumulate render frames between the half-second samples below.
            frames++;
            elapsed += Time.unscaledDeltaTime;
            logElapsed += Time.unscaledDeltaTime;
            // For example, 30 frames in 0.5 s give "FPS: 60.0 | 16.7 ms/frame".
            if (elapsed < 0.5) return;
            fps = string.Format(CultureInfo.InvariantCulture, "FPS: {0:F1} | {1:F1} ms/frame",
                frames / elapsed, elapsed * 1000.0 / frames);
            RefreshText();
            // logElapsed is checked only at these half-second samples, so a log line appears about
            // once a second.
            if (logFrameRate && logElapsed >= 1.0)
            {
                Debug.Log("[PortableVR] " + fps + " | target: " + Application.targetFrameRate.ToString(), this);
                logElapsed = 0.0;
            }
            frames = 0; elapsed = 0.0;
        }
        private void LateUpdate()
        {
            if (!enableHeadTracking)
            {
                StopGyroscope();
                SetStatus("Head tracking off", false);
                return;
            }
            if (!focused) return;
            if (externalPose)
            {
                // A stale external pose only changes the status; the last pose stays applied.
                if (Time.unscaledTimeAsDouble - lastExternalTime > 1.0) SetStatus("Waiting for external pose", false);
                return;
            }
            Quaternion orientation;
            if (Application.isEditor && editorMouseLook)
            {
                Vector2 mouse = Input.mousePosition;
                // The view turns only while the right button is held past its press frame; pitch
                // stays within ±85 degrees.
                if (Input.GetMouseButton(1) && !Input.GetMouseButtonDown(1))
                {
                    Vector2 delta = mouse - lastMousePosition;
                    yaw += delta.x * mouseSensitivity;
                    pitch = Mathf.Clamp(pitch - delta.y * mouseSensitivity, -85f, 85f);
                    transform.localRotation = initial * Quaternion.Euler(pitch, yaw, 0f);
                }
                lastMousePosition = mouse;
                ApplyNeckModel();
                SetStatus("Right mouse: look", false);
                return;
            }
            if (!gyroOwned || !Input.gyro.enabled) return;
            // A failed conversion keeps the previous rotation.
            if (!StereoHeadPose.TryFromSensor(Input.gyro.attitude, Screen.orientation, out orientation))
            {
                SetStatus("Invalid gyro orientation", false);
                return;
            }
            // On a screen rotation the current rotation becomes the new base and the next reading
            // becomes the new reference, so the view re-centres instead of jumping.
            if (screenOrientation != Screen.orientation)
            {
                initial = transform.localRotation; hasReference = false; screenOrientation = Screen.orientation;
            }
            ApplyPose(orientation);
            SetStatus("Head tracking active", true);
        }
        /// <summary>
        /// The first accepted call stops the gyro for the rest of this enable period; it returns
        /// false when tracking is off, the component is inactive or the quaternion cannot be
        /// normalized.
        /// </summary>
        public bool SetHeadOrientation(Quaternion orientation)
        {
            if (!enableHeadTracking || !isActiveAndEnabled)
            {
                return false;
            }
            Quaternion normalized;
            if (!StereoHeadPose.TryNormalize(orientation, out normalized)) return false;
            if (!externalPose) { StopGyroscope(); externalPose = true; hasReference = false; }
            lastExternalTime = Time.unscaledTimeAsDouble;
            ApplyPose(normalized);
            SetStatus("External tracking active", true);
            return true;
        }
        private void ApplyPose(Quaternion pose)
        {
            // The first pose after a reset maps to the base rotation.
            if (!hasReference) { reference = pose; hasReference = true; }
            transform.localRotation = StereoHeadPose.RelativeTo(reference, pose, initial);
            ApplyNeckModel();
        }
        /// <summary>
        /// Rotates a pivot offset and subtracts its unrotated height: with identity local rotation
        /// the offset is (0, 0, 0.08); pitched 90° down it is (0, -0.155, 0.075).
        /// </summary>
        private void ApplyNeckModel()
        {
            transform.localPosition = initialPosition + (enableHeadTracking && useNeckModel
                ? (transform.localRotation * new Vector3(0f, 0.075f, 0.08f)) - new Vector3(0f, 0.075f, 0f)
                : Vector3.zero);
        }
        private void SetStatus(string message, bool tracking)
        {
            HasHeadTracking = tracking;
            // HasHeadTracking is updated on every call, but the text only when the message
            // changes.
            if (TrackingStatus == message)
            {
                return;
            }
            TrackingStatus = message;
            RefreshText();
        }
        private void RefreshText()
        {
            if (statusText != null)
            {
                statusText.text = TrackingStatus + "\n" + fps;
            }
        }
        private void ResetFps()
        {
            frames = 0; elapsed = logElapsed = 0.0; fps = "FPS: --"; RefreshText();
        }
        private void OnApplicationFocus(bool value)
        {
            focused = value; ResetFps();
            // On focus loss the current rotation becomes the base and the mouse angles reset; on
            // regain the gyro starts again unless an external pose is active.
            if (!value) { initial = transform.localRotation; yaw = pitch = 0f; hasReference = false; StopGyroscope(); SetStatus(enableHeadTracking ? "Tracking paused" : "Head tracking off", false); }
            else StartGyroscope();
        }
        /// <summary>
        /// Position is restored but the rotation is left as it is.
        /// </summary>
        private void OnDisable() { StopGyroscope(); transform.localPosition = initialPosition; HasHeadTracking = false; }
    }
}
