/*
 * Drives the heads-up display for a multi-step flight examination. Start subscribes to the
 * examination manager, wind controller, drone motor and config events, then builds one task row
 * per task. Each completed or failed task records an attempt holding a screenshot and its score
 * and error tables. When the manager's currentTaskFail count reaches zero or below, or all tasks
 * complete, ShowResultUI turns the attempts into result items paired with replay records and shows
 * them. Update and LateUpdate refresh readouts and mirror device sticks every frame, while restart
 * and destroy free the stored screenshots.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Drone;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class EVRENOExaminationView : UIView
    {
        /// <summary>
        /// Filled from index 0 up to 2 with screenshotCapture textures when the examination ends,
        /// so it is expected to hold at least three images.
        /// </summary>
        public List<RawImage> captureRawList = new List<RawImage>();
        /// <summary>
        /// Indexed by the position of the newest capture in UpdateTaskState, in step with
        /// captureToggleList.
        /// </summary>
        public List<Text> ErrvLabelList = new List<Text>();

        /// <summary>
        /// The toggle at the newest capture's position is switched on once the last task completes.
        /// </summary>
        public List<Toggle> captureToggleList = new List<Toggle>();

        public Joystick leftJoystick;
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
        public Text taskCountLabel;
        public Text taskTimerLabel;

        [Header("Finished")]
        public GameObject finished;

        public Text finishedLabel;
        public Button restartBtn;
        public Button exitBtn;


        [Header("Requirements")] public Text heightErrorLabel;

        public Text horizontalErrorLabel;
        public Text angleErrorLabel;
        public Text speedErrorLabel;
        public Text flyModelLabel;
        public Text subjectLabel;
        public GameObject errorPanel;

        [Header("FailUI")] public GameObject failUI;
        public Text failLabel;

        public ScreenshotCapture screenshotCapture;
        /// <summary>
        /// Holds only the text of the most recent Error-type alert; other alert types leave it
        /// unchanged.
        /// </summary>
        public string currentErrData;

        public CustomButton motorOnBtn;

        /// <summary>
        /// A button's position in this list becomes the wind controller's WindLevel when it is
        /// turned on.
        /// </summary>
        [Header("Wind")] public List<CustomButton> windBtnList;

        /// <summary>
        /// Matched by position against the index reported by OnWindAngleChanged.
        /// </summary>
        public List<Toggle> windToggleList;

        public UIFlightDataView flightDataView;

        public UIFlightReplayView replayView;

        private GameManager GameManager => MonoSingleton<GameManager>.Instance;

        private EVRENOExaminationController TrainingController =>
            MonoSingleton<EVRENOExaminationController>.Instance;

        /// <summary>
        /// One row per entry in _taskManager.Tasks, in the same order, created once by CreateItems.
        /// </summary>
        private List<TaskItem> _items = new List<TaskItem>();
        private CameraInputController _cameraInput;
        private DeviceInputController _deviceInput;
        /// <summary>
        /// Whatever is assigned in the Inspector is replaced in Start by the first
        /// ExaminationManager found in the scene.
        /// </summary>
        [SerializeField] private ExaminationManager _taskManager;
        private bool _isShowHLine;
        private Vector2 _leftMove = Vector2.zero;
        private Vector2 _rightMove = Vector2.zero;
        private const float AleftBorder = 20;
        
        /// <summary>
        /// One entry per RecordAttempt call whose task had a score manager, in call order; this
        /// view owns the stored textures and destroys them on restart and destroy.
        /// </summary>
        private List<AttemptData> attemptList = new List<AttemptData>();

        private class AttemptData
        {
            public SubExamination task;
            public Texture2D capture;
            public bool isPassed;

            // 对应 ScoreItemUIData
            public Dictionary<ScoreItem, float> scores;
            public Dictionary<ScoreItem, float> maxErrors;
            public Dictionary<ScoreItem, float> avgErrors;
        }

        /// <summary>
        /// Write-only; marks every row up to and including value as finished, e.g. value 1 with
        /// four rows finishes rows 0 and 1 and clears rows 2 and 3.
        /// </summary>
        public int Index
        {
            set
            {
                for (var i = 0; i < _items.Count; i++)
                {
                    _items[i].IsFinished = i <= value;
                }
            }
        }

        /// <summary>
        /// A positive angle fills the top slider, a negative one fills the bottom slider with its
        /// magnitude, and zero empties both; e.g. -15 gives top 0, bottom 15 and label "15", while
        /// 20 gives label "-20".
        /// </summary>
        public float CameraAngle
        {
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

                // SetValueWithoutNotify keeps this update from firing onValueChanged, so
                // OnCmaAngleInput does not send the tilt back to the camera.
                slider.SetValueWithoutNotify(value);
                valueLabel.text = $"{-(Mathf.RoundToInt(value))}";
            }
        }

        protected override void Start()
        {
            base.Start();
            var windController = MonoSingleton<EVRENOWindController>.Instance;
            // Only the toggle at the reported position is turned on; an index outside the list
            // matches none.
            windController.OnWindAngleChanged.AddListener(index =>
            {
                windToggleList.ForEach(tog =>
                {
                    if (windToggleList.IndexOf(tog) == index)
                    {
                        tog.isOn = true;
                    }
                });
            });
            // Wind buttons act as an exclusive set: the newly turned-on button is locked and sets
            // the wind level, and every other button still on is unlocked and clicked through its
            // own Button.
            windBtnList.ForEach(v =>
            {
                v.onChangeValueEvent.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        v.interactable = false;
                        MonoSingleton<EVRENOWindController>.Instance.WindLevel = windBtnList.IndexOf(v);
                        windBtnList.ForEach(btn =>
                        {
                            if (btn != v && btn.isOn)
                            {
                                btn.interactable = true;
                                btn.GetComponent<Button>().onClick.Invoke();
                            }
                        });
                    }
                });
            });


            GameManager.onConfigSave += SetupConfig;
            GameManager.onAlertInfo += ShowInfo;

            // Must run before the listeners below are added, since they attach to this instance.
            _taskManager = FindFirstObjectByType<ExaminationManager>();

            _taskManager.onTaskCompleted.AddListener(OnTaskCompleted);
            _taskManager.onTaskFail.AddListener(OnTaskFail);
            _taskManager.onFirstTaskStarted.AddListener(UpdateInfo);
            _taskManager.onTaskStarted.AddListener((v) =>
            {
                UpdateInfo();
            });
            _taskManager.onAllTaskCompleted.AddListener(OnAllTasksCompleted);
            _deviceInput = FindFirstObjectByType<DeviceInputController>();
            _cameraInput = FindFirstObjectByType<CameraInputController>();

            _isShowHLine = CacheManager.GetHLineDisplay();

            // Starts as the fail limit and is replaced with currentTaskFail + 1 when the first
            // task starts.
            taskCountLabel.text = _taskManager.taskFailLimit.ToString();

            restartBtn.onClick.AddListener(OnRestart);
            exitBtn.onClick.AddListener(OnBack);

            backBtn.onClick.AddListener(backAlertView.Show);
            slider.onValueChanged.AddListener(OnCmaAngleInput);
            UpdateInfo();
            // 将任务 item 物体创建出来
            CreateItems();
            // 更新任务状态
            UpdateTaskState();

            // 显示fps和底部ui
            Show();
            // Added after the UpdateInfo listener, so it runs second when the first task starts.
            _taskManager.onFirstTaskStarted.AddListener(() =>
            {
                taskCountLabel.text = (_taskManager.currentTaskFail + 1).ToString();
            });
            // The button's on state is inverted: on means the motor is off.
            motorOnBtn.onChangeValueEvent.AddListener(v =>
            {
                TrainingController.player.GetComponent<DroneInputController>().IsMotorOn = !v;
            });
            // Clicks the button only when its inverted state disagrees with the drone, e.g. v true
            // while isOn is true, so matching states cause no click.
            TrainingController.player.GetComponent<DroneInputController>().motorChangeEvent.AddListener(v =>
            {
                if (!motorOnBtn.isOn != v)
                {
                    motorOnBtn.GetComponent<Button>().onClick.Invoke();
                }
            });
            
        }

        /// <summary>
        /// Records the pass before UpdateTaskState so the attempt exists before the last-task
        /// capture logic runs.
        /// </summary>
        private void OnTaskCompleted(SubExamination task)
        {
            RecordAttempt(task,  true);
            UpdateTaskState();
        }

        /// <summary>
        /// UpdateInfo runs first so the requirement labels reflect the manager state after the
        /// failure was counted.
        /// </summary>
        private void OnTaskFail(SubExamination task)
        {
            
            UpdateInfo();
            RecordAttempt(task,  false);
            if (_taskManager.currentTaskFail <= 0)
            {
               
                // Copies exactly the first three captures into the result images.
                for (int i = 0; i < 3; i++)
                {
                    captureRawList[i].texture = screenshotCapture.captureTextureList[i];
                }
                // Each alert type is sent once with an empty text.
                GameManager.onAlertInfo?.Invoke("", AlertInfoType.Error);
                GameManager.onAlertInfo?.Invoke("", AlertInfoType.Warning);
                GameManager.onAlertInfo?.Invoke("", AlertInfoType.General);
                failLabel.text = LocalizationManager.GetTranslation("考核次数不足 此次考核不及格");
                
                ShowResultUI(false);
                // OnRestart undoes this pause with ForceResumeAll; the pass path requests no
                // pause.
                MonoSingleton<TimeScaleManager>.Instance.RequestPause("");
            }
            
        }

        private void OnAllTasksCompleted()
        {
            // A segmented pass may hold fewer than three captures, so only those are shown.
            for (int i = 0; i < 3 && i < screenshotCapture.captureTextureList.Count; i++)
            {
                captureRawList[i].texture = screenshotCapture.captureTextureList[i];
            }
            failLabel.text = LocalizationManager.GetTranslation("考核通过");
            ShowResultUI(true);
        }

        /// <summary>
        /// The screenshot is taken at the moment of pass or fail, before the score check.
        /// </summary>
        private void RecordAttempt(SubExamination task, bool passed)
        {
            // 截图
            Texture2D capture = null;

            capture = screenshotCapture.CaptureScreenshot();
            
            // 获取评分和误差
            var scoreManager = task.TaskScoreManager;
            // A task without a score manager adds no attempt, so it will have no row in the
            // results.
            if (scoreManager == null) return;
            var scores = scoreManager.GetAllScores();
            var maxErrors = scoreManager.GetMaxErrors();
            var avgErrors = scoreManager.GetAvgErrors();

            attemptList.Add(new AttemptData
            {
                task = task,
                capture = capture,
                isPassed = passed,
                scores = scores,
                maxErrors = maxErrors,
                avgErrors = avgErrors
            });
        }

        /// <summary>
        /// Builds one result item per attempt with a task, each with five score rows in a fixed
        /// order: Height, Horizontal, Course, Speed, Time.
        /// </summary>
        private void ShowResultUI(bool isPass)
        {
            var list = new List<UIFlightDataView.ItemData>();
            
            var records = TrainingController != null ? TrainingController.ReplayRecords : null;
            int recordIndex = 0;
            
            for (int i = 0; i < attemptList.Count; i++)
            {
                var a = attemptList[i];

                // 跳过无效 task
                if (a.task == null) continue;

                var items = new ScoreItem[] {
                    ScoreItem.Height,
                    ScoreItem.Horizontal,
                    ScoreItem.Course,
                    ScoreItem.Speed,
                    ScoreItem.Time
                };

                var itemsData = new List<ScoreItemUIData>();
                foreach (var it in items)
                {
                    // A missing score shows as 0 with no errors; Time never carries errors. E.g.
                    // scores holding only Height 80 with max error 1.2 gives a Height row of 80
                    // and 1.2, and four rows of 0 with null errors.
                    bool hasScore = a.scores.ContainsKey(it);
                    float score = hasScore ? a.scores[it] : 0f;
                    float? maxE = null;
                    float? avgE = null;
                    if (hasScore && it != ScoreItem.Time)
                    {
                        if (a.maxErrors.TryGetValue(it, out var mx)) maxE = mx;
                        if (a.avgErrors.TryGetValue(it, out var av)) avgE = av;
                    }

                    itemsData.Add(new ScoreItemUIData { score = score, maxError = maxE, avgError = avgE });
                }

                string capBase64 = null;
                if (a.capture != null)
                {
                    capBase64 = Texture2DPngUtil.SerializeToPngBase64(a.capture);
                }
                
                
                // Records are matched by a counter that advances only for attempts not skipped,
                // e.g. with the second attempt skipped the third gets records[1]; past the end of
                // the list the item gets null.
                ReplayRecord rec = (records != null && recordIndex < records.Count) ? records[recordIndex] : null;
                recordIndex++;

                // 构造 ItemData
                list.Add(new UIFlightDataView.ItemData
                {
                    title = a.task.Title,
                    capture = a.capture,
                    captureBase64 = capBase64,
                    itemsData = itemsData,
                    replayRecord = rec,
                });
            }

            // Saving is optional and happens before display, with the same list that is shown.
            if (_taskManager.isSaveData)
            {
                FlightDataStorage.SaveBatch(list, GameManager.evreNoMode, isPass);
            }

            // 设置回放回调（点 Replay 按钮时由 UIFlightDataView 调用）
            flightDataView.onReplayClick = OnReplayClick;

            // 把所有 items 一次性设置给显示组件
            flightDataView.SetData(list);
            // The result panel opens for both pass and fail; isPass only affects what is saved.
            failUI.SetActive(true);
        }
        private void OnReplayClick(ReplayRecord record)
        {
            if (replayView == null)
            {
                // Without a replay view the click is logged and ignored.
                Debug.LogWarning("未配置回放界面 UIFlightReplayView");
                return;
            }

            replayView.OpenReplay(record);
        }

        private void ShowInfo(string info, AlertInfoType type = AlertInfoType.Error)
        {
            if (type == AlertInfoType.Error)
            {
                currentErrData = info;
            }
        }

        /// <summary>
        /// Unsubscribes the named handlers added in Start and frees every stored capture.
        /// </summary>
        protected override void OnDestroy()
        {
            GameManager.onConfigSave -= SetupConfig;
            GameManager.onAlertInfo -= ShowInfo;

            _taskManager.onTaskCompleted.RemoveListener(OnTaskCompleted);
            _taskManager.onTaskFail.RemoveListener(OnTaskFail);
            _taskManager.onFirstTaskStarted.RemoveListener(UpdateInfo);
            _taskManager.onAllTaskCompleted.RemoveListener(OnAllTasksCompleted);

            foreach (var v in attemptList)
            {
                if (v.capture != null)
                    Destroy(v.capture);
            }
            attemptList.Clear();
        }

        private void SetupConfig()
        {
            _isShowHLine = CacheManager.GetHLineDisplay();
        }


        /// <summary>
        /// Resumes time, hides both result panels, frees the attempts' textures and clears the
        /// replay callback before the controller restarts, so new attempts start from an empty
        /// list.
        /// </summary>
        public void OnRestart()
        {
            MonoSingleton<TimeScaleManager>.Instance.ForceResumeAll();
            finished.SetActive(false);
            failUI.SetActive(false);

            foreach (var v in attemptList)
            {
                if (v.capture != null)
                    Destroy(v.capture);
            }

            attemptList.Clear();
            // 清除回放按钮注册，防止残留
            flightDataView.onReplayClick = null;

            MonoSingleton<EVRENOExaminationController>.Instance.OnRestart();
            UpdateTaskState();
        }

        public void OnRestartScene()
        {
            
            // Reloads the active scene by name, which rebuilds this view and its subscriptions
            // from scratch.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        private void CreateItems()
        {
            for (var i = 0; i < _taskManager.Tasks.Length; i++)
            {
                var task = _taskManager.Tasks[i];
                var item = Instantiate(taskItemPrefab, taskContainer).GetComponent<TaskItem>();
                // Row labels are numbered from 1, e.g. the first task shows "1." followed by its
                // title.
                item.label.text = $"{i + 1}.{task.Title}";
                _items.Add(item);
            }
        }

        /// <summary>
        /// isLast holds only when the current index is the final task and that task is already
        /// completed.
        /// </summary>
        private void UpdateTaskState()
        {
            Index = _taskManager.CurrIndex;
            var isLast = _taskManager.CurrIndex == _taskManager.Tasks.Length - 1 &&
                         _taskManager.CurrTask.IsCompleted;

            UpdateInfo();

            if (isLast)
            {
                // Tops the captures up to three on the last task and blanks the text for the new
                // one; e.g. with two captures a third is taken, ErrvLabelList[2] is cleared and
                // toggle 2 is selected.
                if (screenshotCapture.captureTextureList.Count < 3)
                {
                    screenshotCapture.CaptureScreenshot();
                    ErrvLabelList[screenshotCapture.captureTextureList.Count - 1].text = "";
                }
                captureToggleList[screenshotCapture.captureTextureList.Count - 1].isOn = true;
            }
        }


        private void OnCmaAngleInput(float value)
        {
            // The slider gives an absolute angle, so only the difference from the current offset
            // is sent; e.g. slider 10 with offset 4 tilts by 6.
            var offset = value - _cameraInput.DroneCamera.CmaOffset;
            _cameraInput.TiltInput(offset);
        }

        public void OnBack()
        {
            backAlertView.OnBack();
        }

        /// <summary>
        /// Runs after Update so the on-screen sticks show the device axes read in the current
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            // 设备输入
            _leftMove.x = _deviceInput.LeftJoystickX;
            _leftMove.y = _deviceInput.LeftJoystickY;
            _rightMove.x = _deviceInput.RightJoystickX;
            _rightMove.y = _deviceInput.RightJoystickY;

            leftJoystick.MoveJoystickHandle(_leftMove);
            rightJoystick.MoveJoystickHandle(_rightMove);
        }

        /// <summary>
        /// Event-driven refresh of the readouts and of the current task's requirement labels; it
        /// returns early while no controller exists.
        /// </summary>
        public void UpdateInfo()
        {
            if (TrainingController == null) return;
            batteryLevelLabel.text = Mathf.CeilToInt(TrainingController.BatteryLevel).ToString();
            heightLabel.text = TrainingController.PlayerHeight.ToString("0.0");
            velocityLabel.text = TrainingController.PlayerVelocity.ToString("0.0");
            var normalError = _taskManager.CurrTask.normalErrorlHeight.x +
                              _taskManager.CurrTask.currentErrorHeight;
            // A height band whose y is 0 shows "/"; otherwise x 5 with error 0.5 shows
            // "5.5(±0.5)m".
            if (_taskManager.CurrTask.normalErrorlHeight.y == 0)
            {
                heightErrorLabel.text = "/";
            }
            else
            {
                heightErrorLabel.text = $"{normalError.ToString("0.0") + "(" + "±"+ _taskManager.CurrTask.currentErrorHeight.ToString("0.0") + ")"}" + "m";
            }
                
            
            horizontalErrorLabel.text = "(" + "±" + $"{(_taskManager.CurrTask.normalErrorHorizontal).ToString("0.0")}" + ")" + "m";
           // Mode value 0 shows "(POS)" and any other value "(ALT)".
           flyModelLabel.text = (int)MonoSingleton<GameManager>.Instance.evreNoExaminationMode == 0 ? "(POS)" : "(ALT)";
            subjectLabel.text =_taskManager.CurrTask.Title;
            // Speed and angle limits are shown only for the task at index 1; e.g. speed x 2 and y
            // 4 shows "(2.3 - 4.0)m/s", and angle 15 shows "(< 10.0°)".
            if (_taskManager.CurrIndex == 1)
            {
                speedErrorLabel.text ="("+ (_taskManager.CurrTask.normalErrorSpeed.x + 0.3f).ToString("0.0") + " - " + _taskManager.CurrTask.normalErrorSpeed.y.ToString("0.0") + ")" + "m/s";
                angleErrorLabel.text = "(" + "< " + $"{(_taskManager.CurrTask.normalErrorAngle - 5).ToString("0.0")}" + "°)";
            }
            else
            {
                speedErrorLabel.text ="/";
                angleErrorLabel.text = "/";
            }

            
        }

        private void Update()
        {
            // The K key triggers the same restart as the restart button.
            if (Input.GetKeyDown(KeyCode.K))
            {
                OnRestart();
            }
            // Repeats the readouts of UpdateInfo every frame, along with the task timer that
            // UpdateInfo does not set.
            batteryLevelLabel.text = Mathf.CeilToInt(TrainingController.BatteryLevel).ToString();
            heightLabel.text = TrainingController.PlayerHeight.ToString("0.0");
            velocityLabel.text = TrainingController.PlayerVelocity.ToString("0.0");
            taskTimerLabel.text = TimeUtil.ConvertTime(_taskManager.taskTimer);
           
        }

        /// <summary>
        /// Offsets are added to the current positions, so each show moves the panels 400 left and
        /// 200 up over half a second and each hide moves them back; calls need to alternate to
        /// return to the start.
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            IsShow = isShow;
            var offsetX = 400;
            var offsetY = 200;

            var time = 0.5f;
            if (isShow)
            {
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x - offsetX, time);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y + offsetY, time);
                canvasGroup.DOFade(1, time);
            }
            else
            {
                fpsTrans.DOAnchorPosX(fpsTrans.anchoredPosition.x + offsetX, time);
                bottomTrans.DOAnchorPosY(bottomTrans.anchoredPosition.y - offsetY, time);
                canvasGroup.DOFade(0, time);
            }
        }
    }
}
