/*
 * Runs a figure-eight training session. While the component is alive it mutes background music; it
 * spawns the input device, the chosen FPV drone and a fixed-mode camera, and puts the drone back
 * at a start point on restart. Each physics step it samples the drone's speed and height, drains
 * the battery level and copies deviation values from FigureEightTrainingController into public
 * error properties. Each frame it moves a trail marker held at height 2 and a vertical line under
 * the drone. GameManager restart and config-save handlers are hooked in Start and unhooked in
 * OnDestroy.
 */
using System;
using I2.Loc;
using JALSALOR.Foundation;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Drone
{
    public class EVRENOTrainingController : MonoSingleton<EVRENOTrainingController>
    {
        public VoiceBroadcastController voiceBroadcastController;
        private DroneController _droneController;
        private DeviceInputController _deviceInput;
        private TaskManager _taskManager;

        /// <summary>
        /// Acceptable speed range; CircleTangentCalculator.CalculateRangeError receives it together
        /// with the current speed to produce errorSpeed.
        /// </summary>
        public Vector2 normalSpeed = new Vector2(0.3f, 3);

        /// <summary>
        /// Angle threshold: errorAngle reports only the excess above it, so an angle of 50 gives 15
        /// and an angle of 30 gives 0.
        /// </summary>
        public float normalAngle = 35;

        public float normalHorizontal = 2.5f;

        public float BatteryLevel { get; private set; } = 100;
        /// <summary>
        /// Battery units lost per second of fixed-step time; at this rate the level falls by one
        /// every 360 seconds. This class sets no lower bound on BatteryLevel.
        /// </summary>
        private const float BatteryDrainRate = 0.0027777778f;
        public float errorAngle { get; private set; }
        public float errorHeight { get; private set; }
        public float errorSpeed { get; private set; }
        public float errorHorizontal { get; private set; }

        public float PlayerHeight { get; private set; }
        public float PlayerVelocity { get; private set; }

        public GameObject[] fpvDronePrefabs;
        public GameObject cameraPrefab;
        public GameObject deviceInputPrefab;
        public GameObject uiPrefab;

        public LineRenderer playerLine;

        private GameObject _player;

        private Rigidbody _playerRigidbody;

        public FigureEightTrainingController figureEightTrainingController;

        public GameObject player
        {
            get { return _player; }
        }

        private CameraInputController _cameraInput;

        public float backgroundVolume;

        /// <summary>
        /// Saves the current background volume, then sets it to -80. OnDestroy restores the saved
        /// value only if the volume is still below -79.9, so a change made in the meantime is kept.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            backgroundVolume = AudioManager.Instance.BackgroundVolume;
            AudioManager.Instance.BackgroundVolume = -80;
            GameManager.Instance.droneType = DroneType.General;
        }

        /// <summary>
        /// Order matters here: the input device, drone, rigidbody and camera are created before
        /// SetupConfig, OnRestart and UpdateInfo, which all use them. _startPos must also be set in
        /// the Inspector for OnRestart.
        /// </summary>
        private void Start()
        {
            _deviceInput = Instantiate(deviceInputPrefab).GetComponent<DeviceInputController>();
            // evrenoDroneIndex must be a valid index into fpvDronePrefabs.
            _player = Instantiate(fpvDronePrefabs[GameManager.Instance.evrenoDroneIndex]);
            _droneController = _player.GetComponent<DroneController>();
            _playerRigidbody = _player.GetComponent<Rigidbody>();
            DroneCamera = Instantiate(cameraPrefab).GetComponent<DroneCamera>();
            // The slider drives the camera's fixed height directly.
            fixedHeightSlider.onValueChanged.AddListener(DroneCamera.SetPlayerFixedHeight);
            _cameraInput = DroneCamera.gameObject.GetComponent<CameraInputController>();
            _cameraInput.isInitChangeViewMode = false;
            DroneCamera.ChangeCameraMode(DroneCameraMode.Fixed);

            GameManager.onRestart += OnRestart;
            GameManager.onConfigSave += SetupConfig;

            figureEightTrainingController.OnStart(_player.transform);

            SetupConfig();
            OnRestart();
            UpdateInfo();

            uiPrefab.SetActive(true);
            // Plays a voice line whenever the drone's motor state changes, one for unlocking and
            // one for locking.
            _player.GetComponent<DroneInputController>().motorChangeEvent.AddListener((v) =>
            {
                if (v)
                {
                    PlayAudio("已解锁");
                }
                else
                {
                    PlayAudio("已上锁");
                }
            });
        }

        public void SetWindFromTwoTexts()
        {
        }
        
        /// <summary>
        /// 设置风向和速度
        /// </summary>
        /// <param name="angleDegrees">角度（0-359，正值表示顺时针或逆时针根据设计）</param>
        /// <param name="speed">风速</param>
        public void SetWindDirectionAndSpeed(int angleDegrees, float speed)
        {
            // _droneController is set in Start, so calls made before Start only log an error.
            if (_droneController == null)
            {
                Debug.LogError("DroneController is not initialized! Cannot set wind direction.");
                return;
            }

            // 标准化角度为 0 - 359
            angleDegrees = angleDegrees % 360;
            if (angleDegrees < 0) angleDegrees += 360;

            // The angle is normalized into 0..359 and measured from +X toward +Z in the horizontal
            // plane. Example: -90 % 360 = -90, plus 360 gives 270, so the direction is (0, 0, -1)
            // and speed 2 gives wind (0, 0, -2). An angle of 0 points along +X and 90 along +Z.
            float angleRad = angleDegrees * Mathf.Deg2Rad;

            // 计算方向向量
            Vector3 direction = new Vector3(
                Mathf.Cos(angleRad),
                0, // 水平方向，Y=0
                Mathf.Sin(angleRad)
            ).normalized;

            // 设置玩家速度和风向
            _droneController.windAddDir = direction * speed;
            
            Debug.LogWarning($"速度 {speed}  度 {angleDegrees}风向 {_droneController.windAddDir}");
        }
        
        /// <summary>
        /// Uses the current language's position in the localization language list as the voice
        /// index, mapping position 2 to 0. Other positions, including -1 when the language isn't
        /// found, pass through unchanged.
        /// </summary>
        public void PlayAudio(string keyx)
        {
            var index = LocalizationManager.GetAllLanguages(true).IndexOf(LocalizationManager.CurrentLanguage);
            if (index == 2)
            {
                index = 0;
            }
            voiceBroadcastController.PlayAudio(keyx,index);
        }
        
        /// <summary>
        /// Called from Start and on GameManager.onConfigSave; after loading the selected drone
        /// config it refreshes the device and camera input settings.
        /// </summary>
        public void SetupConfig()
        {
            ConfigsManager.LoadSelectDroneConfig();
            _deviceInput.UpdateConfig();
            _cameraInput.UpdateConfig();
        }

        private void OnDestroy()
        {
            if (AudioManager.Instance.BackgroundVolume < -79.9f)
            {
                AudioManager.Instance.BackgroundVolume = backgroundVolume;
            }

            GameManager.onRestart -= OnRestart;
            GameManager.onConfigSave -= SetupConfig;
        }

        /// <summary>
        /// Runs every FixedUpdate. A height below zero reads as 0. errorAngle compares the signed
        /// angle with normalAngle, so only positive angles above the threshold count. errorSpeed is
        /// also written back into figureEightTrainingController.
        /// </summary>
        private void UpdateInfo()
        {
            PlayerVelocity = _playerRigidbody.velocity.magnitude;
            PlayerHeight = _playerRigidbody.position.y > 0 ? _playerRigidbody.position.y : 0;
            BatteryLevel -= BatteryDrainRate * Time.deltaTime;
            if (figureEightTrainingController)
            {
                errorAngle = figureEightTrainingController.errorAngle > normalAngle ? Mathf.Abs(figureEightTrainingController.errorAngle)- normalAngle : 0;
                errorHeight = figureEightTrainingController.errorHeight;
                errorSpeed = figureEightTrainingController.errorSpeed = CircleTangentCalculator.CalculateRangeError(normalSpeed,PlayerVelocity);
                errorHorizontal = figureEightTrainingController.errorHorizontal;
            }
        }

        /// <summary>
        /// Keeps the trail marker at the drone's horizontal position but at height 2, facing the
        /// drone's forward direction flattened onto the horizontal plane.
        /// </summary>
        private void Update()
        {
            UpdateLineRenderer();
            
            // 获取无人机位置
            Vector3 newPos = _player.transform.position;
            // 设置Y轴高度
            newPos.y = 2f;
            // 更新拖尾位置
            droneTrail.position = newPos;
            
            // 获取目标方向并清除Y轴影响
            Vector3 moveDir = _player.transform.forward;
            moveDir.y = 0;
            moveDir = moveDir.normalized;
            // 设置拖尾旋转
            droneTrail.transform.rotation = Quaternion.LookRotation(moveDir);
        }

        private void FixedUpdate()
        {
            UpdateInfo();
        }

        /// <summary>
        /// Parameterless entry used by GameManager.onRestart and OnTaskCompleted; C# picks this
        /// overload for a call with no arguments.
        /// </summary>
        public void OnRestart()
        {
            OnRestart(true);
        }

        /// <summary>
        /// Moves the drone back to _startPos and zeroes its linear and angular velocity so no
        /// momentum carries into the new run. It then resets the camera and broadcasts
        /// Operation.Restart.
        /// </summary>
        public void OnRestart(bool isFinished = false)
        {
            _player.transform.position = _startPos.transform.position;
            _player.transform.rotation = _startPos.transform.rotation;
            _playerRigidbody.velocity = Vector3.zero;
            _playerRigidbody.angularVelocity = Vector3.zero;
            DroneCamera.OnReset();

            GameManager.onOperationAction?.Invoke(Operation.Restart);
        }

        [SerializeField] private GameObject _startPos;

        /// <summary>
        /// Draws a two-point vertical line from the drone straight down to y = -3; it does nothing
        /// when no LineRenderer is assigned.
        /// </summary>
        private void UpdateLineRenderer()
        {
            if (playerLine == null)
            {
                return;
            }
            var pos = player.transform.position;
            playerLine.SetPosition(0, pos);
            pos.y = -3;
            playerLine.SetPosition(1, pos);
        }

        /// <summary>
        /// Any completed subtask puts the drone back at the start.
        /// </summary>
        private void OnTaskCompleted(SubTask task)
        {
            OnRestart();
        }

        public DroneCamera DroneCamera { get; private set; }

        public Transform droneTrail;

        public Slider fixedHeightSlider;

        public InputField angleText;

        public InputField speedText;
    }
}
