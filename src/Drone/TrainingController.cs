using LeafDronePhysics;
using UnityEngine;
using JALSALOR.Foundation;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using JALSALOR.UIKit;

namespace Drone
{
    /// <summary>
    /// Builds a training session in Start. It instantiates the device input, drone, camera and UI
    /// prefabs, applies the selected drone config, and hooks TaskManager and GameManager events.
    /// Every restart path ends in OnRestart(bool), which puts the drone on the current task's start
    /// transform and clears its motion and physics state. FixedUpdate refreshes the speed, height
    /// and battery values exposed to other code.
    /// </summary>
    public class TrainingController : MonoSingleton<TrainingController>
    {
        private YeDronePhysics _yeDronePhysics;
        private YeInputModule _yeInputModule;

        private DeviceInputController _deviceInput;

        private TaskManager _taskManager;

        /// <summary>
        /// Only decides whether the drone's physics component starts enabled.
        /// </summary>
        [SerializeField] private bool startWithPhysicsEnabled = true; // 新增布尔字段

        /// <summary>
        /// At 1/360 per second, a full 100 takes 36000 seconds to reach 0.
        /// </summary>
        private const float BatteryDrainRate = 1f / 360f; // 每秒减少的电量

        /// <summary>
        /// Written into the new drone's DroneInputController before any other setup.
        /// </summary>
        public int fixedFlyMode = 1;

        public YeDronePhysics CurrentYeDrone => _yeDronePhysics;

        public float BatteryLevel { get; private set; } = 100f;
        public float PlayerHeight { get; private set; } = 0f;
        public float PlayerVelocity { get; private set; } = 0f;

        public DroneCamera DroneCamera { get; private set; }
        
        public GameObject fpvDronePrefab;
        public GameObject cameraPrefab;
        public GameObject deviceInputPrefab;
        public GameObject uiPrefab;
        private GameObject _player;
        private Rigidbody _playerRigidbody;

        private CameraInputController _cameraInput;

        private void Start()
        {
            _taskManager = FindFirstObjectByType<TaskManager>();
            _taskManager.onTaskCompleted += OnTaskCompleted;

            // The order matters: the device input and the camera input controller must exist
            // before SetupConfig calls UpdateConfig on both. The drone must be spawned before
            // OnRestart moves it. The UI is created last, after the first UpdateInfo has filled in
            // the values.
            _deviceInput = Instantiate(deviceInputPrefab).GetComponent<DeviceInputController>();
            _player = Instantiate(fpvDronePrefab);
            _yeInputModule = _player.GetComponent<YeInputModule>();
            _yeDronePhysics = _player.GetComponent<YeDronePhysics>();
            _player.GetComponent<DroneInputController>().defaultFlightConfiguration = fixedFlyMode;
            if (_yeDronePhysics != null)
            {
                _yeDronePhysics.enabled = startWithPhysicsEnabled;
            }
            _playerRigidbody = _player.GetComponent<Rigidbody>();

            DroneCamera = Instantiate(cameraPrefab).GetComponent<DroneCamera>();
            _cameraInput = DroneCamera.gameObject.GetComponent<CameraInputController>();

            GameManager.onRestart += OnRestartKey;
            GameManager.onConfigSave += SetupConfig;

            SetupConfig();
            OnRestart();
            UpdateInfo();
            Instantiate(uiPrefab);
        }

        public void SetupConfig()
        {
            // With no physics component there is nothing to configure, so the device and camera
            // configs are not refreshed either.
            if (_yeDronePhysics == null)
            {
                return;
            }
            var droneConfig = ConfigsManager.LoadSelectDroneConfig();
            _yeInputModule.ratesConfig = droneConfig.ratesConfig;
            _yeDronePhysics.physicsConfig = droneConfig.physicsConfig;
            
            _deviceInput.UpdateConfig();
            _cameraInput.UpdateConfig();
        }
        
        private void OnDestroy()
        {
            // Unsubscribing here stops GameManager from calling into this object after it is
            // destroyed.
            GameManager.onRestart -= OnRestartKey;
            GameManager.onConfigSave -= SetupConfig;
        }
        
        public bool TryGetCurrPassPosition(out Vector3 pos)
        {
            // Succeeds only when the current task is a PassTask whose pass manager has a point at
            // its current index. Otherwise it returns false with a zero position.
            if (_taskManager.CurrTask is PassTask passTask && passTask.passManager.TryGetPoint(passTask.passManager.CurrIndex, out var point))
            {
                pos = point.transform.position;
                return true;
            }
            pos = Vector3.zero;
            return false;
        }
        
        private void UpdateInfo()
        {
            // Converts m/s to km/h, so 10 m/s shows as 36. Height below 0 is reported as 0.
            PlayerVelocity = _playerRigidbody.velocity.magnitude * 3.6f;
                PlayerHeight = _playerRigidbody.position.y > 0 ? _playerRigidbody.position.y : 0f;
            // Because this runs in FixedUpdate, Time.deltaTime there is the fixed step, so the
            // drain rate still matches real seconds.
            BatteryLevel -= BatteryDrainRate * Time.deltaTime;
        }
        
        private void FixedUpdate()
        {
            UpdateInfo();
        }
        
        public void OnRestart()
        {
            OnRestart(false);
        }
        
        public void OnRestartKey()
        {
            // The restart key also resets and restarts the current task before moving the drone
            // back to its start.
            _taskManager.CurrTask.OnReset();
            _taskManager.CurrTask.StartTask();
            OnRestart(false);
        }

        public void OnRestart(bool isFinished = false)
        {
            // Only a finished run resets the whole TaskManager. The start transform below is read
            // afterwards, so it comes from the task that is current after that reset.
            if (isFinished)
            {
                _taskManager.OnReset();
            }
            var startTransform = _taskManager.CurrTask.startTrans;
            _player.transform.position = startTransform.position;
            _player.transform.rotation = startTransform.rotation;
            _playerRigidbody.velocity = Vector3.zero;
            _playerRigidbody.angularVelocity = Vector3.zero;
            // Disarming and clearing the physics internals keep leftover motor state from moving
            // the drone once it is repositioned.
            _yeDronePhysics.armed = false;
            _yeDronePhysics.ResetInternals();
            DroneCamera.OnReset();
            GameManager.onOperationAction?.Invoke(Operation.Restart);
        }

        private void OnTaskCompleted(SubTask task)
        {
            // Uses the parameterless overload, so completing a subtask moves the drone back to the
            // start without resetting the TaskManager.
            OnRestart();
        }
    }
}
