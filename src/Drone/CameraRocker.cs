/*
 * Lets mouse movement steer the main camera's pitch and yaw inside a small window around the
 * angles it had at Start. The gyroscope is switched on for the component's lifetime and off when
 * the component is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Drone
{
    public class CameraRocker : MonoBehaviour
    {
         /// <summary>
         /// Half-width, in degrees, of the allowed range on each axis around the starting angles.
         /// </summary>
         public float rotateOffset = 5f;

        private Transform _cmaTrans;
        private float _rotateSpeed = 0.005f;
        private Vector3 _originEulerAngles;
        private float _rotateX;
        private float _rotateY;
        private Vector3 _lastPos;

        private void Awake()
        {
            Input.gyro.enabled = true;
        }

        private void OnDestroy()
        {
            Input.gyro.enabled = false;
        }

        private void Start()
        {
            //初始化相机的朝向遥杆
            _cmaTrans = Camera.main.transform;
            //记录原始欧拉角度，有利于只在一个角度值的范围内旋转相机的朝向
            _originEulerAngles = _cmaTrans.eulerAngles;
            //记录用来控制X、Y轴的变量
            _rotateX = _cmaTrans.eulerAngles.x;
            _rotateY = _cmaTrans.eulerAngles.y;
            //设置相机旋转速度
            _rotateSpeed = 0.005f;
            //记录最新的鼠标位置
            _lastPos = Input.mousePosition;
        }

        /// <summary>
        /// Each frame the mouse delta times 0.005 is added to yaw and subtracted from pitch, and
        /// then both are clamped. Example: with start pitch 10 and rotateOffset 5, moving the mouse
        /// 400 px up gives pitch 10 − 2 = 8, inside 5..15. A further 1000 px up would reach 3,
        /// which is clamped to 5.
        /// </summary>
        private void Update()
        {
            //记录鼠标移动的偏移量
            Vector3 offset = (Input.mousePosition - _lastPos);
            //保存最新的鼠标位置
            _lastPos = Input.mousePosition;
            //规定虚拟摇杆朝上，增加鼠标上下移动偏移量_rotateX值
            _rotateX -= offset.y * _rotateSpeed;
            //规定虚拟摇杆朝下，增加鼠标左右移动偏移量_rotateY值
            _rotateY += offset.x * _rotateSpeed;
            _rotateX = Mathf.Clamp(_rotateX, _originEulerAngles.x - rotateOffset, _originEulerAngles.x + rotateOffset);
            _rotateY = Mathf.Clamp(_rotateY, _originEulerAngles.y - rotateOffset, _originEulerAngles.y + rotateOffset);
            //对相机的欧拉角度进行更新，实现对相机朝向的控制
            _cmaTrans.eulerAngles = new Vector3(_rotateX, _rotateY, 0);
        }

        
    }
}
