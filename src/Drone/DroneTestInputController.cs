/*
 * Drives a sibling DroneController for testing, sending strafe and drive in each fixed step from
 * the Horizontal and Vertical axes.
 */
using UnityEngine;

namespace Drone
{
    //测试控制器，因为api没有对无人机的控制接口，所以需要一个脚本来做测试
    public class DroneTestInputController : MonoBehaviour
    {
        public DroneController droneController1;

        private void Start()
        {
            droneController1 = GetComponent<DroneController>();
        }

        private void FixedUpdate()
        {
            float strafe;
            float drive = 0f;
            strafe = Input.GetAxis("Horizontal");
            drive = Input.GetAxis("Vertical");
            // Touch is a fallback used only while both axes read 0. Its values are the first
            // touch's movement in pixels since the last frame.
            if (strafe == 0 && drive == 0 && Input.touchCount > 0)
            {
                strafe = Input.GetTouch(0).deltaPosition.x;
                drive = Input.GetTouch(0).deltaPosition.y;
            }
            droneController1.StrafeInput(strafe);
            droneController1.DriveInput(drive);
        }
    }
}
