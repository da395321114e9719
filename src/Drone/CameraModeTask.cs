/*
 * Completes this subtask when a camera-mode operation is broadcast while it is on; the handler
 * listens from Start until OnDestroy.
 */
using UnityEngine;

namespace Drone
{
    public class CameraModeTask : SubTask
    {
        private void Start()
        {
            GameManager.onOperationAction += OnOperationAction;
        }

        private void OnDestroy()
        {
            GameManager.onOperationAction -= OnOperationAction;
        }

        private void OnOperationAction(Operation operation)
        {
            // Once the task is off or already completed, later operations are ignored, so
            // completion holds.
            if (!IsOn || IsCompleted)
                return;
            IsCompleted = operation == Operation.CameraMode;
        }
    }
}
