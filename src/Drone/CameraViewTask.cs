/*
 * Completes this subtask when a restart is broadcast while the drone camera is in first-person
 * mode. StartTask caches the scene's DroneCamera and sets default values of -1 on the input
 * controller and the camera. The operation handler, subscribed in Start, then does the checking.
 */
using UnityEngine;

namespace Drone
{
    public class CameraViewTask : SubTask
    {
        public DroneCamera droneCamera;
        private void Start()
        {
            GameManager.onOperationAction += OnOperationAction;
        }

        private void OnDestroy()
        {
          
            GameManager.onOperationAction -= OnOperationAction;
        }
        public override void StartTask()
        {
            base.StartTask();
            
            Debug.Log("StartTask");
            FindAnyObjectByType<DroneInputController>().defaultFlightConfiguration = -1;
            //关闭操控页横向俯仰配置
            droneCamera = FindAnyObjectByType<DroneCamera>();
            FindAnyObjectByType<DroneCamera>().defaultCameraMode = -1;

            
        }

        private void OnOperationAction(Operation operation)
        {
            if (!IsOn || IsCompleted)
                return;
            // Both must hold at the same broadcast. Switching to first person alone does nothing
            // until the next Restart operation, which GameController.OnRestart sends.
            IsCompleted = operation == Operation.Restart && droneCamera.cameraMode == DroneCameraMode.FirstPerson;
        }
    }
}
