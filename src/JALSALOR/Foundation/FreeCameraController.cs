/*
 * Flies the camera with WASD, Q/E and a held right mouse button. Update turns input into a target
 * position and Euler rotation, and LateUpdate eases the transform toward them only while _isDirty
 * is set. The first input after enable or ResetPosAndRotate copies the current transform into the
 * targets through onInputAction, so easing starts from where the camera is.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class FreeCameraController : MonoBehaviour
    {
        public float speed = 1.0f; // 速度
        public float shiftSpeed = 3f;
        public float rotateSpeed = 1.0f; // 旋转
        public float moveLerpSpeed = 10; //平滑速度
        public float rotateLerpSpeed = 10; //平滑速度

        private bool _isDirty = false; // 标记自由移动模式是否生效(是否有使用WASDQE按键)
        /// <summary>
        /// Time of the previous Update. Movement uses real time and so ignores Time.timeScale,
        /// while the easing in LateUpdate uses scaled time.
        /// </summary>
        private float _realTime;
        private Vector3 _eulerAngles;
        private Vector3 _pos;
        private Vector3 _mousePosition;
        public UnityAction onInputAction;

        void Start()
        {
            onInputAction += OnInputAction;
        }

        private void OnInputAction()
        {
            if (!_isDirty)
            {
                _pos = transform.position;
                _eulerAngles = transform.localEulerAngles;
            }

            _isDirty = true;
        }

        void OnEnable()
        {
            // Restarting the stamp keeps time spent disabled from becoming one large first step.
            _realTime = Time.realtimeSinceStartup;
            _pos = transform.position;
            _eulerAngles = transform.localEulerAngles;
        }

        void Update()
        {
            float h = 0f, v = 0f, u = 0f;
            if (Input.GetKey(KeyCode.W))
            {
                v += 1;
                onInputAction?.Invoke();
            }

            if (Input.GetKey(KeyCode.S))
            {
                v -= 1;
                onInputAction?.Invoke();
            }

            if (Input.GetKey(KeyCode.E))
            {
                u += 1;
                onInputAction?.Invoke();
            }

            if (Input.GetKey(KeyCode.Q))
            {
                u -= 1;
                onInputAction?.Invoke();
            }

            if (Input.GetKey(KeyCode.D))
            {
                h += 1;
                onInputAction?.Invoke();
            }

            if (Input.GetKey(KeyCode.A))
            {
                h -= 1;
                onInputAction?.Invoke();
            }

            var speedTemp = speed;
            if (Input.GetKey(KeyCode.LeftShift))
            {
                speedTemp = shiftSpeed;
            }

            // 计算位移
            float currRealTime = Time.realtimeSinceStartup;
            float deltaTime = currRealTime - _realTime;
            _realTime = currRealTime;
            // In local space h is right, u is up and v is forward. Example: W alone at speed 1
            // over 0.02 s moves the target 0.02 units forward. The invokes above run first, so the
            // snapshot comes before this step.
            Vector3 direction = new Vector3(h, u, v) * speedTemp * deltaTime;
            _pos += transform.TransformDirection(direction);

            //以下是鼠标操作
            if (Input.GetMouseButtonUp(1))
            {
                onInputAction?.Invoke();
            }

            if (Input.GetMouseButton(1))
            {
                onInputAction?.Invoke();
                var delt = Input.mousePosition - _mousePosition;
                // Dragging 10 pixels right at rotateSpeed 1 adds 10 degrees of yaw. Dragging
                // upward lowers the x angle, which tilts the view up.
                _eulerAngles += new Vector3(-delt.y * rotateSpeed, delt.x * rotateSpeed, 0);
            }

            _mousePosition = Input.mousePosition;
        }

        public void ResetPosAndRotate()
        {
            // Stops the easing so other code can place the camera; the next input snapshots that
            // placement.
            _isDirty = false;
        }

        
        void LateUpdate()
        {
            if (_isDirty)
            {
                // Each frame closes Time.deltaTime * moveLerpSpeed of the remaining gap, about a
                // sixth at 60 fps and 10.
                transform.position = Vector3.Lerp(transform.position, _pos, Time.deltaTime * moveLerpSpeed);
                transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(_eulerAngles),  Time.deltaTime * rotateLerpSpeed);
            }
        }
    }
}
