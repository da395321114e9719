/*
 * Runs one drone examination scene. Start spawns the input device, the chosen drone prefab and the
 * camera, hands the drone to the examination manager and to a replay recorder, puts the drone at
 * the start pose and resets the exam. Each FixedUpdate refreshes speed, height, battery and
 * figure-eight error values for other readers, while Update moves a ground trail marker and a
 * vertical line under the drone. Task events from the examination manager start and stop replay
 * recording, so each task that completes or fails can add one record to ReplayRecords. Background
 * music is muted in Awake and restored in OnDestroy, which also removes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;

namespace Drone
{
    public class EVRENOExaminationController : MonoSingleton<EVRENOExaminationController>
    {
        /// <summary>
        /// Public, but Start overwrites it with the component on the spawned drone, so wind set
        /// before Start has no target.
        /// </summary>
        public DroneController _droneController;
        private DeviceInputController _deviceInput;

        private ExaminationManager _examinationManager;

        //本次考核回放记录
        public List<ReplayRecord> ReplayRecords { get; private set; } = new List<ReplayRecord>();
        /// <summary>
        /// Added to this object in Start and bound to the drone transform; the replay handlers
        /// below check it for null before use.
        /// </summary>
        public DroneReplayRecorder ReplayRecorder { get; private set; }

        public GameObject[] fpvDronePrefabs;
        public GameObject cameraPrefab;
        public GameObject deviceInputPrefab;
        public GameObject uiPrefab;
        public LineRenderer playerLine;
        
        public FigureEightTrainingController figureEightTrainingController;

        /// <summary>
        /// Only UpdateInfo lowers it; it is not clamped at zero and OnRestart does not refill it.
        /// </summary>
        public float BatteryLevel { get; private set; } = 100f;
        /// <summary>
        /// 1/360 per second: with a 0.02 s fixed step each FixedUpdate removes about 0.000056, so
        /// one unit lasts 360 s and the starting 100 lasts 36000 s.
        /// </summary>
        private const float BatteryDrainRate = 1f / 360f; // 每360秒耗尽1格
        /// <summary>
        /// These four values are copied from figureEightTrainingController every physics step and
        /// stay 0 when that controller is not assigned.
        /// </summary>
        public float errorAngle { get; private set; } = 0f;
        public float errorHeight { get; private set; } = 0f;
        public float errorSpeed { get; private set; } = 0f;
        public float errorHorizontal { get; private set; } = 0f;

        /// <summary>
        /// PlayerHeight is held at 0 while the rigidbody is below y=0; PlayerVelocity is the speed
        /// magnitude in world units per second.
        /// </summary>
        public float PlayerHeight { get; private set; } = 0.0f;
        public float PlayerVelocity { get; private set; } = 0.0f;

        private GameObject _player;
        public GameObject player { get { return _player; } }
        private Rigidbody _playerRigidbody;

        public DroneCamera DroneCamera { get; private set; }
        private CameraInputController _cameraInput;

        public Camera trackCamera;
        
        public VoiceBroadcastController voiceBroadcastController;

        /// <summary>
        /// Holds the background volume captured in Awake so OnDestroy can put it back.
        /// </summary>
        public float backgroundVolume = 0;
        
        /// <summary>
        /// Handed to the drone only in BVLOS and Instructor modes, together with turning drifting
        /// on.
        /// </summary>
        public float bvlosStability = .5f;

        /// <summary>
        /// The slider drives DroneCamera.SetPlayerFixedHeight after Start; the two input fields are
        /// read by SetWindFromTwoTexts.
        /// </summary>
        public Slider fixedHeightSlider;
        public InputField angleText;
        public InputField speedText;

        /// <summary>
        /// 从Text对象直接设置风
        /// </summary>
        public void SetWindFromTwoTexts()
        {
            // A missing field aborts before anything is parsed, leaving the current wind as it
            // was.
            if (angleText == null || speedText == null)
            {
                Debug.LogError("Text组件为空");
                return;
            }

            // The angle must parse as an integer ("45" works, "45.5" fails) and the speed as a
            // float; any parse failure logs and returns without changing the wind.
            int degrees = 0;
            float speed = 0f;
            
            // 解析角度（整数）
            if (!int.TryParse(angleText.text, out degrees))
            {
                Debug.LogError($"角度解析失败: {angleText.text}");
                return;
            }
            
            // 解析速度（可以是小数）
            if (!float.TryParse(speedText.text, out speed))
            {
                Debug.LogError($"速度解析失败: {speedText.text}");
                return;
            }
            
            // 设置风向
            SetWindDirectionAndSpeed(degrees, speed);
        }

        /// <summary>
        /// 通过角度和速度设置无人机风向和速度
        /// 角度：0度表示正北，90度表示正东，180度表示正南，270度表示正西
        /// X轴：N0-S180
        /// Y轴：N90-S270
        /// </summary>
        /// <param name="angleDegrees">风向角度(0-360度)</param>
        /// <param name="speed">风速（米/秒）</param>
        public void SetWindDirectionAndSpeed(int angleDegrees, float speed)
        {
            // Before Start assigns _droneController this only logs and returns.
            if (_droneController == null)
            {
                Debug.LogError("DroneController is not initialized! Cannot set wind direction.");
                return;
            }

            // 确保角度在0-360度范围内
            angleDegrees = angleDegrees % 360;
            // C# remainder keeps the sign, so -90 % 360 is -90 and adding 360 gives 270; 450
            // becomes 90.
            if (angleDegrees < 0) angleDegrees += 360;

            // 将角度转换为弧度
            float radians = angleDegrees * Mathf.Deg2Rad;

            // 计算X轴和Z轴的单位向量
            // 注意：在Unity中，Z轴是前后方向，X轴是左右方向
            Vector3 windDirection = new Vector3(
                Mathf.Cos(radians), // X轴方向
                0f,                 // Y轴方向（水平飞行）
                Mathf.Sin(radians)  // Z轴方向
            ).normalized;
            // The vector puts cos on X and sin on Z: 0° gives (1,0,0) and 90° gives (0,0,1), so
            // angle 90 with speed 5 stores (0,0,5). Its length equals speed, and a negative speed
            // points it the opposite way.
            _droneController.windAddDir = windDirection * speed;
            
            Debug.LogWarning($"速度 {speed}  度 {angleDegrees}风向 {_droneController.windAddDir}");
        }

        /// <summary>
        /// Filled in the inspector and matched against GameManager state once in Awake.
        /// </summary>
        public List<ValueNotifiableEvent<EVRENOExaminationMode>> valueNotifiableEventList = new List<ValueNotifiableEvent<EVRENOExaminationMode>>();
        public List<ValueNotifiableEvent<EVRENOMode>> evreNoSegmentedExaminationIndexEventList = new List<ValueNotifiableEvent<EVRENOMode>>();
        /// <summary>
        /// Stores the current background volume and sets it to -80, marks the drone type as
        /// General, then calls EqualsInvoke(true) on the first entry whose value equals the current
        /// examination mode and, when the second list is not empty, on the first entry matching
        /// both mode and segmented index; Find returns null when nothing matches, so nothing is
        /// called then.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            backgroundVolume = AudioManager.Instance.BackgroundVolume;
            AudioManager.Instance.BackgroundVolume = -80f;
            GameManager.Instance.droneType = DroneType.General;
            
            valueNotifiableEventList.Find(v => v.value == GameManager.Instance.evreNoExaminationMode)?.EqualsInvoke(true);
            
            if (evreNoSegmentedExaminationIndexEventList != null && evreNoSegmentedExaminationIndexEventList.Count > 0)
            {
                evreNoSegmentedExaminationIndexEventList.Find(v => v.value == GameManager.Instance.evreNoMode && v.value2 == GameManager.Instance.evreNoSegmentedExaminationIndex)?.EqualsInvoke(true);
            }
            Debug.LogWarning(9998);
        }
        /// <summary>
        /// v0
        /// 使用预制体
        /// 实例化对象 摄像机和无人机
        /// 摄像机 绑定无人机的transfrom
        /// </summary>
        void Start()
        {
            // Order matters: the drone and camera must exist before the examination manager, the
            // replay recorder and OnRestart use them, and the start pose is set before OnRestart
            // resets the tasks and the camera.
            _deviceInput = Instantiate(deviceInputPrefab).GetComponent<DeviceInputController>();
            // evrenoDroneIndex must be a valid index into fpvDronePrefabs.
            _player = Instantiate(fpvDronePrefabs[GameManager.Instance.evrenoDroneIndex]);
            _droneController = _player.GetComponent<DroneController>();
            // Other modes keep the stability and drifting values of the prefab.
            if (GameManager.Instance.evreNoExaminationMode == EVRENOExaminationMode.BVLOS || GameManager.Instance.evreNoExaminationMode == EVRENOExaminationMode.Instructor)
            {
                _droneController.stability = bvlosStability;
                _droneController.isDrifting = true;
            }
            _playerRigidbody = _player.GetComponent<Rigidbody>();
            DroneCamera = Instantiate(cameraPrefab).GetComponent<DroneCamera>();
            _cameraInput = DroneCamera.gameObject.GetComponent<CameraInputController>();
            _cameraInput.isInitChangeViewMode = false;
            DroneCamera.ChangeCameraMode(DroneCameraMode.Fixed);

            // Static events outlive this scene unless removed, which OnDestroy does.
            GameManager.onRestart += OnRestartScene;
            GameManager.onConfigSave += SetupConfig;
            fixedHeightSlider.onValueChanged.AddListener(DroneCamera.SetPlayerFixedHeight);

            // 获取考核管理器
            _examinationManager = FindFirstObjectByType<ExaminationManager>();

            // OnTaskCompleted is empty, so finishing all tasks triggers nothing here.
            _examinationManager.onAllTaskCompleted.AddListener(OnTaskCompleted);
            
            // 初始化子考核系统
            _examinationManager.Init(_player.transform);
            
            //回放
            ReplayRecorder = gameObject.AddComponent<DroneReplayRecorder>();
            ReplayRecorder.Init(_player.transform);
            ReplayRecords.Clear();

            _examinationManager.onFirstTaskStartedRun.AddListener(OnReplayFirstTaskStarted);
            _examinationManager.onTaskStarted.AddListener(OnReplayTaskStart);
            _examinationManager.onTaskCompleted.AddListener(OnReplayTaskEnd);
            // Completed and failed tasks both stop the current recording through OnReplayTaskEnd.
            _examinationManager.onTaskFail.AddListener(OnReplayTaskEnd);
            
            uiPrefab.SetActive(true);
            // Zeroing both velocities after the move makes the drone start at rest on _startPos.
            _player.transform.position = _startPos.transform.position;
            _player.transform.rotation = _startPos.transform.rotation;
            _playerRigidbody.velocity = Vector3.zero;
            _playerRigidbody.angularVelocity = Vector3.zero;
            // SetupConfig also runs again on every GameManager.onConfigSave.
            SetupConfig();
            
            OnRestart();
            UpdateInfo();
            
            //电机状态变化时播放提示语音
            _player.GetComponent<DroneInputController>().motorChangeEvent.AddListener((v)=>
            {
                // true plays the unlocked prompt and false the locked prompt through PlayAudio.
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

        /// <summary>
        /// The drone config is loaded first because both input controllers read it in their
        /// UpdateConfig calls.
        /// </summary>
        public void SetupConfig()
        {
            ConfigsManager.LoadSelectDroneConfig();
            _deviceInput.UpdateConfig();
            _cameraInput.UpdateConfig();
        }

        void OnDestroy()
        {
            // Restores only while the volume is still at the muted level from Awake, so a volume
            // changed in the meantime is kept.
            if (AudioManager.Instance.BackgroundVolume < -79.9f)
            {
                AudioManager.Instance.BackgroundVolume = backgroundVolume;
            }

            GameManager.onRestart -= OnRestartScene;
            GameManager.onConfigSave -= SetupConfig;
            if (_examinationManager != null)
            {
                _examinationManager.onAllTaskCompleted.RemoveListener(OnTaskCompleted);
                _examinationManager.onFirstTaskStartedRun.RemoveListener(OnReplayFirstTaskStarted);
                _examinationManager.onTaskStarted.RemoveListener(OnReplayTaskStart);
                _examinationManager.onTaskCompleted.RemoveListener(OnReplayTaskEnd);
                _examinationManager.onTaskFail.RemoveListener(OnReplayTaskEnd);
            }
        }

        public void PlayAudio(string keyx)
        {
            // Position of the current language in the I2 language list; position 2 is sent as 0,
            // so those two share the voice clips at index 0, and other positions pass through
            // unchanged.
            var languageIndex = I2.Loc.LocalizationManager.GetAllLanguages(true).IndexOf(I2.Loc.LocalizationManager.CurrentLanguage);
            if (languageIndex == 2)
            {
                languageIndex = 0;
            }
            voiceBroadcastController.PlayAudio(keyx, languageIndex);
        }

        void UpdateInfo()
        {
            // Called from FixedUpdate, so Time.deltaTime is the fixed step there; the single call
            // in Start drains with that frame's delta instead.
            PlayerVelocity = _playerRigidbody.velocity.magnitude;
            PlayerHeight = _playerRigidbody.position.y > 0 ? _playerRigidbody.position.y : 0;
            BatteryLevel -= BatteryDrainRate * Time.deltaTime;
            
            // Unity's object test is false both for an unassigned and for a destroyed controller.
            if (figureEightTrainingController)
            {
                errorAngle = figureEightTrainingController.errorAngle;
                errorHeight = figureEightTrainingController.errorHeight;
                errorSpeed = figureEightTrainingController.errorSpeed;
                errorHorizontal = figureEightTrainingController.errorHorizontal;
            }
        }

        /// <summary>
        /// Start pose for the drone; Start reads it unconditionally, so it must be assigned.
        /// </summary>
        [SerializeField] private GameObject _startPos;

        /// <summary>
        /// Marker kept at y=2 under the drone and turned to the drone's horizontal heading.
        /// </summary>
        public Transform droneTrail;
        // 摄像机切换系统
        void Update()
        {
            // The L key only returns the camera to Fixed mode.
            if (Input.GetKeyDown(KeyCode.L))
            {
                DroneCamera.ChangeCameraMode(DroneCameraMode.Fixed);
            }

            UpdateLineRenderer();

            Vector3 p = _player.transform.position;
            p.y = 2.0f;
            droneTrail.position = p;
            // Zeroing y before normalizing removes pitch, so the trail only turns around the
            // vertical axis.
            Vector3 forward = _player.transform.forward;
            forward.y = 0;
            forward = forward.normalized;
            droneTrail.transform.rotation = Quaternion.LookRotation(forward);
        }

        void FixedUpdate()
        {
            UpdateInfo();
        }


        /// <summary>
        /// Draws a two-point line from the drone straight down to y=-3; playerLine needs at least
        /// two positions.
        /// </summary>
        void UpdateLineRenderer()
        {
            // 获取 Player 的世界坐标
            Vector3 playerPos = player.transform.position;

            // 设置第一个点为 Player 的世界坐标
            playerLine.SetPosition(0, playerPos);

            // 第二个点保持在地面上（y=-3），水平位置跟随 Player
            playerPos.y = -3f;
            playerLine.SetPosition(1, playerPos);
        }

        public void OnRestartScene()
        {
            // Reloading the active scene by name destroys this object, so OnDestroy unhooks its
            // events.
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Replays are cleared and playback stopped before the examination tasks and camera reset;
        /// onOperationAction is told Restart last.
        /// </summary>
        public void OnRestart()
        {
            ReplayRecords.Clear();
            ReplayRecorder?.StopPlay();
            _examinationManager.OnReset();
            _examinationManager.OnFirstTaskStarted();
            DroneCamera.OnReset();
            
            GameManager.onOperationAction?.Invoke(Operation.Restart);
        }

        /// <summary>
        /// 测试用：重新开始当前正在进行的大类考核项目
        /// 复位当前大类下所有子考核项目，丢弃当前大类已完成的子考核
        /// </summary>
        public void OnRestartCurrentTask()
        {
            // Acts only while currentTaskFail is above zero.
            if (_examinationManager.currentTaskFail <= 0)
            {
                return;
            }

            // 从当前大类的第一个子考核重新开始
            _examinationManager.OnReset(_examinationManager.CurrIndex);
            // startCheckStart is set on the current task before OnFirstTaskStarted is called.
            _examinationManager.CurrTask.startCheckStart = true;
            _examinationManager.OnFirstTaskStarted();
            GameManager.onOperationAction?.Invoke(Operation.Restart);
        }

        void OnTaskCompleted()
        {
        }

        void OnReplayFirstTaskStarted()
        {
            // Starts a recording at the first task, titled with CurrentTitle or an empty string;
            // an active recording is left running.
            if(ReplayRecorder != null && !ReplayRecorder.IsRecording)ReplayRecorder.StartRecord(_examinationManager?.CurrentTitle ?? "");
        }

        void OnReplayTaskStart(SubExamination task)
        {
            // While a recording is running, a new task start adds to it instead of starting
            // another.
            if (ReplayRecorder == null || ReplayRecorder.IsRecording) return;
            ReplayRecorder.StartRecord(task?.Title ?? "");
        }

        void OnReplayTaskEnd(SubExamination task)
        {
            if (ReplayRecorder == null) return;
            var record = ReplayRecorder.StopRecord();
            // A record with an empty title takes the ending task's title; a null result from
            // StopRecord adds nothing.
            if (record != null) { if (string.IsNullOrEmpty(record.title) && task != null) record.title = task.Title; ReplayRecords.Add(record); Debug.Log($"已录制考核回放：{record.title}，帧数 {record.frames.Count}"); }
        }
    }
}
