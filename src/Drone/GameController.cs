/*
 * Runs one flight session. Awake loads the best time for the map. The Start coroutine spawns the
 * input device, the drone chosen by GameManager.droneType, the camera and the UI, wires the
 * restart and config events, then places the drone at the start. During speed flights PassManager
 * gate events start and stop a lap timer, and each finished lap is compared with the best time
 * held on the server or in the local cache. FixedUpdate refreshes speed, height and battery for
 * other components to read.
 */
using System.Collections;
using System.Collections.Generic;
using LeafDronePhysics;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;

namespace Drone
{
    public class GameController : MonoSingleton<GameController>
    {
        public bool isInit = true;

        private bool _isStarted;
        private float _startTime;

        private YeDronePhysics _yeDronePhysics;
        private YeInputModule _yeInputModule;
        private DroneController _droneController;
        private DeviceInputController _deviceInput;


        [SerializeField] private GameObject _startPos;
        public float OptimalTime { get; private set; }
        public float LastTime { get; private set; }
        public float CurrentTime { get; private set; }

        public List<GameObject> dronePrefabList = new();

        public GameObject cameraPrefab;
        public GameObject deviceInputPrefab;
        public GameObject uiPrefab;


        private GameManager GameManager => MonoSingleton<GameManager>.Instance;
        private PassManager _passManager;

        public UnityAction<float> onOptimalTimeChange;
        public UnityAction<float> onLastTimeChange;
        public UnityAction<float> onCurrentTimeChange;

        public UnityAction onUploadScore;
        public UnityAction onUploadScoreErr;

        //电池消耗每秒
        private const float BatteryDrainRate = 0.0027777778f;
        /// <summary>
        /// BatteryLevel starts at 100 and loses BatteryDrainRate times the frame delta on each
        /// UpdateInfo, so it drops by 1 about every 360 s.
        /// </summary>
        public float BatteryLevel { get; private set; } = 100f;

        public YeDronePhysics CurrentYeDrone => _yeDronePhysics;
        private GameObject _player;
        private Rigidbody _playerRigidbody;

        public float PlayerHeight { get; private set; }
        public float PlayerVelocity { get; private set; }

        private CameraInputController _cameraInput;
        public DroneCamera DroneCamera { get; private set; }


        public GameObject Player
        {
            get => _player;
            set => _player = value;
        }


        public override void Awake()
        {
            base.Awake();
            // With isInit false, both the best-time load here and all setup in Start are skipped.
            if (!isInit)
                return;
            // Online, the best time comes from the user's stored score for the current map id.
            // Offline, it comes from the local cache keyed by scene name and drone type. Either
            // way SetOptimalTime notifies listeners.
            if (MonoSingleton<GameManager>.Instance.useNetwork)
            {
                if (Singleton<UserCenter>.Instance.TryGetScore(GameManager.GetCurrentMapId(), out var scoreData))
                {
                    SetOptimalTime(scoreData.score);
                }
            }
            else
            {
                if (CacheManager.TryOptimalTime(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                        GameManager.droneType.ToString()
                        , out var time))
                {
                    SetOptimalTime(time);
                }
            }
        }

        private IEnumerator Start()
        {
            if (!isInit)
                yield break;
            // Competition mode adds a three-second countdown before control is given; other modes
            // start at once.
            int countDown = GameManager.gameMode == GameMode.Competition ? 3 : 0;
            _deviceInput = Instantiate(deviceInputPrefab).GetComponent<DeviceInputController>();
            // A PassManager must exist in the scene. It stays active only for speed flights, so
            // gate timing runs only there.
            _passManager = FindFirstObjectByType<PassManager>();
            _passManager.onPlayerPass += OnPlayerPass;
            _passManager.gameObject.SetActive(GameManager.flightStyle == FlightStyle.Speed);
            // The prefab list is indexed by the drone type's enum value, so its order must match
            // DroneType.
            Player = Instantiate(dronePrefabList[(int)GameManager.droneType]);
            // General drone types use DroneController; the others use the YeInputModule and
            // YeDronePhysics pair, and later code branches the same way.
            if (GameManager.JudgeDroneTypeIsGeneral())
            {
                _droneController = Player.GetComponent<DroneController>();
            }
            else
            {
                _yeInputModule = Player.GetComponent<YeInputModule>();
                _yeDronePhysics = Player.GetComponent<YeDronePhysics>();
            }

            _playerRigidbody = Player.GetComponent<Rigidbody>();
            if (_startPos == null)
            {
                _startPos = GameObject.FindWithTag("StartPosition");
            }

            // The camera and the event subscriptions are set up before SetupConfig and OnRestart,
            // which read the camera input, the drone and the start position.
            DroneCamera = Instantiate(cameraPrefab).GetComponent<DroneCamera>();
            _cameraInput = DroneCamera.gameObject.GetComponent<CameraInputController>();
            GameManager.onRestart += OnRestart;
            GameManager.onConfigSave += SetupConfig;
            SetupConfig();
            OnRestart();
            UpdateInfo();
            Instantiate(uiPrefab);
            if (countDown > 0)
            {
                // A kinematic rigidbody holds the drone still while 3, 2, 1 is shown at one-second
                // steps. It is released when the translated start text appears, and the text is
                // cleared a second later.
                _playerRigidbody.isKinematic = true;
                while (countDown > 0)
                {
                    GameManager.onAlertInfo?.Invoke($"{countDown}", AlertInfoType.BigGeneral);
                    yield return new WaitForSeconds(1f);
                    countDown--;
                }

                GameManager.onAlertInfo?.Invoke(
                    I2.Loc.LocalizationManager.GetTranslation("开始"), AlertInfoType.BigGeneral);
                _playerRigidbody.isKinematic = false;
                yield return new WaitForSeconds(1f);
                GameManager.onAlertInfo?.Invoke(
                    "", AlertInfoType.BigGeneral);
            }

            yield return null;
        }

        public void SetupConfig()
        {
            // Only YeDronePhysics drones take a saved config, so general drones return here. This
            // also runs on every config save.
            if (_yeDronePhysics == null)
                return;
            var data = ConfigsManager.LoadSelectDroneConfig();
            //输入模块
            _yeInputModule.ratesConfig = data.ratesConfig;
            _yeDronePhysics.physicsConfig = data.physicsConfig;
            _deviceInput.UpdateConfig();
            _cameraInput.UpdateConfig();
        }


        private void OnDestroy()
        {
            GameManager.onRestart -= OnRestart;
            GameManager.onConfigSave -= SetupConfig;
        }


        /// <summary>
        /// Gives the position of the next gate to fly through. It returns false once every gate is
        /// passed, since CurrIndex then equals the gate count.
        /// </summary>
        public bool TryGetCurrPassPosition(out Vector3 pos)
        {
            if (_passManager.TryGetPoint(_passManager.CurrIndex, out var passPoint))
            {
                pos = passPoint.transform.position;
                return true;
            }

            pos = Vector3.zero;
            return false;
        }

        private void UpdateInfo()
        {
            if (_playerRigidbody != null)
            {
                // Speed in m/s times 3.6 gives km/h, so 10 m/s reads 36. A height below zero reads
                // 0.
                PlayerVelocity =
                    _playerRigidbody.velocity.magnitude * 3.6f;
                PlayerHeight = _playerRigidbody.position.y > 0
                    ? _playerRigidbody.position.y
                    : 0;
                // Called from FixedUpdate, where Time.deltaTime is the fixed step, and once from
                // Start.
                BatteryLevel -= BatteryDrainRate * Time.deltaTime;
            }
        }

        private void OnPlayerPass(int index, float angle)
        {
            // PassManager reports gates only in order, so gate 0 always starts the lap. With a
            // single gate the lap never finishes, because this branch returns first.
            if (index == 0)
            {
                _isStarted = true;
                _startTime = Time.time;
                return;
            }

            // The last gate ends the lap: a lap started at 12.0 s and finished at 47.5 s gives
            // 35.5 s.
            if (index == _passManager.passPoints.Count - 1)
            {
                var newTime = Time.time - _startTime;
                // Online, the score returned by the server becomes the best time. Offline, the lap
                // replaces the cached best only when it is strictly faster.
                if (this.GameManager.useNetwork)
                {
                    Singleton<UserCenter>.Instance.UpdateScore(GameManager.GetCurrentMapId(), newTime,
                        data =>
                        {
                            SetOptimalTime(data.score);
                            onUploadScore?.Invoke();
                        }
                        , onUploadScoreErr);
                }
                else
                {
                    CacheManager.TryOptimalTime(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                        GameManager.droneType.ToString()
                        , out var cacheTime);
                    if (newTime < cacheTime)
                    {
                        SetOptimalTime(newTime);
                    }
                }

                SetLastTime(newTime);
                SetCurrentTime(0);
                _isStarted = false;
                // Resetting the gates lets the next lap start from gate 0 without a restart.
                _passManager.OnReset();
            }
        }

        private void SetOptimalTime(float time)
        {
            // Offline best times are written straight to the cache, so Awake can reload them in a
            // later session.
            if (!this.GameManager.useNetwork)
            {
                CacheManager.SetOptimalTime(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name
                    , GameManager.droneType.ToString(), time);
            }

            OptimalTime = time;
            onOptimalTimeChange?.Invoke(time);
        }

        private void SetLastTime(float time)
        {
            LastTime = time;
            onLastTimeChange?.Invoke(time);
        }

        private void SetCurrentTime(float time)
        {
            CurrentTime = time;
            onCurrentTimeChange?.Invoke(CurrentTime);
        }

        private void Update()
        {
            UpdateCurrTime();
        }

        private void UpdateCurrTime()
        {
            // The running timer updates only in speed flights, between gate 0 and the last gate.
            if (GameManager.flightStyle != FlightStyle.Speed || !_isStarted)
                return;
            SetCurrentTime(Time.time - _startTime);
        }

        private void FixedUpdate()
        {
            UpdateInfo();
        }

        /// <summary>
        /// Also invoked through GameManager.onRestart. Clears the timer and gates, puts the drone
        /// back on the start pose with zero velocity, disarms it by drone type and resets the
        /// camera. It then broadcasts Restart so tasks that listen to operations can react.
        /// </summary>
        public void OnRestart()
        {
            SetCurrentTime(0);
            _isStarted = false;
            _passManager.OnReset();
            Player.transform.position = _startPos.transform.position;
            Player.transform.rotation = _startPos.transform.rotation;
            _playerRigidbody.velocity = Vector3.zero;
            _playerRigidbody.angularVelocity = Vector3.zero;
            if (GameManager.JudgeDroneTypeIsGeneral())
            {
                _droneController.IsMotorOn = false;
                _droneController.ResetPos();
            }
            else
            {
                _yeDronePhysics.armed = false;
                _yeDronePhysics.ResetInternals();
            }

            DroneCamera.OnReset();
            GameManager.onOperationAction?.Invoke(Operation.Restart);
        }
    }
}
