/*
 * Completes when the first-person camera offset reaches -20 or more, checked after each
 * angle-change event from the CameraInputController. StartTask subscribes to that event and
 * OnDestroy removes the subscription.
 */
using UnityEngine;

namespace Drone
{
    public class LensTask : SubTask
    {
        [SerializeField] private CameraInputController _cameraInputController;
        
        void Awake()
        {
            
        }

        void Start()
        {
        }

        /// <summary>
        /// Subscribes to the controller, finding it first when none is set in the inspector.
        /// </summary>
        public override void StartTask()
        {
            base.StartTask();
            if (_cameraInputController == null)
            {
                _cameraInputController = FindObjectOfType<CameraInputController>();
            }
            // Removing before adding keeps a single subscription no matter how often StartTask
            // runs.
            _cameraInputController.ChangeFPSAngleEventx -= OnFPSAngleChanged;
            _cameraInputController.ChangeFPSAngleEventx += OnFPSAngleChanged;
        }

        void OnDestroy()
        {
            if (_cameraInputController)
            {
                _cameraInputController.ChangeFPSAngleEventx -= OnFPSAngleChanged;
            }
        }

        public override void OnReset()
        {
            base.OnReset();
        }

        private void OnFPSAngleChanged(float angle)
        {
            if (!IsOn || IsCompleted)
                return;
            // An offset of -25 leaves the task open, while -20 or -10 completes it.
            IsCompleted = _cameraInputController.DroneCamera.CmaOffset >= -20;
        }
    }
}
