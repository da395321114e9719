/*
 * Completes once both a lock and an unlock operation have been broadcast while the task is on, in
 * either order. OnReset clears both flags.
 */
using UnityEngine;


namespace Drone
{
    public class LockAndUnlockTask : SubTask
    {
        private bool _isLocked;
        private bool _isUnlocked;

        private void Start()
        {
            GameManager.onOperationAction += OnOperationAction;
        }

        private void OnDestroy()
        {
            GameManager.onOperationAction -= OnOperationAction;
        }

        public override void OnReset()
        {
            base.OnReset();
            _isLocked = false;
            _isUnlocked = false;
        }

        private void OnOperationAction(Operation operation)
        {
            if (!IsOn || IsCompleted)
                return;
            // Each flag latches and later operations cannot clear it, so UnLockDrone followed by
            // LockDrone also completes the task.
            if (!_isLocked)
            {
                _isLocked = operation == Operation.LockDrone;
            }

            if (!_isUnlocked)
            {
                _isUnlocked = operation == Operation.UnLockDrone;
            }

            IsCompleted = _isLocked && _isUnlocked;
        }
    }
}
