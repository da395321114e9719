/*
 * Drives three Cinemachine virtual cameras (first-person, third-person and fixed) around the
 * object tagged Player. Awake finds the target and its FPVCam and TPVCam children, wires the
 * follow and look-at targets, then calls OnReset. OnReset activates only the camera for cameraMode
 * and places the fixed camera near the start marker. Each physics step keeps the first-person
 * camera pitched by CmaOffset relative to its anchor and turns the fixed camera toward the target.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Serialization;

namespace Drone
{
    public class DroneCamera : MonoBehaviour
    {
        public DroneCameraMode cameraMode = DroneCameraMode.ThirdPerson;
        /// <summary>
        /// Pitch in degrees added to the first-person anchor's rotation, kept within -90 to 90 by
        /// TiltInput.
        /// </summary>
        [SerializeField] float _cmaOffset;
        float _cmaFov;

        private static readonly float FpvMinAngle = -90;
        private static readonly float FpvMaxAngle = 90;

        public float fixedHeight = 1.8f;

        public Camera mainCamera;
        public CinemachineVirtualCamera fpvCamera;
        public CinemachineVirtualCamera tpvCamera;
        public CinemachineVirtualCamera fixedCamera;

        public Transform target;
        public Transform fpsTrans;
        public Transform tpsTrans;

        public Transform startTrans;

        /// <summary>
        /// When not -1, ChangeCameraMode ignores the requested mode and uses this one; for example,
        /// 2 makes every request become mode 2.
        /// </summary>
        public int defaultCameraMode = -1;

        public float CmaOffset
        {
            get { return _cmaOffset; }
            set
            {
                _cmaOffset = value;
                // Applied at once so the view updates before the next FixedUpdate; this needs
                // fpsTrans to be set by Awake.
                fpvCamera.transform.rotation = fpsTrans.rotation * Quaternion.Euler(_cmaOffset, 0, 0);
            }
        }

        public float CmaFov
        {
            get { return _cmaFov; }
            set
            {
                _cmaFov = value;
                fpvCamera.m_Lens.FieldOfView = value;
            }
        }

        public void Awake()
        {
            target = GameObject.FindGameObjectWithTag("Player").transform;

            fpsTrans = target.Find("FPVCam").transform;
            tpsTrans = target.Find("TPVCam").transform;

            fpvCamera.Follow = fpsTrans;
            tpvCamera.Follow = target;
            tpvCamera.LookAt = target;
            var transposer = tpvCamera.GetCinemachineComponent<CinemachineTransposer>();
            // The third-person offset comes from TPVCam's local position, and the composer aims at
            // half that height above the target.
            transposer.m_FollowOffset = tpsTrans.localPosition;
            var composer = tpvCamera.GetCinemachineComponent<CinemachineComposer>();
            composer.m_TrackedObjectOffset = new Vector3(0, tpsTrans.localPosition.y * 0.5f, 0);

            fixedCamera.LookAt = target;

            OnReset();
        }

        private void FixedUpdate()
        {
            if (target == null) return;

            if (cameraMode == DroneCameraMode.FirstPerson)
            {
                fpvCamera.transform.rotation = fpsTrans.rotation * Quaternion.Euler(CmaOffset, 0, 0);
            }
            else if (cameraMode == DroneCameraMode.Fixed)
            {
                Vector3 startPos = startTrans.position - startTrans.forward * 2f + Vector3.up * 1.5f; // 放在起点后方2米，高出1.5米
                Vector3 fixedLookDir = (target.position - startPos).normalized;
                fixedCamera.transform.rotation = Quaternion.LookRotation(fixedLookDir, Vector3.up);
            }
        }

        public void SetPlayerFixedHeight(float value)
        {
            fixedHeight = value;
            // Example: a start marker at the origin facing +Z with value 2 puts the fixed camera
            // at (0, 2, -1).
            Vector3 startPos = startTrans.position - startTrans.forward * 1f + Vector3.up * fixedHeight; // 放在起点后方1米，高出fixedHeight
            fixedCamera.transform.position = startPos;
        }

        public void ChangeCameraMode(DroneCameraMode mode)
        {
            if (defaultCameraMode != -1)
            {
                cameraMode = (DroneCameraMode)defaultCameraMode;
            }
            else
            {
                cameraMode = mode;
            }

            OnReset();
        }

        /// <summary>
        /// For each of the three modes exactly one virtual camera is active. The start marker is
        /// looked up on every call, and the fixed camera returns to fixedHeight above it (1.8 m
        /// until a height is chosen).
        /// </summary>
        public void OnReset()
        {
            //最多保证一个为true，其他都为false
            fixedCamera.gameObject.SetActive(cameraMode == DroneCameraMode.Fixed);
            fpvCamera.gameObject.SetActive(cameraMode == DroneCameraMode.FirstPerson);
            tpvCamera.gameObject.SetActive(cameraMode == DroneCameraMode.ThirdPerson);

            startTrans = GameObject.FindGameObjectWithTag("StartPosition").transform;
            Vector3 startPos = startTrans.position - startTrans.forward * 1f + Vector3.up * fixedHeight;
            fixedCamera.transform.position = startPos;
        }

        public void TiltInput(float input)
        {
            // Example: an offset of 89.5 with input 1 becomes 90, and -95 would clamp to -90.
            CmaOffset = Mathf.Clamp(CmaOffset + input, FpvMinAngle, FpvMaxAngle);
        }
    }
}
