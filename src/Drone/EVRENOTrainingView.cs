/*
 * Runs the heads-up display of the drone training scene. Each LateUpdate it copies the physical
 * stick axes onto the on-screen joysticks, and each Update it redraws the flight data and error
 * readouts. It also connects the wind, motor, BVLOS, camera-tilt and navigation controls to
 * components on TrainingController.player. Start must run first, because it finds the input
 * controllers and records the drone's starting stability, which the BVLOS toggle later restores.
 * Task rows are ticked through the Index setter, and when the last task is completed the finished
 * panel appears and game time pauses.
 */
using System.Collections.Generic;
using DG.Tweening;
using InControl;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Drone
{
    public class EVRENOTrainingView : UIView
    {
        /// <summary>
        /// Hold the latest left and right stick axes read from the device, just before they are
        /// passed to the on-screen joysticks.
        /// </summary>
        private Vector2 _leftMove = Vector2.zero;
        private Vector2 _rightMove = Vector2.zero;
        private const float AleftBorder = 20f;
        private bool _isShowHLine;

        /// <summary>
        /// Stability restored when BVLOS is switched off; Start replaces any Inspector value with
        /// the drone's stability at startup.
        /// </summary>
        public float startStability;

        private CameraInputController _cameraInput;
        private DeviceInputController _deviceInput;
        private ExaminationManager _taskManager;

        /// <summary>
        /// 左摇杆
        /// </summary>
        public Joystick leftJoystick;

        /// <summary>
        /// 右摇杆
        /// </summary>
        public Joystick rightJoystick;

        public BackAlertView backAlertView;
        public AlertPointView alertPointView;
        
        [Header("Infos")] public Text batteryLevelLabel;
        public Text heightLabel;
        public Text velocityLabel;
        public Text modelLabel;
        public HorizontalLine hLine;

        [Header("Bottom")] public Button backBtn;

        [Header("Animation")] public RectTransform fpsTrans;
        public RectTransform bottomTrans;
        public CanvasGroup canvasGroup;

        [Header("CameraAngle")] public Slider topSlider;
        public Slider bottomSlider;
        public Slider slider;
        public Text valueLabel;

        [Header("Task")] public RectTransform taskContainer;
        public TaskItem taskItemPrefab;
        public Text descriptionLabel;

        [Header("Finished")] public GameObject finished;
        public Button restartBtn;
        public Button exitBtn;
        public CustomButton bvlosBtn;
        /// <summary>
        /// Stability given to the drone while the BVLOS toggle is on.
        /// </summary>
        public float bvlosStability = 0.5f;

        [Header("Evaluate")] public Text heightErrorLabel;
        public Text horizontalErrorLabel;
        public Text angleErrorLabel;
        public Text speedErrorLabel;
        public GameObject errorPanel;

        [Header("Wind")] public List<CustomButton> windBtnList;
        public List<Toggle> windToggleList;

        public CustomButton motorOnBtn;

        /// <summary>
        /// Task rows in task order; the Index setter relies on row i matching task i.
        /// </summary>
        private List<TaskItem> _items = new List<TaskItem>();

        private GameManager GameManager => GameManager.Instance;

        private EVRENOTrainingController TrainingController => EVRENOTrainingController.Instance;
        

        /// <summary>
        /// Marks each row up to and including the given position as finished and clears the rest.
        /// For example, 2 with five rows ticks rows 0 to 2 and clears rows 3 and 4, and -1 clears
        /// all of them.
        /// </summary>
        public int Index
        {
            set
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    _items[i].IsFinished = i <= value;
                }
            }
        }

        /// <summary>
        /// 云台角度
        /// </summary>
        public float CameraAngle
        {
            // Positive angles fill the top slider and negative angles fill the bottom slider with
            // their magnitude, so at most one of the two bars is non-zero.
            set
            {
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

                // Set without notify, so showing the angle doesn't call OnCmaAngleInput and tilt
                // the camera again.
                slider.SetValueWithoutNotify(value);
                // The label shows the rounded angle with its sign flipped: 12.6 reads "-13" and
                // -30 reads "30".
                valueLabel.text = $"{-Mathf.RoundToInt(value)}";
            }
        }

        protected override void Start()
        {
            base.Start();
            // When the wind controller reports an angle index, the toggle at that list position is
            // switched on; the other toggles are not changed here.
            MonoSingleton<EVRENOWindController>.Instance.OnWindAngleChanged.AddListener(index =>
            {
                windToggleList.ForEach(tog =>
                {
                    Debug.LogWarning(index);
                    if (windToggleList.IndexOf(tog) == index)
                    {
                        tog.isOn = true;
                        Debug.LogWarning(tog.isOn + tog.gameObject.name);
                    }
                });
            });
            windBtnList.ForEach(v =>
            {
                // Turning a wind button on locks it, sets the wind level to its list index, then
                // re-enables every other button that is still on and invokes its click, so the
                // earlier choice gets a click of its own.
                v.onChangeValueEvent.AddListener((isOn) =>
                {
                    if (isOn)
                    {
                        v.interactable = false;
                        MonoSingleton<EVRENOWindController>.Instance.WindLevel = windBtnList.IndexOf(v);
                        windBtnList.ForEach(btn =>
                        {
                            Debug.LogWarning(btn.gameObject.name + btn.isOn);
                            if (btn != v && btn.isOn)
                            {
                                btn.interactable = true;
                              btn.GetComponent<Button>().onClick.Invoke();
                            }
                        });
                    }
                });
            });
            _deviceInput = FindFirstObjectByType<DeviceInputController>();
            _cameraInput = FindFirstObjectByType<CameraInputController>();
            _isShowHLine = CacheManager.GetHLineDisplay();
            // While BVLOS is on, the drone drifts and uses bvlosStability; switching it off
            // restores startStability.
            bvlosBtn.onChangeValueEvent.AddListener(v =>
            {
                TrainingController.player.GetComponent<DroneController>().isDrifting = v;
                TrainingController.player.GetComponent<DroneController>().stability = v ? bvlosStability : startStability;
            });
            // Read inside Start, before any toggle can fire, so the baseline is the drone's own
            // setting and not a BVLOS value.
            startStability = TrainingController.player.GetComponent<DroneController>().stability;
            restartBtn.onClick.AddListener(OnRestart);
            exitBtn.onClick.AddListener(OnBack);
            backBtn.onClick.AddListener(OnBack);
            slider.onValueChanged.AddListener(OnCmaAngleInput);
            // The motor button is inverted: its on state means the motor is off.
            motorOnBtn.onChangeValueEvent.AddListener(v =>
            {
                TrainingController.player.GetComponent<DroneInputController>().IsMotorOn = !v;
            });
            // Keeps the button in step when the motor changes elsewhere. If the motor state v
            // differs from the inverted button state, a click flips the button. For example, the
            // motor starting (v true) while the button is on gives false != true, which triggers a
            // click.
            TrainingController.player.GetComponent<DroneInputController>().motorChangeEvent.AddListener(v =>
            {
                if ((!motorOnBtn.isOn) != v)
                {
                    motorOnBtn.GetComponent<Button>().onClick.Invoke();
                }
            });
            // Fills the readouts once so they aren't blank before the first Update, then slides
            // the panels in.
            UpdateInfo();
            Show(true);
        }

        protected override void OnDestroy()
        {
            GameManager.onConfigSave -= SetupConfig;
        }

        private void SetupConfig()
        {
            _isShowHLine = CacheManager.GetHLineDisplay();
        }

        public void OnRestart()
        {
            TrainingController.OnRestart(true);
        }

        /// <summary>
        /// Builds one row per examination task and labels it with its 1-based number, so the first
        /// task reads "1." followed by its title.
        /// </summary>
        private void CreateItems()
        {
            for (int i = 0; i < _taskManager.Tasks.Length; i++)
            {
                SubExamination subExamination = _taskManager.Tasks[i];
                TaskItem item = Instantiate(taskItemPrefab, taskContainer).GetComponent<TaskItem>();
                item.label.text = $"{i + 1}.{subExamination.Title}";
                _items.Add(item);
            }
        }

        private void OnTaskCompleted(SubExamination subExamination)
        {
            UpdateTaskState();
        }

        /// <summary>
        /// Ticks rows up to the current task. The finished panel is shown only when the current
        /// task is the last one and is completed, and in that case game time is paused through
        /// TimeScaleManager.
        /// </summary>
        private void UpdateTaskState()
        {
            Index = _taskManager.CurrIndex;
            bool isFinished = _taskManager.CurrIndex == _taskManager.Tasks.Length - 1 && _taskManager.CurrTask.IsCompleted;
            finished.SetActive(isFinished);
            if (isFinished)
            {
                TimeScaleManager.Instance.RequestPause("");
            }
        }

        /// <summary>
        /// Passes the difference between the slider value and the camera's current offset to
        /// TiltInput; a slider at 30 with an offset of 10 sends 20.
        /// </summary>
        private void OnCmaAngleInput(float value)
        {
            float newValue = value - _cameraInput.DroneCamera.CmaOffset;
            _cameraInput.TiltInput(newValue);
        }

        /// <summary>
        /// Both the exit and back buttons open backAlertView and don't leave directly.
        /// </summary>
        private void OnBack()
        {
            backAlertView.Show();
        }

        /// <summary>
        /// Copies the device's current stick axes onto the on-screen joystick handles each frame.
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

        /// <summary>
        /// Returns early when there is no training controller instance. Otherwise it redraws the
        /// camera angle, the battery rounded up (47.2 shows "48"), height and velocity to one
        /// decimal, and the four errors to one decimal.
        /// </summary>
        private void UpdateInfo()
        {
            if (TrainingController == null)
            {
                return;
            }
            CameraAngle = _cameraInput.DroneCamera.CmaOffset;
            batteryLevelLabel.text = Mathf.CeilToInt(TrainingController.BatteryLevel).ToString();
            heightLabel.text = TrainingController.PlayerHeight.ToString("0.0");
            velocityLabel.text = TrainingController.PlayerVelocity.ToString("0.0");
            heightErrorLabel.text = TrainingController.errorHeight.ToString("0.0");
            horizontalErrorLabel.text = TrainingController.errorHorizontal.ToString("0.0");
            speedErrorLabel.text = TrainingController.errorSpeed.ToString("0.0");
            angleErrorLabel.text = TrainingController.errorAngle.ToString("0.0");
        }

        private void Update()
        {
            // The K key restarts the training from the keyboard.
            if (Input.GetKeyDown(KeyCode.K))
            {
                OnRestart();
            }
            
            UpdateInfo();
        }

        /// <summary>
        /// Moves are relative to the panels' current positions. Showing shifts the side panel 400
        /// left and the bottom panel 200 up over 0.5 s and fades in; hiding reverses this. Show and
        /// hide must therefore alternate for the panels to come back to the same place. Because
        /// Start calls Show(true), the scene layout is the hidden pose.
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            IsShow = isShow;

            var offset = 400;
            var offsetY = 200;
            var delay = 0.5f;
            if (isShow)
            {
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x - offset, delay);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y + offsetY, delay);
                canvasGroup.DOFade(1, delay);
            }
            else
            {
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x + offset, delay);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y - offsetY, delay);
                canvasGroup.DOFade(0, delay);
            }
        }
    }
}
