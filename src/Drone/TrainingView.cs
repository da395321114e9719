/*
 * Drives the in-flight training HUD. Start finds the task, input and camera controllers in the
 * scene, builds one list row per task, then restarts the run. From then on, each frame refreshes
 * the readouts, the horizon line and the camera-angle sliders, and points a marker at the current
 * pass point. Task completion events and restarts move the highlighted row and show the finished
 * panel after the last task. The exit button advances trainingSceneIndex from 0 to 1 to 2, loading
 * the matching scene, and past that opens the back alert.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class TrainingView : UIView
    {
        private Vector2 _leftMove = Vector2.zero; // 用于存储左摇杆的偏移量
        private Vector2 _rightMove = Vector2.zero; // 用于存储右摇杆的偏移量

        /// <summary>
        /// Rows are kept in task order, so row i stands for task i; the Index setter relies on
        /// this.
        /// </summary>
        private List<TaskItem> _items = new List<TaskItem>();

        public int textMinSize = 26;
        public int textMaxSize = 40;
        public Color notPassColor = Color.gray;
        public Color passColor = Color.white;

        public int Index
        {
            set
            {
                // Rows up to and including value count as passed, and only the row at value is
                // enlarged. With value 2 and four rows, rows 0 to 2 are finished and white, row 2
                // uses textMaxSize, and row 3 stays gray; a negative value marks none passed.
                for (int i = 0; i < _items.Count; i++)
                {
                    var item = _items[i];

                    item.IsFinished = i <= value;

                    if (i == value)
                        item.SetTextSize(textMaxSize);
                    else
                        item.SetTextSize(textMinSize);

                    if (i <= value)
                        item.SetTextColor(passColor);
                    else
                        item.SetTextColor(notPassColor);
                }
            }
        }

        public float CameraAngle
        {
            set
            {
                // Splits the signed angle over two one-sided sliders: 15 gives top 15 and bottom
                // 0, and -10 gives top 0 and bottom 10.
                if (value > 0)
                {
                    topSlider.value = value;
                    bottomSlider.value = 0;
                }
                else if (value < 0)
                {
                    topSlider.value = 0;
                    bottomSlider.value = -value;
                }
                else
                {
                    topSlider.value = 0;
                    bottomSlider.value = 0;
                }
                // Set without notify so onValueChanged, which is wired to OnCmaAngleInput, does
                // not feed this per-frame display update back into the camera tilt.
                slider.SetValueWithoutNotify(value);
                // The label shows the angle negated and rounded, so 15.4 reads "-15".
                valueLabel.text = $"{-Mathf.RoundToInt(value)}";
            }
        }

        /// <summary>
        /// Margin, in the view's local units, kept between the alert marker and each edge of the
        /// view.
        /// </summary>
        private const float AleftBorder = 20;

        /// <summary>
        /// Read from CacheManager at Start and refreshed whenever GameManager saves its config.
        /// </summary>
        private bool _isShowHLine = false;

        private CameraInputController _cameraInput;
        private DeviceInputController _deviceInput;

        private TaskManager _taskManager;

        public Joystick leftJoystick;
        public Joystick rightJoystick;

        public BackAlertView backAlertView;
        public AlertPointView alertPointView;

        [Header("Infos")]
        public Text batteryLevelLabel;
        public Text heightLabel;
        public Text velocityLabel;
        public Text modelLabel;

        public HorizontalLine hLine;

        [Header("Bottom")]
        public Button backBtn;

        [Header("Animation")]
        public RectTransform fpsTrans;
        public RectTransform bottomTrans;
        public CanvasGroup canvasGroup;

        [Header("CameraAngle")]
        public Slider topSlider;
        public Slider bottomSlider;
        public Slider slider;
        public Text valueLabel;

        [Header("Task")]
        public RectTransform taskContainer;
        public TaskItem taskItemPrefab;
        public Text descriptionLabel;

        [Header("Finished")]
        public GameObject finished;
        public Button restartBtn;
        public Button exitBtn;

        public LoadingView loadingView;
        /// <summary>
        /// Maps a trainingSceneIndex to a scene name; LoadTrainingScene takes the first match.
        /// </summary>
        public List<DataPair<int, string>> loadSceneNameList = new List<DataPair<int, string>>();

        /// <summary>
        /// Both properties look up the singleton on every access rather than caching it.
        /// </summary>
        private GameManager GameManager
        {
            get
            {
                return MonoSingleton<GameManager>.Instance;
            }
        }

        private TrainingController TrainingController
        {
            get
            {
                return MonoSingleton<TrainingController>.Instance;
            }
        }

        private void LoadTrainingScene(int trainingSceneIndex)
        {
            // 从名单里查同场景名
            var item = loadSceneNameList.Find(v => v.Value1 == trainingSceneIndex);
            // A missing entry or an empty name logs an error and leaves the current scene in
            // place.
            if (item == null || string.IsNullOrEmpty(item.Value2))
            {
                Debug.LogError($"[TrainingView] loadSceneNameList 中找不到 trainingSceneIndex={trainingSceneIndex} 对应的场景名，转场中止。");
                return;
            }
            SceneLoader.Load(item.Value2, loadingView, 0);
        }

        protected override void Start()
        {
            base.Start();

            // Subscribed here and removed in OnDestroy, so config saves after this view is gone
            // are not delivered to it.
            GameManager.onConfigSave += SetupConfig;

            // The task manager and input controllers are used below without null checks, so each
            // must exist in the scene before Start runs.
            _taskManager = FindFirstObjectByType<TaskManager>();
            _taskManager.onTaskCompleted += OnTaskCompleted;

            _deviceInput = FindFirstObjectByType<DeviceInputController>();
            _cameraInput = FindFirstObjectByType<CameraInputController>();

            _isShowHLine = CacheManager.GetHLineDisplay();

            restartBtn.onClick.AddListener(OnRestart);
            // Shows the exit label while trainingSceneIndex is above 1, and the next-level label
            // otherwise.
            exitBtn.GetComponentInChildren<Text>().text = MonoSingleton<GameManager>.Instance.trainingSceneIndex > 1 ? LocalizationManager.GetTranslation("退出") : LocalizationManager.GetTranslation("下一关");
            exitBtn.onClick.AddListener(() => {
                // Index 0 moves to 1 and index 1 moves to 2, each loading the matching scene; from
                // 2 on, the button opens the back alert instead.
                if (MonoSingleton<GameManager>.Instance.trainingSceneIndex == 0)
                {
                    MonoSingleton<GameManager>.Instance.trainingSceneIndex = 1;
                    LoadTrainingScene(MonoSingleton<GameManager>.Instance.trainingSceneIndex);
                    return;
                }
                if (MonoSingleton<GameManager>.Instance.trainingSceneIndex == 1)
                {
                    MonoSingleton<GameManager>.Instance.trainingSceneIndex = 2;
                    LoadTrainingScene(MonoSingleton<GameManager>.Instance.trainingSceneIndex);
                    return;
                }
                backAlertView.OnBack();
            });
            backBtn.onClick.AddListener(OnBack);
            slider.onValueChanged.AddListener(OnCmaAngleInput);

            UpdateInfo();

            // Rows must exist before OnRestart, since UpdateTaskState sets Index, which walks the
            // rows.
            CreateItems();

            Show(true);

            OnRestart();
        }

        protected override void OnDestroy()
        {
            GameManager.onConfigSave -= SetupConfig;
        }

        private void SetupConfig()
        {
            _isShowHLine = CacheManager.GetHLineDisplay();
        }

        /// <summary>
        /// Also reached from the restart button and the K key. Resets the run through
        /// TrainingController, then refreshes the task rows and panels.
        /// </summary>
        public void OnRestart()
        {
            TrainingController.OnRestart(true);
            UpdateTaskState();
        }

        private void CreateItems()
        {
            for (int i = 0; i < _taskManager.Tasks.Length; i++)
            {
                var task = _taskManager.Tasks[i];
                var item = Instantiate(taskItemPrefab, taskContainer).GetComponent<TaskItem>();
                // Rows are numbered from 1, so the first task shows as "1." followed by its title.
                item.label.text = $"{i + 1}.{task.Title}";
                _items.Add(item);
            }
        }

        private void OnTaskCompleted(SubTask subTask)
        {
            UpdateTaskState();
        }

        private void UpdateTaskState()
        {
            Index = _taskManager.CurrIndex;

            descriptionLabel.text = _taskManager.CurrTask.Description;

            // The distance marker is shown only while the current task is a PassTask.
            alertPointView.gameObject.SetActive(_taskManager.CurrTask is PassTask);

            // Finished only when the current task is the last one and is completed; with five
            // tasks, CurrIndex 4 plus a completed task shows the panel.
            var fin = _taskManager.CurrIndex == _taskManager.Tasks.Length - 1 &&  _taskManager.CurrTask.IsCompleted;

            exitBtn.GetComponentInChildren<Text>().text = MonoSingleton<GameManager>.Instance.trainingSceneIndex > 1 ? LocalizationManager.GetTranslation("退出") : LocalizationManager.GetTranslation("下一关");
            finished.SetActive(fin);
        }

        private void OnCmaAngleInput(float value)
        {
            // The slider gives an absolute angle but TiltInput takes a change, so the current
            // offset is subtracted: offset 10 and slider 25 tilt by 15.
            var diff = value - _cameraInput.DroneCamera.CmaOffset;
            _cameraInput.TiltInput(diff);
        }


        private void OnBack()
        {
            backAlertView.Show();
        }

        /// <summary>
        /// Runs after Update, so the on-screen sticks mirror this frame's device axes.
        /// </summary>
        private void LateUpdate()
        {
            _leftMove.x = _deviceInput.LeftJoystickX;
            _leftMove.y = _deviceInput.LeftJoystickY;

            _rightMove.x = _deviceInput.RightJoystickX;
            _rightMove.y = _deviceInput.RightJoystickY;

            leftJoystick.MoveJoystickHandle(_leftMove);
            rightJoystick.MoveJoystickHandle(_rightMove);
        }

        private void UpdateInfo()
        {
            // Hidden first so it shows only while the setting is on, the drone type is not general
            // and the camera is in first person.
            hLine.Hide();
            if (_isShowHLine && !GameManager.JudgeDroneTypeIsGeneral() && _cameraInput.DroneCamera.cameraMode == DroneCameraMode.FirstPerson)
            {
                hLine.Show();
            }

            if (TrainingController == null)
                return;

            CameraAngle = _cameraInput.DroneCamera.CmaOffset;

            // Battery rounds up while height and velocity round down, so a battery of 12.1 shows
            // 13 and a height of 3.9 shows 3.
            batteryLevelLabel.text = Mathf.CeilToInt(TrainingController.BatteryLevel).ToString();
            heightLabel.text = Mathf.FloorToInt(TrainingController.PlayerHeight).ToString();
            velocityLabel.text = Mathf.FloorToInt(TrainingController.PlayerVelocity).ToString();
            // With no current drone, the model label is cleared and the method stops before the
            // horizon update.
            modelLabel.text = TrainingController.CurrentYeDrone == null ? null : TrainingController.CurrentYeDrone.flightConfig.ToString();
            if (TrainingController.CurrentYeDrone == null)
                return;
            // Roll comes from the drone's z Euler angle, while pitch uses the x angle together
            // with its up vector.
            hLine.UpdateRollAngle(TrainingController.CurrentYeDrone.transform.eulerAngles.z);
            hLine.UpdatePitchAngle(TrainingController.CurrentYeDrone.transform.eulerAngles.x, TrainingController.CurrentYeDrone.transform.up);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.K))
            {
                OnRestart();
            }
            UpdateInfo();
            UpdateAlertPos();
        }

        private void UpdateAlertPos()
        {
            if (!(_taskManager.CurrTask is PassTask))
                return;

            if (!TrainingController.TryGetCurrPassPosition(out var passPoint))
                return;

            var camera = Camera.main;

            var distance = Vector3.Distance(passPoint, camera.transform.position);
            alertPointView.label.text = $"{Mathf.RoundToInt(distance)}";

            var screenPoint = camera.WorldToScreenPoint(passPoint);
            var point = rectTrans.InverseTransformPoint(screenPoint);

            Vector2 halfSizeDelta = rectTrans.rect.size * 0.5f;

            // A negative z marks a pass point behind the camera, where projected x comes out
            // mirrored, so the marker is pinned to the side opposite its x sign.
            if (point.z < 0)
            {
                point.x = point.x > 0 ? -halfSizeDelta.x : halfSizeDelta.x;
            }

            // Keeps the marker inside the view less the border: with a rect 1920 wide, x is
            // clamped to [-940, 940].
            point.x = Mathf.Clamp(point.x, AleftBorder - halfSizeDelta.x, halfSizeDelta.x - AleftBorder);
            point.y = Mathf.Clamp(point.y, AleftBorder - halfSizeDelta.y, halfSizeDelta.y - AleftBorder);

            alertPointView.rectTrans.anchoredPosition = point;
        }

        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            IsShow = isShow;

            // Offsets are applied relative to the current positions, so showing twice in a row
            // shifts the panels twice.
            int leftMove = 400;
            int bottomMove = 200;
            float duration = 0.5f;

            if (isShow)
            {
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x - leftMove, duration);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y + bottomMove, duration);
                canvasGroup.DOFade(1, duration);
            }
            else
            {
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x + leftMove, duration);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y - bottomMove, duration);
                canvasGroup.DOFade(0, duration);
            }
        }
    }
}
