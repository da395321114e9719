/*
 * Runs a question-bank practice screen in Unity with two modes. Study walks through chapter
 * questions and gives feedback after each answer. Assessment is a timed exam sized by a chosen
 * licence profile; it ends on a result page whose questions can be opened for read-only review.
 * Questions flow from the bank asset through a QuestionBankRepository into a PracticeSession, and
 * this controller renders the session's current question, builds option views, and sends answers
 * back. Finished assessments go to an exam history coordinator to be saved and synchronised, and
 * stored attempts can be reopened in the same result and review pages. Page changes share the
 * session, review index and history fields, and most of them first stop the countdown and cancel
 * any pending auto-advance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace DroneUI.QuestionBank.UI
{
    /// <summary>
    /// The very low execution order makes this Awake, and so the status lookup, button wiring and
    /// repository build, run before the Awake of scripts with the default order.
    /// </summary>
    [DefaultExecutionOrder(-10000)]
    public sealed class DroneQuestionPracticeController : MonoBehaviour
    {
        /// <summary>
        /// Read once by Initialize to build the repository; assigning another asset afterwards
        /// rebuilds nothing.
        /// </summary>
        [Header("Data")]
        [Tooltip("题库数据资源，包含章节、题目及理论考核配置。")]
        public QuestionBankAsset questionBank;

        /// <summary>
        /// Copied into the static EvrenoBankLog.Enabled flag in Awake and by the
        /// EnableEvrenoBankLog setter, so it affects logging for every caller of that class.
        /// </summary>
        [Header("日志")]
        [SerializeField]
        [Tooltip("全局控制是否输出带有【EVRENOBank】前缀的题库日志。")]
        private bool enableEvrenoBankLog = true;

        /// <summary>
        /// Read only by EnterMode, which hides the practice panel just when this is set and the
        /// repository exists but reports itself unavailable.
        /// </summary>
        [SerializeField]
        [Tooltip("启用后，在练习会话开始前隐藏答题面板。")]
        private bool hideUntilStarted;

        /// <summary>
        /// When unassigned, external binding fails, statistics requests fail at once, and finished
        /// assessments are not saved to history.
        /// </summary>
        [SerializeField]
        [Tooltip("EVRENO 考核历史协调器。负责在考核完成时本地保存逐题答案，并在联网时同步历史；可在 Inspector 中替换。")]
        private EvrenoExamHistoryCoordinator examHistoryCoordinator;

        /// <summary>
        /// Waited in real time after one extra frame, so 0 still moves on a frame later and the
        /// default 0.35 lands roughly 0.35 s plus one frame after the choice.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        [Tooltip("理论考核选择答案后，保留选中效果再自动切换下一题的秒数。")]
        private float assessmentAdvanceDelay = 0.35f;

        /// <summary>
        /// Only its isOn value is read, when a study session is created; SetSessionControlsVisible
        /// always hides it.
        /// </summary>
        [Header("Mode and classification")]
        [SerializeField]
        [Tooltip("理论学习是否按随机顺序出题；当前界面默认隐藏该控件。")]
        private Toggle randomOrderToggle;

        /// <summary>
        /// Wired to the parameterless StartSelectedMode, which starts a session over all chapters
        /// in the selected mode.
        /// </summary>
        [SerializeField]
        [Tooltip("手动开始当前模式会话的按钮；自动开始流程中会隐藏。")]
        private Button startButton;

        [Header("Page navigation")]
        [SerializeField]
        [Tooltip("理论学习的章节选择页面。")]
        private GameObject chapterSelectionPanel;

        [SerializeField]
        [Tooltip("理论考核入口页面，提供开始考核和考核历史两个入口。")]
        private GameObject assessmentEntryPanel;

        [SerializeField]
        [Tooltip("理论考核入口页的开始考核按钮。")]
        private Button assessmentStartButton;

        [SerializeField]
        [Tooltip("理论考核入口页的考核历史按钮。")]
        private Button assessmentHistoryButton;

        [SerializeField]
        [Tooltip("从理论考核入口页退出题库模块的按钮；由 Inspector 绑定 ExternalTheoryEntryExample.Uninit。")]
        private Button assessmentBackButton;

        /// <summary>
        /// When unassigned, EnsureLicenseSelectionUi builds one under the assessment entry panel,
        /// cloning the entry start button for each licence profile.
        /// </summary>
        [SerializeField]
        [Tooltip("驾照选择区域；未绑定时会在理论考核入口页运行时生成。")]
        private RectTransform licenseSelectionRoot;

        [SerializeField]
        [Tooltip("显示当前驾照的题量、时长和合格分数。")]
        private Text licenseSelectionDetailsLabel;

        [SerializeField]
        [Tooltip("运行时生成章节入口按钮的父节点。")]
        private RectTransform chapterButtonsRoot;

        /// <summary>
        /// One instance is made for the "all chapters" entry and one per repository chapter; the
        /// button's index picks the chapter in SelectChapterAndStart.
        /// </summary>
        [SerializeField]
        [Tooltip("章节入口按钮预制体；运行时会按题库中的章节数量实例化。")]
        private Button chapterButtonPrefab;

        [SerializeField]
        [Tooltip("从章节选择页或答题页退出题库模块的按钮；由 Inspector 绑定 ExternalTheoryEntryExample.Uninit。")]
        private Button backToModeSelectionButton;

        /// <summary>
        /// Raised only at the end of BackToModeSelection, after the session and all pages have been
        /// cleared.
        /// </summary>
        [Header("External navigation")]
        [SerializeField]
        [Tooltip("模块内部流程请求退出时通知外部系统。当前场景绑定 ExternalTheoryEntryExample.Uninit。")]
        private UnityEvent exitRequested;

        [Header("Question view")]
        [SerializeField]
        [Tooltip("显示题干、选项、解析和答题操作的主答题页面。")]
        private GameObject practicePanel;

        [SerializeField]
        [Tooltip("显示当前模式名称，如“理论学习”或“理论考核”。")]
        private Text modeLabel;

        [SerializeField]
        [Tooltip("显示当前题目所属章节。")]
        private Text chapterLabel;

        [SerializeField]
        [Tooltip("显示当前题号与会话总题数。")]
        private Text progressLabel;

        [SerializeField]
        [Tooltip("显示当前题型名称。")]
        private Text questionTypeLabel;

        [SerializeField]
        [Tooltip("显示当前题目的题干文本。")]
        private Text questionText;

        [SerializeField]
        [Tooltip("运行时生成选项实例的父节点。")]
        private Transform optionsRoot;

        /// <summary>
        /// Passed only to single-choice and judgement option views; multiple-choice views get no
        /// group so several can be on together.
        /// </summary>
        [SerializeField]
        [Tooltip("约束单选题和判断题选项互斥的 ToggleGroup。")]
        private ToggleGroup optionsGroup;

        [SerializeField]
        [Tooltip("可从 Inspector 替换的答题选项 UGUI 预制体。")]
        private DroneQuestionOptionView optionViewPrefab;

        [SerializeField]
        [Tooltip("综合问答题使用的文字答案输入框。")]
        private InputField textAnswerInput;

        [SerializeField]
        [Tooltip("理论学习中进入下一题的按钮；理论考核中隐藏。")]
        private Button nextButton;

        [SerializeField]
        [Tooltip("返回上一题的按钮。")]
        private Button previousButton;

        [SerializeField]
        [Tooltip("结束当前理论考核并进入结果页的交卷按钮。")]
        private Button handInButton;

        [SerializeField]
        [Tooltip("显示当前题目的作答反馈或回看状态。")]
        private Text feedbackLabel;

        [SerializeField]
        [Tooltip("显示正确答案、参考答案及题目解析。")]
        private Text explanationLabel;

        [SerializeField]
        [Tooltip("答题内容的滚动区域，切题时会复位到顶部。")]
        private ScrollRect questionScrollRect;

        [SerializeField]
        [Tooltip("显示题库不可用、操作失败等页面状态信息。")]
        private Text statusLabel;

        [Header("Result view")]
        [SerializeField]
        [Tooltip("显示理论考核成绩摘要和逐题结果列表的页面。")]
        private GameObject resultPanel;

        [SerializeField]
        [Tooltip("显示分数、通过状态及答题统计摘要。")]
        private Text resultLabel;

        [SerializeField]
        [Tooltip("运行时生成逐题结果项的列表父节点。")]
        private Transform resultItemsRoot;

        /// <summary>
        /// Instances are placed under resultItemsRoot by both the normal and the history result
        /// lists and are destroyed together by ClearResultItems.
        /// </summary>
        [SerializeField]
        [Tooltip("可从 Inspector 替换的逐题考核结果项预制体。")]
        private AssessmentResultQuestionItem resultItemPrefab;

        [SerializeField]
        [Tooltip("逐题考核结果列表的滚动区域。")]
        private ScrollRect resultScrollRect;

        /// <summary>
        /// Hidden on the history result page by SetResultNavigationVisible(false); shown again when
        /// a new result is displayed.
        /// </summary>
        [SerializeField]
        [Tooltip("普通考核结果页用于重新开始；考核历史结果页用于返回历史列表。")]
        private Button resultRestartButton;

        [SerializeField]
        [Tooltip("普通考核结果页返回模式选择；考核历史结果页返回考核历史列表。")]
        private Button resultBackButton;

        [Header("Result review navigation")]
        [SerializeField]
        [Tooltip("只读回看中打开上一道考核题的按钮。")]
        private Button reviewPreviousButton;

        [SerializeField]
        [Tooltip("只读回看中打开下一道考核题的按钮。")]
        private Button reviewNextButton;

        [SerializeField]
        [Tooltip("退出只读回看并返回考核结果列表的按钮。")]
        private Button reviewBackButton;

        /// <summary>
        /// Parallel to optionViews and rebuilt with each question; each toggle's object name is its
        /// option id, which submission and restore read as the answer id.
        /// </summary>
        private readonly List<Toggle> optionToggles = new List<Toggle>();
        private readonly List<DroneQuestionOptionView> optionViews = new List<DroneQuestionOptionView>();
        private readonly List<AssessmentResultQuestionItem> resultItems = new List<AssessmentResultQuestionItem>();
        private readonly List<Button> chapterButtonInstances = new List<Button>();
        /// <summary>
        /// Built once in Initialize; null only before that, which several methods check for.
        /// </summary>
        private QuestionBankRepository repository;
        /// <summary>
        /// Null when no session is active; page changes abandon it and set it back to null.
        /// </summary>
        private PracticeSession session;
        private PracticeMode selectedMode = PracticeMode.Study;
        /// <summary>
        /// Set by ShowResult and cleared by ClearCompletedResult; review of a fresh result indexes
        /// into its QuestionResults.
        /// </summary>
        private PracticeResult completedResult;
        /// <summary>
        /// Zero-based index of the reviewed question, or -1 when none; in history mode it indexes
        /// the attempt's questions instead of the completed result.
        /// </summary>
        private int reviewIndex = -1;
        /// <summary>
        /// Normalized vertical position of the result list, saved when a question is opened and
        /// restored on return; 1 is the top.
        /// </summary>
        private float resultScrollPosition = 1f;
        /// <summary>
        /// While non-null, result and review methods work on this stored attempt instead of
        /// completedResult.
        /// </summary>
        private EvrenoExamAttemptRecord historyReviewAttempt;
        /// <summary>
        /// Invoked when a history review is closed with notification, so the caller can show its
        /// own history page again.
        /// </summary>
        private System.Action historyReviewClosed;
        private bool isReviewMode;
        private bool historyResultListVisible;
        /// <summary>
        /// True between an accepted assessment answer and the delayed move to the next question;
        /// SubmitCurrentAnswer refuses input while it is set.
        /// </summary>
        private bool isAssessmentAdvancePending;
        private Coroutine assessmentAdvanceCoroutine;
        private Coroutine assessmentSyncCoroutine;
        private readonly List<Button> licenseSelectionButtons = new List<Button>();
        /// <summary>
        /// Filled lazily from TheoryLicenseProfiles.GetAll; its order gives the index used by
        /// SelectLicense(int) and by the licence buttons.
        /// </summary>
        private TheoryLicenseProfile[] licenseProfiles = Array.Empty<TheoryLicenseProfile>();
        private TheoryLicenseType selectedLicense = TheoryLicenseProfiles.Default.Type;
        /// <summary>
        /// Seconds left in the running exam, counted down by Update and filled from the session's
        /// licence duration when an assessment starts.
        /// </summary>
        private float assessmentRemainingSeconds;
        private bool assessmentTimerRunning;
        /// <summary>
        /// Set by the first Initialize call so later calls, including those from external binding,
        /// return early.
        /// </summary>
        private bool initialized;

        public PracticeSession Session => session;
        public PracticeMode SelectedMode => selectedMode;
        public PracticeResult CompletedResult => completedResult;
        public int ReviewIndex => reviewIndex;
        public bool IsReviewMode => isReviewMode;
        public TheoryLicenseType SelectedLicense => selectedLicense;

        /// <summary>
        /// Holds the reason the last external binding was refused; emptied at the start of every
        /// binding attempt.
        /// </summary>
        public string LastInitializationError { get; private set; }

        /// <summary>
        /// Requests EVRENO exam statistics from the backend without changing the current bank UI state.
        /// </summary>
        public void GetExamHistoryStatistics(string activeCode, string machineCode, string serverBaseUrl,
            Action<EvrenoExamStatisticsRecord> success, Action<string> failure)
        {
            // Without a coordinator the failure callback runs synchronously, success is never
            // called, and a null failure callback means nothing is reported.
            if (examHistoryCoordinator == null)
            {
                if (failure != null)
                {
                    failure("CAAC考核历史协调器未配置");
                }

                return;
            }

            examHistoryCoordinator.RequestStatistics(activeCode, machineCode, serverBaseUrl, success, failure);
        }

        /// <summary>
        /// Current EVRENO activation code shared by the bank controller and its history coordinator.
        /// </summary>
        public string CurrentActiveCode => examHistoryCoordinator != null ? examHistoryCoordinator.ActiveCode : string.Empty;

        /// <summary>
        /// Current EVRENO machine code shared by the bank controller and its history coordinator.
        /// </summary>
        public string CurrentMachineCode => examHistoryCoordinator != null ? examHistoryCoordinator.MachineCode : string.Empty;

        /// <summary>
        /// Empty when no coordinator is assigned, so an empty value does not by itself mean a
        /// request succeeded.
        /// </summary>
        public string LastExamHistoryError => examHistoryCoordinator != null ? examHistoryCoordinator.LastError : string.Empty;

        /// <summary>
        /// False whenever no coordinator is assigned.
        /// </summary>
        public bool LastExamHistoryUsedLocalFallback =>
            examHistoryCoordinator != null && examHistoryCoordinator.LastStatisticsUsedLocalFallback;

        /// <summary>
        /// Enables or disables EVRENO question-bank lifecycle and binding diagnostics.
        /// </summary>
        public bool EnableEvrenoBankLog
        {
            get { return enableEvrenoBankLog; }
            // Writing the static flag here changes logging for every controller that shares
            // EvrenoBankLog, not just this one.
            set
            {
                enableEvrenoBankLog = value;
                EvrenoBankLog.Enabled = value;
            }
        }

        private void Awake()
        {
            // EvrenoBankLog.Enabled is static and shared by every controller, so the last controller
            // to write it wins. It is set before the first log line so that line obeys the
            // Inspector flag.
            EvrenoBankLog.Enabled = enableEvrenoBankLog;
            EvrenoBankLog.Info(
                "界面唤醒",
                $"控制器已唤醒：对象={name}，自身激活={gameObject.activeSelf}，层级中激活={gameObject.activeInHierarchy}，" +
                $"题库资源={(questionBank == null ? "空" : questionBank.name)}，题库实例ID={(questionBank == null ? 0 : questionBank.GetInstanceID())}，" +
                $"历史协调器={(examHistoryCoordinator == null ? "空" : examHistoryCoordinator.name)}",
                this);

            // Must come before Initialize, because Initialize reports an unavailable bank through
            // SetStatus, which does nothing without a label.
            EnsureStatusLabel();
            // Awake runs once per instance, so these runtime listeners are added once; calling
            // WireEvents again would register each handler twice.
            WireEvents();
            Initialize();
            // Runs after Initialize has hidden all pages, so a licence panel built at runtime sits
            // inside the already hidden entry panel.
            EnsureLicenseSelectionUi();

        }

        /// <summary>
        /// Falls back to the first child Text, including inactive ones, whose object is named
        /// "Status"; with none found, status messages are dropped.
        /// </summary>
        private void EnsureStatusLabel()
        {
            if (statusLabel != null)
            {
                return;
            }

            Text[] texts = GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                Text text = texts[i];
                if (text != null && text.gameObject.name == "Status")
                {
                    statusLabel = text;
                    return;
                }
            }
        }

        /// <summary>
        /// Counts the exam down only while an assessment session exists and the timer runs;
        /// reaching zero hands the exam in automatically.
        /// </summary>
        private void Update()
        {
            if (!assessmentTimerRunning || session == null || session.Mode != PracticeMode.Assessment)
            {
                return;
            }

            // Unscaled time keeps the countdown running even when Time.timeScale is changed, for
            // example to zero.
            assessmentRemainingSeconds -= Time.unscaledDeltaTime;
            if (assessmentRemainingSeconds <= 0f)
            {
                assessmentRemainingSeconds = 0f;
                // The timer is cleared before the hand-in so later frames do not complete the
                // session again.
                assessmentTimerRunning = false;
                // The time-up message can later be replaced by a history save error or by the
                // synchronisation result.
                SetStatus("考试时间到，已自动交卷", true);
                CancelPendingAssessmentAdvance();
                ShowResult(session.Complete());
                return;
            }

            UpdateAssessmentTimerStatus();
        }

        /// <summary>
        /// Builds the repository, chapter buttons and Study mode, then hides every page. The
        /// initialized flag is set before the repository is built, so a bank that fails to load is
        /// not retried by later calls; the start button is then disabled and the reason shown.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
            {
                EvrenoBankLog.Info("界面初始化", "跳过初始化：控制器已经初始化", this);
                return;
            }

            initialized = true;
            repository = new QuestionBankRepository(questionBank);
            ConfigureChapterButtons();
            SelectMode(PracticeMode.Study);
            // No page is visible after initialisation until an entry method such as
            // ShowChapterSelection or ShowAssessmentEntry opens one.
            HideModulePages();

            if (!repository.IsAvailable)
            {
                EvrenoBankLog.Error(
                    "界面初始化",
                    $"初始化失败：原因={repository.UnavailableReason}，题库资源={(questionBank == null ? "空" : questionBank.name)}",
                    this);
                SetStatus(repository.UnavailableReason, true);
                if (startButton != null)
                {
                    startButton.interactable = false;
                }
                return;
            }

            EvrenoBankLog.Info(
                "界面初始化",
                $"初始化成功：题库版本={repository.BankVersion}，章节数={repository.Chapters.Count}，可发布题目数={repository.PublishableQuestions.Count}，" +
                $"考核题数={repository.Asset.AssessmentQuestionCount}",
                this);
        }

        /// <summary>
        /// Changes only the mode and its controls; no session starts and no page opens.
        /// </summary>
        public void SelectStudyMode()
        {
            SelectMode(PracticeMode.Study);
        }

        public void SelectAssessmentMode()
        {
            SelectMode(PracticeMode.Assessment);
        }

        /// <summary>
        /// Unlike InitializeTheoryStudy, this opens the chapter page without applying or checking
        /// any binding.
        /// </summary>
        public void EnterStudyMode()
        {
            ShowChapterSelection();
        }

        public void EnterAssessmentEntry()
        {
            ShowAssessmentEntry();
        }

        /// <summary>
        /// Index into licenseProfiles as used by the licence buttons; an index outside the array is
        /// ignored without a message.
        /// </summary>
        public void SelectLicense(int profileIndex)
        {
            EnsureLicenseSelectionUi();
            if (licenseProfiles == null || profileIndex < 0 || profileIndex >= licenseProfiles.Length)
            {
                return;
            }

            SelectLicense(licenseProfiles[profileIndex].Type);
        }

        public void SelectLicense(TheoryLicenseType licenseType)
        {
            // Stores the Type of the profile that TheoryLicenseProfiles.Get returns, not the
            // argument itself, so the selection always names a profile Get resolves.
            selectedLicense = TheoryLicenseProfiles.Get(licenseType).Type;
            UpdateLicenseSelectionUi();
            // The licence summary is written to the status line only while Assessment is the
            // selected mode.
            if (selectedMode == PracticeMode.Assessment)
            {
                SetStatus(GetAssessmentStatus(), false);
            }
        }


        /// <summary>
        /// Applies the EVRENO active code and machine code supplied by external code,
        /// then opens the theory-study chapter entry.
        /// </summary>
        public bool InitializeTheoryStudy(EvrenoBindingData binding)
        {
            // A refused binding leaves every page as it was; the reason is in
            // LastInitializationError.
            if (!TryApplyExternalBinding(binding))
            {
                return false;
            }

            ShowChapterSelection();
            return true;
        }

        /// <summary>
        /// Applies the EVRENO active code and machine code supplied by external code,
        /// then opens the theory-assessment entry page.
        /// </summary>
        public bool InitializeTheoryAssessment(EvrenoBindingData binding)
        {
            if (!TryApplyExternalBinding(binding))
            {
                return false;
            }

            ShowAssessmentEntry();
            return true;
        }

        /// <summary>
        /// Handler of the entry page's start button: it sets up the practice view for Assessment
        /// and immediately creates a session with the selected licence.
        /// </summary>
        public void EnterAssessmentMode()
        {
            EnterMode(PracticeMode.Assessment);
            StartSelectedMode();
        }

        /// <summary>
        /// Calls Initialize first so the repository exists whatever the call order, then checks the
        /// binding in a fixed order: null data, blank active code, blank machine code, missing
        /// coordinator. The first failure records its reason and returns false before the
        /// coordinator is touched.
        /// </summary>
        private bool TryApplyExternalBinding(EvrenoBindingData binding)
        {
            Initialize();
            LastInitializationError = string.Empty;
            EvrenoBankLog.Info(
                "界面绑定",
                binding == null
                    ? "收到绑定请求：绑定数据=空"
                    : "收到绑定请求：" +
                      EvrenoBankLog.Identity(binding.activeCode, binding.machineCode) +
                      $"，设备类型={EvrenoBankLog.Value(binding.deviceType)}，设备名称={EvrenoBankLog.Value(binding.deviceName)}，服务器地址={EvrenoBankLog.Value(binding.serverBaseUrl)}",
                this);

            if (binding == null)
            {
                LastInitializationError = "CAAC绑定数据不能为空";
                EvrenoBankLog.Error("界面绑定", $"绑定失败：{LastInitializationError}", this);
                return false;
            }

            if (string.IsNullOrWhiteSpace(binding.activeCode))
            {
                LastInitializationError = "CAAC激活码不能为空";
                EvrenoBankLog.Error(
                    "界面绑定",
                    $"绑定失败：{LastInitializationError}，机器码={EvrenoBankLog.Value(binding.machineCode)}",
                    this);
                return false;
            }

            if (string.IsNullOrWhiteSpace(binding.machineCode))
            {
                LastInitializationError = "CAAC机器码不能为空";
                EvrenoBankLog.Error(
                    "界面绑定",
                    $"绑定失败：{LastInitializationError}，激活码={EvrenoBankLog.Value(binding.activeCode)}",
                    this);
                return false;
            }

            if (examHistoryCoordinator == null)
            {
                LastInitializationError = "CAAC考核历史协调器未配置";
                EvrenoBankLog.Error("界面绑定", $"绑定失败：{LastInitializationError}", this);
                return false;
            }

            // Binding, server address and synchronisation start are applied in this order; the
            // server address is passed on without a check here.
            examHistoryCoordinator.ConfigureBinding(
                binding.activeCode,
                binding.machineCode,
                binding.deviceType,
                binding.deviceName);
            examHistoryCoordinator.ConfigureServer(binding.serverBaseUrl);
            examHistoryCoordinator.StartSynchronization();
            EvrenoBankLog.Info(
                "界面绑定",
                $"绑定已应用：{EvrenoBankLog.Identity(binding.activeCode, binding.machineCode)}，服务器地址={EvrenoBankLog.Value(binding.serverBaseUrl)}",
                this);
            return true;
        }

        /// <summary>
        /// Updates mode-dependent controls without touching any session, and clears the status
        /// line, which also hides it.
        /// </summary>
        public void SelectMode(PracticeMode mode)
        {
            selectedMode = mode;
            UpdateLicenseSelectionUi();

            if (modeLabel != null)
            {
                modeLabel.text = mode == PracticeMode.Study ? "理论学习" : "理论考核";
            }

            if (randomOrderToggle != null)
            {
                randomOrderToggle.interactable = mode == PracticeMode.Study;
            }

            if (handInButton != null)
            {
                // The hand-in button follows the mode here; SetQuestionActionsVisible later also
                // hides it whenever question actions are hidden.
                handInButton.gameObject.SetActive(mode == PracticeMode.Assessment);
            }

            if (startButton != null)
            {
                // The start button stays disabled until a repository exists and reports itself
                // available.
                startButton.interactable = repository != null && repository.IsAvailable;
            }

            SetStatus(string.Empty, false);
        }

        /// <summary>
        /// Leaves the module: the timer stops first so Update cannot hand in, the session is
        /// abandoned, results and history state are cleared, and exitRequested is raised last.
        /// </summary>
        public void BackToModeSelection()
        {
            StopAssessmentTimer();
            CancelPendingAssessmentAdvance();
            session?.Abandon();
            session = null;
            ClearCompletedResult();
            HideModulePages();
            exitRequested?.Invoke();
        }

        /// <summary>
        /// Discards any session, result and pending advance, then shows only the assessment entry
        /// page with status, session controls and question actions hidden.
        /// </summary>
        public void ShowAssessmentEntry()
        {
            StopAssessmentTimer();
            // The licence panel is built or found and its highlight refreshed before the page
            // becomes visible.
            EnsureLicenseSelectionUi();
            UpdateLicenseSelectionUi();
            CancelPendingAssessmentAdvance();
            session?.Abandon();
            session = null;
            ClearCompletedResult();
            ResetPracticeView();

            SetActive(chapterSelectionPanel, false);
            SetActive(assessmentEntryPanel, true);
            SetActive(practicePanel, false);
            SetActive(resultPanel, false);
            SetReviewControlsVisible(false);
            if (statusLabel != null)
            {
                statusLabel.gameObject.SetActive(false);
            }

            SetSessionControlsVisible(false);
            SetQuestionActionsVisible(false);
        }

        public void HideAssessmentEntry()
        {
            SetActive(assessmentEntryPanel, false);
        }

        /// <summary>
        /// An empty chapter id starts a study session over every chapter, the same as the first
        /// chapter button; assessment ignores the chapter.
        /// </summary>
        public void StartSelectedMode()
        {
            StartSelectedMode(string.Empty);
        }

        /// <summary>
        /// Refuses to start without an available repository. Otherwise it cancels any pending
        /// advance, drops the previous result, creates a session for the selected mode, and on
        /// success switches to the practice page, renders the first question and starts the
        /// countdown for assessments.
        /// </summary>
        private void StartSelectedMode(string chapterId)
        {
            if (repository == null || !repository.IsAvailable)
            {
                EvrenoBankLog.Error(
                    "界面会话",
                    $"启动被拒绝：题库仓库可用={repository != null && repository.IsAvailable}，原因={repository?.UnavailableReason}",
                    this);
                return;
            }

            CancelPendingAssessmentAdvance();
            ClearCompletedResult();
            // The tick count seeds the session's ordering and is written to both the failure and
            // success logs with the mode and chapter.
            int seed = Environment.TickCount;
            string error;
            // Study uses the chapter id and the random-order toggle; Assessment uses only the
            // selected licence and ignores the chapter.
            bool created = selectedMode == PracticeMode.Study
                ? PracticeSession.TryCreateStudy(repository, chapterId, randomOrderToggle != null && randomOrderToggle.isOn, seed, out session, out error)
                : PracticeSession.TryCreateAssessment(repository, seed, selectedLicense, out session, out error);
            // On failure the error is shown and the current page stays as it is.
            if (!created)
            {
                EvrenoBankLog.Error("界面会话", $"创建失败：模式={selectedMode}，章节ID={EvrenoBankLog.Value(chapterId)}，随机种子={seed}，错误={error}", this);
                SetStatus(error, true);
                return;
            }

            EvrenoBankLog.Info(
                "界面会话",
                $"会话已启动：模式={session.Mode}，章节ID={EvrenoBankLog.Value(chapterId)}，随机种子={seed}，题目数={session.TotalQuestions}，" +
                $"激活码={EvrenoBankLog.Value(CurrentActiveCode)}，机器码={EvrenoBankLog.Value(CurrentMachineCode)}",
                this);

            // The coordinator is told about an assessment only after the session was created.
            if (session.Mode == PracticeMode.Assessment && examHistoryCoordinator != null)
            {
                examHistoryCoordinator.NotifyAssessmentStarted();
            }

            SetActive(chapterSelectionPanel, false);
            SetActive(assessmentEntryPanel, false);
            SetActive(resultPanel, false);
            SetActive(practicePanel, true);
            RenderCurrentQuestion();
            SetQuestionActionsVisible(true);
            // Called after rendering; for a study session it just makes sure the timer is stopped.
            StartAssessmentTimerIfNeeded();
            if (startButton != null)
            {
                startButton.gameObject.SetActive(false);
            }

            if (backToModeSelectionButton != null)
            {
                backToModeSelectionButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Ignored during review, without a session, or while an assessment answer is waiting to
        /// advance, which blocks repeated submissions from toggle changes during the delay. A
        /// rejected answer shows its message and leaves the controls open.
        /// </summary>
        public void SubmitCurrentAnswer()
        {
            if (isReviewMode || session == null || isAssessmentAdvancePending)
            {
                return;
            }

            // Toggle object names carry the option ids, so a judgement answer is "true" or "false"
            // and a choice answer is the option's own id.
            List<string> selected = optionToggles.Where(t => t != null && t.isOn).Select(t => t.name).ToList();
            string text = textAnswerInput != null ? textAnswerInput.text : string.Empty;
            PracticeAnswerResult result = session.SubmitAnswer(selected, text);
            if (!result.Accepted)
            {
                SetStatus(result.Message, true);
                return;
            }

            // An assessment answer reveals nothing: feedback and explanation stay blank, the
            // chosen options are marked neutrally, and the move to the next question is scheduled.
            if (session.Mode == PracticeMode.Assessment)
            {
                if (feedbackLabel != null)
                {
                    feedbackLabel.text = string.Empty;
                }

                if (explanationLabel != null)
                {
                    explanationLabel.text = string.Empty;
                }

                LockAnswerControls(true);
                ApplySubmittedOptionStates(session.CurrentQuestion);
                ScheduleAssessmentAdvance();
                return;
            }

            if (feedbackLabel != null)
            {
                // Correct shows the green colour; incorrect and manual review both get the orange
                // colour.
                feedbackLabel.text = result.State == PracticeAnswerState.Correct ? "回答正确"
                    : result.State == PracticeAnswerState.Incorrect ? "回答错误" : "需人工判断";
                feedbackLabel.color = result.State == PracticeAnswerState.Correct
                    ? new Color(0.25f, 0.85f, 0.55f)
                    : new Color(1f, 0.55f, 0.35f);
            }

            if (explanationLabel != null)
            {
                explanationLabel.text = BuildExplanation(session.CurrentQuestion, result.State);
            }

            LockAnswerControls(true);
            ApplySubmittedOptionStates(session.CurrentQuestion);
            // The next button becomes usable only after an accepted study answer, matching
            // RenderCurrentQuestion, which enables it only for questions already answered.
            if (nextButton != null)
            {
                nextButton.interactable = true;
            }
        }

        /// <summary>
        /// Advances the session; when MoveNext reports no further question, the session is
        /// completed and an assessment goes to the result page while a study session goes to
        /// ShowStudySummary.
        /// </summary>
        public void NextQuestion()
        {
            if (isReviewMode || session == null)
            {
                return;
            }

            if (!session.MoveNext())
            {
                if (session.Mode == PracticeMode.Assessment)
                {
                    ShowResult(session.Complete());
                }
                else
                {
                    ShowStudySummary(session.Complete());
                }

                return;
            }

            RenderCurrentQuestion();
        }

        /// <summary>
        /// Cancelling first stops a pending auto-advance from moving forward again after the user
        /// has stepped back. In assessment the earlier answer is restored unlocked so it can be
        /// changed.
        /// </summary>
        public void PreviousQuestion()
        {
            if (isReviewMode)
            {
                return;
            }

            CancelPendingAssessmentAdvance();
            if (session != null && session.MovePrevious())
            {
                RenderCurrentQuestion();
            }
        }

        /// <summary>
        /// Only an assessment outside review can be handed in; the session's Complete builds the
        /// result from whatever answers exist.
        /// </summary>
        public void HandInAssessment()
        {
            if (isReviewMode || session == null || session.Mode != PracticeMode.Assessment)
            {
                return;
            }

            CancelPendingAssessmentAdvance();
            ShowResult(session.Complete());
        }

        /// <summary>
        /// Any earlier pending advance is cancelled first, so at most one coroutine waits at a
        /// time.
        /// </summary>
        private void ScheduleAssessmentAdvance()
        {
            CancelPendingAssessmentAdvance();
            isAssessmentAdvancePending = true;
            assessmentAdvanceCoroutine = StartCoroutine(AdvanceAssessmentAfterSelection());
        }

        private IEnumerator AdvanceAssessmentAfterSelection()
        {
            // Waiting one frame first lets the selected option's neutral marking render before the
            // delay starts.
            yield return null;
            if (assessmentAdvanceDelay > 0f)
            {
                yield return new WaitForSecondsRealtime(assessmentAdvanceDelay);
            }

            // Both fields are cleared before NextQuestion so the next question accepts input at
            // once.
            assessmentAdvanceCoroutine = null;
            isAssessmentAdvancePending = false;
            // The session may have ended, been handed in or entered review during the wait, so the
            // state is checked again before advancing.
            if (!isReviewMode && session != null && session.Mode == PracticeMode.Assessment)
            {
                NextQuestion();
            }
        }

        private void CancelPendingAssessmentAdvance()
        {
            if (assessmentAdvanceCoroutine != null)
            {
                StopCoroutine(assessmentAdvanceCoroutine);
            }

            assessmentAdvanceCoroutine = null;
            isAssessmentAdvancePending = false;
        }

        /// <summary>
        /// Starts a fresh session in the selected mode over all chapters; an assessment uses the
        /// licence currently selected.
        /// </summary>
        public void RestartFromResult()
        {
            StartSelectedMode();
        }

        /// <summary>
        /// In history mode this closes the review and notifies the history owner; otherwise it
        /// leaves the module like BackToModeSelection.
        /// </summary>
        public void BackFromResult()
        {
            if (historyReviewAttempt != null)
            {
                CloseHistoryReview();
                return;
            }

            BackToModeSelection();
        }

        /// <summary>
        /// The callback is captured before the history fields are cleared, so it still runs after
        /// they are reset. With notification off, all module pages are hidden instead of handing
        /// control back to the history owner.
        /// </summary>
        public void CloseHistoryReview(bool notifyHistoryPanel = true)
        {
            if (historyReviewAttempt == null)
            {
                return;
            }

            System.Action closed = historyReviewClosed;
            historyReviewAttempt = null;
            historyReviewClosed = null;
            historyResultListVisible = false;
            isReviewMode = false;
            reviewIndex = -1;
            SetReviewControlsVisible(false);
            SetActive(practicePanel, false);
            SetActive(resultPanel, false);

            if (notifyHistoryPanel)
            {
                closed?.Invoke();
            }
            else
            {
                HideModulePages();
            }
        }

        /// <summary>
        /// Click target of result list items; history mode redirects to the stored attempt. The
        /// list's scroll position is saved before switching pages so BackToResultList can restore
        /// it.
        /// </summary>
        public void OpenResultQuestion(int index)
        {
            if (historyReviewAttempt != null)
            {
                OpenHistoryQuestion(index);
                return;
            }

            // An index outside the result's question list, or no result at all, only shows an
            // unavailable message.
            if (completedResult == null || index < 0 || index >= completedResult.QuestionResults.Count)
            {
                SetStatus("该题回看暂不可用", true);
                return;
            }

            if (resultScrollRect != null)
            {
                resultScrollPosition = resultScrollRect.verticalNormalizedPosition;
            }
            reviewIndex = index;
            isReviewMode = true;
            SetActive(resultPanel, false);
            SetActive(practicePanel, true);
            SetQuestionActionsVisible(false);
            SetReviewControlsVisible(true);
            RenderReviewQuestion();
        }

        /// <summary>
        /// Stops at the first question; history and fresh results share the index but render from
        /// different sources.
        /// </summary>
        public void ReviewPreviousQuestion()
        {
            if (!isReviewMode || reviewIndex <= 0)
            {
                return;
            }
            reviewIndex--;
            if (historyReviewAttempt != null)
            {
                RenderHistoryReviewQuestion();
                return;
            }
            RenderReviewQuestion();
        }

        /// <summary>
        /// Example: with 3 reviewable questions and reviewIndex 2, 2 &gt;= 3 - 1 so nothing
        /// happens; with no history and no result the count is 0 and it also returns.
        /// </summary>
        public void ReviewNextQuestion()
        {
            int count = historyReviewAttempt != null
                ? historyReviewAttempt.questions.Count
                : completedResult != null ? completedResult.QuestionResults.Count : 0;
            if (!isReviewMode || reviewIndex >= count - 1)
            {
                return;
            }
            reviewIndex++;
            if (historyReviewAttempt != null)
            {
                RenderHistoryReviewQuestion();
                return;
            }
            RenderReviewQuestion();
        }

        /// <summary>
        /// History mode rebuilds the whole list, which also restores the scroll position; a fresh
        /// result keeps its items and only marks the reviewed one as current.
        /// </summary>
        public void BackToResultList()
        {
            if (historyReviewAttempt != null)
            {
                isReviewMode = false;
                SetReviewControlsVisible(false);
                SetActive(practicePanel, false);
                SetActive(resultPanel, true);
                RenderHistoryResultItems();
                return;
            }

            // Without a result there is no list to return to, so the module is exited instead.
            if (completedResult == null)
            {
                BackToModeSelection();
                return;
            }

            isReviewMode = false;
            SetReviewControlsVisible(false);
            SetActive(practicePanel, false);
            SetActive(resultPanel, true);

            for (int i = 0; i < resultItems.Count; i++)
            {
                if (resultItems[i] != null)
                {
                    resultItems[i].SetCurrent(i == reviewIndex);
                }
            }

            if (resultScrollRect != null)
            {
                // Forcing a canvas update first lets the scroll rect use the current content size
                // when the saved normalized position is applied.
                Canvas.ForceUpdateCanvases();
                resultScrollRect.verticalNormalizedPosition = resultScrollPosition;
            }
        }

        /// <summary>
        /// Opens a stored attempt on the result page. An attempt that is null or has no questions
        /// is refused with false and the page unchanged. The restart button is hidden, leaving only
        /// back, which closes the history review through BackFromResult.
        /// </summary>
        public bool OpenHistoryAttempt(EvrenoExamAttemptRecord attempt, System.Action closed)
        {
            if (attempt == null || attempt.questions == null || attempt.questions.Count == 0)
            {
                return false;
            }

            CancelPendingAssessmentAdvance();
            historyReviewAttempt = attempt;
            historyReviewClosed = closed;
            historyResultListVisible = true;
            reviewIndex = -1;
            isReviewMode = false;
            SetActive(chapterSelectionPanel, false);
            SetActive(assessmentEntryPanel, false);
            SetActive(resultPanel, true);
            SetActive(practicePanel, false);
            SetResultNavigationVisible(false);
            SetResultBackLabel("返回");
            SetQuestionActionsVisible(false);
            SetReviewControlsVisible(false);
            RenderHistoryResultItems();
            return true;
        }

        /// <summary>
        /// Same flow as OpenResultQuestion, but bounds-checked against the stored attempt's
        /// questions.
        /// </summary>
        private void OpenHistoryQuestion(int index)
        {
            if (historyReviewAttempt == null || index < 0 || index >= historyReviewAttempt.questions.Count)
            {
                SetStatus("该题历史回看暂不可用", true);
                return;
            }

            if (resultScrollRect != null)
            {
                resultScrollPosition = resultScrollRect.verticalNormalizedPosition;
            }

            reviewIndex = index;
            isReviewMode = true;
            historyResultListVisible = false;
            SetActive(resultPanel, false);
            SetActive(practicePanel, true);
            SetQuestionActionsVisible(false);
            SetReviewControlsVisible(true);
            RenderHistoryReviewQuestion();
        }

        /// <summary>
        /// The summary text comes from the counts stored in the attempt, while each item's chapter
        /// and state are worked out again against the current bank. A question id the bank no
        /// longer has is listed with a placeholder chapter and the Incorrect state.
        /// </summary>
        private void RenderHistoryResultItems()
        {
            ClearResultItems();
            if (historyReviewAttempt == null || resultItemsRoot == null || resultItemPrefab == null)
            {
                SetStatus("历史结果列表组件未完整配置", true);
                return;
            }

            if (resultLabel != null)
            {
                resultLabel.text =
                    $"理论考核结果\n得分 {historyReviewAttempt.scorePercent}%\n总题数 {historyReviewAttempt.totalCount}　" +
                    $"已答 {historyReviewAttempt.answeredCount}　未答 {historyReviewAttempt.unansweredCount}\n" +
                    $"正确 {historyReviewAttempt.correctCount}　错误 {historyReviewAttempt.incorrectCount}\n" +
                    (historyReviewAttempt.passed ? "通过" : "未通过");
            }

            for (int i = 0; i < historyReviewAttempt.questions.Count; i++)
            {
                EvrenoExamQuestionRecord question = historyReviewAttempt.questions[i];
                QuestionRecord bankQuestion = null;
                // Without a repository nothing is found, so every row takes the missing-question
                // branch.
                bool found = repository != null && repository.TryGetQuestion(question.questionId, out bankQuestion);
                AssessmentResultQuestionItem item = Instantiate(resultItemPrefab, resultItemsRoot, false);
                item.BindSnapshot(
                    i,
                    question.ordinal,
                    found ? GetHistoryChapterName(bankQuestion) : "题目不存在",
                    found ? EvrenoExamHistorySnapshot.Evaluate(question, bankQuestion) : QuestionPracticeResultState.Incorrect,
                    OpenHistoryQuestion,
                    false);
                resultItems.Add(item);
            }

            if (resultScrollRect != null)
            {
                Canvas.ForceUpdateCanvases();
                resultScrollRect.verticalNormalizedPosition = resultScrollPosition;
            }
        }

        /// <summary>
        /// Looks for a chapter name in this order: the bank chapter's display name, its sequence
        /// name when that name is blank, then a sequence read from an id made of "c" followed by
        /// digits. Example: id "c12x" with no matching chapter reads 12 and gives "第十二章".
        /// </summary>
        private string GetHistoryChapterName(QuestionRecord question)
        {
            if (question == null)
            {
                return "未知章节";
            }

            QuestionChapter chapter = repository != null ? repository.FindChapter(question.ChapterId) : null;
            if (chapter != null)
            {
                return string.IsNullOrWhiteSpace(chapter.DisplayName)
                    ? GetChineseChapterName(chapter.Sequence)
                    : chapter.DisplayName;
            }

            if (!string.IsNullOrWhiteSpace(question.ChapterId) &&
                question.ChapterId.Length > 1 &&
                question.ChapterId[0] == 'c' &&
                int.TryParse(new string(question.ChapterId.Skip(1).TakeWhile(char.IsDigit).ToArray()), out int sequence))
            {
                return GetChineseChapterName(sequence);
            }

            return "未知章节";
        }

        /// <summary>
        /// Sequences 0 to 19 use the table's numerals; any other value is written in digits, so 25
        /// gives "第25章".
        /// </summary>
        private static string GetChineseChapterName(int sequence)
        {
            string[] names = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十",
                "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九" };
            return sequence >= 0 && sequence < names.Length ? "第" + names[sequence] + "章" : $"第{sequence}章";
        }

        private void SetResultBackLabel(string text)
        {
            if (resultBackButton == null)
            {
                return;
            }

            Text label = resultBackButton.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.text = text;
            }
        }

        /// <summary>
        /// The back button is always shown; restart appears only for a freshly finished result, not
        /// for history.
        /// </summary>
        private void SetResultNavigationVisible(bool showRestart)
        {
            if (resultRestartButton != null)
            {
                resultRestartButton.gameObject.SetActive(showRestart);
            }

            if (resultBackButton != null)
            {
                resultBackButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Fills the labels, rebuilds the options, then restores any saved answer. Options must
        /// exist before the restore because the restore matches toggles by object name. Whether
        /// controls are locked and next is enabled depends on whether an answer was restored.
        /// </summary>
        private void RenderCurrentQuestion()
        {
            QuestionRecord question = session?.CurrentQuestion;
            if (question == null)
            {
                EvrenoBankLog.Error("题目界面", $"渲染失败：会话为空={session == null}，当前索引={(session == null ? -1 : session.CurrentIndex)}，总题数={(session == null ? 0 : session.TotalQuestions)}", this);
                SetStatus("当前题目不可用", true);
                return;
            }

            EvrenoBankLog.Info(
                "题目界面",
                $"正在渲染：题目ID={question.QuestionId}，章节ID={question.ChapterId}，题型={question.Type}，题目位置={session.CurrentIndex + 1}/{session.TotalQuestions}，" +
                $"选项数={question.Options.Count}，自动判分={question.AutoGrade}，模式={session.Mode}",
                this);

            QuestionChapter chapter = repository.FindChapter(question.ChapterId);
            if (chapterLabel != null)
            {
                chapterLabel.text = chapter != null ? chapter.DisplayName : question.ChapterId;
            }

            if (progressLabel != null)
            {
                // CurrentIndex is zero-based, so the first of 50 questions shows "1 / 50".
                progressLabel.text = $"{session.CurrentIndex + 1} / {session.TotalQuestions}";
            }

            if (questionText != null)
            {
                questionText.text = question.Stem;
            }

            if (questionTypeLabel != null)
            {
                questionTypeLabel.text = GetTypeName(question.Type);
            }

            if (feedbackLabel != null)
            {
                feedbackLabel.text = string.Empty;
            }

            if (explanationLabel != null)
            {
                explanationLabel.text = string.Empty;
            }

            if (textAnswerInput != null)
            {
                // The input is cleared before restoring so text from the previous question cannot
                // stay in it.
                textAnswerInput.text = string.Empty;
                textAnswerInput.gameObject.SetActive(question.Type == QuestionType.FreeText);
            }

            RebuildOptions(question);
            bool restored = RestoreCurrentAnswer(question);
            if (questionScrollRect != null)
            {
                // The layout is rebuilt before moving to the top so position 1 refers to the new
                // question's content.
                questionScrollRect.StopMovement();
                Canvas.ForceUpdateCanvases();
                questionScrollRect.verticalNormalizedPosition = 1f;
            }

            // When an answer was restored, RestoreCurrentAnswer has already chosen the lock state
            // for the mode.
            if (!restored)
            {
                LockAnswerControls(false);
            }

            if (previousButton != null)
            {
                previousButton.interactable = session.CurrentIndex > 0;
            }

            if (nextButton != null)
            {
                nextButton.interactable = session.Mode == PracticeMode.Study && restored;
            }

            SetStatus(string.Empty, false);
            SetQuestionActionsVisible(true);
        }

        /// <summary>
        /// The lists are cleared first, so they are empty even when there is no options root or
        /// prefab. Turning on allowSwitchOff lets every option in the group be off at once, as a
        /// new unanswered question needs.
        /// </summary>
        private void RebuildOptions(QuestionRecord question)
        {
            optionToggles.Clear();
            optionViews.Clear();

            if (optionsGroup != null)
            {
                optionsGroup.allowSwitchOff = true;
            }

            if (optionsRoot == null)
            {
                return;
            }

            DestroyOptionChildren();

            // Free-text questions get no option views; the text input is their only control.
            if (question.Type == QuestionType.FreeText)
            {
                return;
            }

            if (optionViewPrefab == null)
            {
                SetStatus("未配置选项预制体", true);
                return;
            }

            bool allowMultiple = question.Type == QuestionType.MultipleChoice;

            foreach (QuestionOption option in question.Options)
            {
                // The label is the id, a dot, two spaces and the text, so option "B" reads "B.  "
                // followed by its text.
                CreateOptionView(option.Id, option.Id + ".  " + option.Text, allowMultiple);
            }

            if (question.Type == QuestionType.Judgement)
            {
                // 判断题采用互斥选择：正确和错误只使用一个 Toggle 组。
                CreateOptionView("true", "正确", false);
                CreateOptionView("false", "错误", false);
            }
        }

        /// <summary>
        /// The object name is set to the id before Bind because submission and restore read the id
        /// back from the toggle's name.
        /// </summary>
        private void CreateOptionView(string id, string labelText, bool allowMultiple)
        {
            DroneQuestionOptionView optionView = Instantiate(optionViewPrefab, optionsRoot, false);
            optionView.name = id;
            optionView.Bind(id, labelText, allowMultiple ? null : optionsGroup);
            if (!isReviewMode)
            {
                // Turning a single-choice or judgement option on submits the answer immediately;
                // multiple-choice options only select, and the scene's submit control sends them.
                // Views built for read-only review get no listener, so rendering a review cannot
                // submit anything.
                optionView.Toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn && !allowMultiple)
                    {
                        SubmitCurrentAnswer();
                    }
                });
            }

            optionViews.Add(optionView);
            optionToggles.Add(optionView.Toggle);
        }

        /// <summary>
        /// In assessment, selected options are only marked Suggested, revealing no correctness. In
        /// study, every correct option is marked Correct, selected or not, and other selected
        /// options Incorrect.
        /// </summary>
        private void ApplySubmittedOptionStates(QuestionRecord question)
        {
            if (question == null)
            {
                return;
            }

            // Ids are compared case-insensitively; a judgement question's right id is its
            // "true"/"false" option, as in the review page and the answer check.
            HashSet<string> correctIds = GetCorrectOptionIds(question);
            foreach (DroneQuestionOptionView optionView in optionViews)
            {
                if (optionView == null)
                {
                    continue;
                }

                if (session.Mode == PracticeMode.Assessment)
                {
                    optionView.SetState(optionView.Toggle != null && optionView.Toggle.isOn
                        ? DroneQuestionOptionState.Suggested
                        : DroneQuestionOptionState.Default);
                }
                else if (correctIds.Contains(optionView.OptionId))
                {
                    optionView.SetState(DroneQuestionOptionState.Correct);
                }
                else if (optionView.Toggle != null && optionView.Toggle.isOn)
                {
                    optionView.SetState(DroneQuestionOptionState.Incorrect);
                }
                else
                {
                    optionView.SetState(DroneQuestionOptionState.Default);
                }
            }
        }

        /// <summary>
        /// Returns false when the session has no saved answer for this question. Toggles are set
        /// without notification so restoring cannot trigger the submit listener. Study answers come
        /// back locked with feedback; assessment answers come back unlocked with blank feedback so
        /// they can be changed.
        /// </summary>
        private bool RestoreCurrentAnswer(QuestionRecord question)
        {
            if (question == null || session == null ||
                !session.TryGetAnswer(question.QuestionId, out PracticeAnswer savedAnswer))
            {
                return false;
            }

            HashSet<string> selectedIds = new HashSet<string>(
                savedAnswer.SelectedOptionIds,
                StringComparer.OrdinalIgnoreCase);
            foreach (Toggle toggle in optionToggles)
            {
                if (toggle != null)
                {
                    toggle.SetIsOnWithoutNotify(selectedIds.Contains(toggle.name));
                }
            }

            if (textAnswerInput != null)
            {
                textAnswerInput.text = savedAnswer.TextAnswer;
            }

            if (session.Mode == PracticeMode.Study)
            {
                if (feedbackLabel != null)
                {
                    feedbackLabel.text = savedAnswer.State == PracticeAnswerState.Correct ? "回答正确"
                        : savedAnswer.State == PracticeAnswerState.Incorrect ? "回答错误" : "需人工判断";
                    feedbackLabel.color = savedAnswer.State == PracticeAnswerState.Correct
                        ? new Color(0.25f, 0.85f, 0.55f)
                        : new Color(1f, 0.55f, 0.35f);
                }

                if (explanationLabel != null)
                {
                    explanationLabel.text = BuildExplanation(question, savedAnswer.State);
                }

                LockAnswerControls(true);
            }
            else
            {
                if (feedbackLabel != null)
                {
                    feedbackLabel.text = string.Empty;
                }

                if (explanationLabel != null)
                {
                    explanationLabel.text = string.Empty;
                }

                LockAnswerControls(false);
            }

            // For an assessment this marks the restored selection as Suggested; for study it shows
            // the correct and incorrect marks.
            ApplySubmittedOptionStates(question);
            return true;
        }

        /// <summary>
        /// Locks both the option toggles and the text input, whichever the question uses.
        /// </summary>
        private void LockAnswerControls(bool locked)
        {
            foreach (Toggle toggle in optionToggles)
            {
                if (toggle != null)
                {
                    toggle.interactable = !locked;
                }
            }

            if (textAnswerInput != null)
            {
                textAnswerInput.interactable = !locked;
            }
        }

        /// <summary>
        /// A null result is logged and the current page stays. Otherwise the timer stops, the
        /// review state and scroll position reset, the summary and item list are rendered, and an
        /// assessment result is saved to history last.
        /// </summary>
        private void ShowResult(PracticeResult result)
        {
            if (result == null)
            {
                EvrenoBankLog.Error("结果界面", "显示失败：考核结果=空", this);
                return;
            }

            StopAssessmentTimer();
            EvrenoBankLog.Info(
                "结果界面",
                $"正在显示：模式={result.Mode}，题库版本={result.BankVersion}，总题数={result.Total}，已答题数={result.Answered}，" +
                $"正确数={result.Correct}，错误数={result.Incorrect}，人工复核数={result.ManualReview}，得分={result.Score}/{result.MaxScore}，" +
                $"得分百分比={result.ScorePercent}，是否通过={result.Passed}，{EvrenoBankLog.Identity(CurrentActiveCode, CurrentMachineCode)}",
                this);

            completedResult = result;
            isReviewMode = false;
            reviewIndex = -1;
            resultScrollPosition = 1f;
            SetResultNavigationVisible(true);
            SetResultBackLabel("返回");
            SetActive(practicePanel, false);
            SetActive(resultPanel, true);
            SetReviewControlsVisible(false);

            if (resultLabel != null)
            {
                // Three outcomes: passed, not passed, or no pass threshold configured for the
                // result.
                string passText = result.HasPassThreshold ? (result.Passed ? "通过" : "未通过") : "未配置合格线";
                var resultBuilder = new System.Text.StringBuilder();
                resultBuilder.AppendLine("理论考核结果");
                if (result.Mode == PracticeMode.Assessment)
                {
                    resultBuilder.AppendLine($"驾照类型：{TheoryLicenseProfiles.Get(result.AssessmentLicense).DisplayName}");
                }
                resultBuilder.AppendLine($"得分 {result.Score} / {result.MaxScore}（{result.ScorePercent}%）");
                resultBuilder.AppendLine($"总题数 {result.Total}　已答 {result.Answered}　未答 {result.Unanswered}");
                // The wrong count adds manual-review answers to incorrect ones, so 3 incorrect and
                // 2 manual review display as 5 wrong.
                resultBuilder.AppendLine($"正确 {result.Correct}　错误 {result.Incorrect + result.ManualReview}");
                resultBuilder.Append(passText);
                resultLabel.text = resultBuilder.ToString();
            }

            RenderResultItems();
            // Saving comes after rendering so a save error appears over the finished result page.
            SaveAssessmentHistory(result);
        }

        /// <summary>
        /// Only assessment results with a coordinator are saved; others log a warning. After a
        /// successful save any running synchronisation coroutine is stopped and a new one started.
        /// </summary>
        private void SaveAssessmentHistory(PracticeResult result)
        {
            if (result == null || result.Mode != PracticeMode.Assessment || examHistoryCoordinator == null)
            {
                EvrenoBankLog.Warning(
                    "界面历史",
                    $"跳过保存：结果为空={result == null}，模式={(result == null ? "<空>" : result.Mode.ToString())}，历史协调器为空={examHistoryCoordinator == null}",
                    this);
                return;
            }

            if (!examHistoryCoordinator.TrySaveCompleted(result, repository, out string saveError))
            {
                EvrenoBankLog.Error(
                    "界面历史",
                    $"保存失败：错误={saveError}，{EvrenoBankLog.Identity(CurrentActiveCode, CurrentMachineCode)}",
                    this);
                SetStatus(string.IsNullOrWhiteSpace(saveError) ? "考核历史保存失败" : saveError, true);
                return;
            }

            EvrenoBankLog.Info(
                "界面历史",
                $"保存完成，准备同步：本地记录数={examHistoryCoordinator.LocalAttempts.Count}，{EvrenoBankLog.Identity(CurrentActiveCode, CurrentMachineCode)}",
                this);
            if (assessmentSyncCoroutine != null)
            {
                StopCoroutine(assessmentSyncCoroutine);
            }
            assessmentSyncCoroutine = StartCoroutine(SynchronizeSavedAssessment());
        }

        /// <summary>
        /// Waits on the coordinator's synchronisation routine; its callback clears the status line
        /// on success or shows the error on failure. The field is reset once the routine finishes.
        /// </summary>
        private IEnumerator SynchronizeSavedAssessment()
        {
            yield return examHistoryCoordinator.SynchronizeNow((success, error) =>
            {
                if (success)
                {
                    EvrenoBankLog.Info(
                        "界面历史",
                        $"同步完成：{EvrenoBankLog.Identity(CurrentActiveCode, CurrentMachineCode)}",
                        this);
                }
                else
                {
                    EvrenoBankLog.Error(
                        "界面历史",
                        $"同步失败：错误={error}，{EvrenoBankLog.Identity(CurrentActiveCode, CurrentMachineCode)}",
                        this);
                }

                SetStatus(success ? string.Empty : error, !success);
            });
            assessmentSyncCoroutine = null;
        }

        /// <summary>
        /// Without a result, root or prefab the summary stays and the list is left empty, with a
        /// warning only when the result has questions. The item matching reviewIndex is marked
        /// current; right after ShowResult the index is -1, so none is.
        /// </summary>
        private void RenderResultItems()
        {
            ClearResultItems();
            if (completedResult == null || resultItemsRoot == null || resultItemPrefab == null)
            {
                if (completedResult != null && completedResult.QuestionResults.Count > 0)
                {
                    SetStatus("结果题目列表未配置，成绩摘要仍可查看", true);
                }
                return;
            }

            for (int i = 0; i < completedResult.QuestionResults.Count; i++)
            {
                QuestionPracticeResult question = completedResult.QuestionResults[i];
                QuestionChapter chapter = repository != null ? repository.FindChapter(question.ChapterId) : null;
                string chapterName = chapter != null ? chapter.DisplayName : question.ChapterId;
                AssessmentResultQuestionItem item = Instantiate(resultItemPrefab, resultItemsRoot, false);
                item.Bind(i, question, chapterName, OpenResultQuestion, i == reviewIndex);
                resultItems.Add(item);
            }

            if (resultScrollRect != null)
            {
                Canvas.ForceUpdateCanvases();
                resultScrollRect.verticalNormalizedPosition = resultScrollPosition;
            }
        }

        /// <summary>
        /// Checks in order that the index is valid, the bank is available, the bank version matches
        /// the result's exactly, the question still exists, and the needed components are assigned.
        /// Any failure shows its reason in place of the question.
        /// </summary>
        private void RenderReviewQuestion()
        {
            SetReviewControlsVisible(true);

            if (completedResult == null || reviewIndex < 0 || reviewIndex >= completedResult.QuestionResults.Count)
            {
                RenderReviewUnavailable("该题回看暂不可用");
                return;
            }

            QuestionPracticeResult result = completedResult.QuestionResults[reviewIndex];
            if (repository == null || !repository.IsAvailable)
            {
                RenderReviewUnavailable("题库当前不可用，无法加载本题");
                return;
            }

            // The ordinal comparison means any difference in version text blocks review, so a
            // result is only shown against the bank version it was produced from.
            if (!string.Equals(completedResult.BankVersion, repository.BankVersion, StringComparison.Ordinal))
            {
                RenderReviewUnavailable("题库版本已变化，本题回看暂不可用");
                return;
            }

            if (!repository.TryGetQuestion(result.QuestionId, out QuestionRecord question))
            {
                RenderReviewUnavailable("题目数据已缺失，本题回看暂不可用");
                return;
            }

            if (questionText == null || feedbackLabel == null || explanationLabel == null ||
                (question.Type != QuestionType.FreeText && (optionsRoot == null || optionViewPrefab == null)))
            {
                RenderReviewUnavailable("回看界面组件未完整配置");
                return;
            }

            QuestionChapter chapter = repository.FindChapter(question.ChapterId);
            if (chapterLabel != null)
            {
                chapterLabel.text = chapter != null ? chapter.DisplayName : question.ChapterId;
            }

            if (progressLabel != null)
            {
                // Uses the question's stored ordinal rather than reviewIndex, so the shown number
                // matches the exam's numbering.
                progressLabel.text = $"{result.Ordinal} / {completedResult.Total}";
            }

            if (questionText != null)
            {
                questionText.text = question.Stem;
            }

            if (questionTypeLabel != null)
            {
                questionTypeLabel.text = GetTypeName(question.Type);
            }

            if (textAnswerInput != null)
            {
                textAnswerInput.SetTextWithoutNotify(result.TextAnswer);
                textAnswerInput.gameObject.SetActive(question.Type == QuestionType.FreeText);
            }

            // Callers set isReviewMode before this runs, so the rebuilt options get no submit
            // listener.
            RebuildOptions(question);

            HashSet<string> selectedIds = new HashSet<string>(
                result.SelectedOptionIds,
                StringComparer.OrdinalIgnoreCase);
            HashSet<string> correctIds = GetCorrectOptionIds(question);

            foreach (DroneQuestionOptionView optionView in optionViews)
            {
                if (optionView == null)
                {
                    continue;
                }

                bool selected = selectedIds.Contains(optionView.OptionId);
                bool correct = correctIds.Contains(optionView.OptionId);

                if (optionView.Toggle != null)
                {
                    optionView.Toggle.SetIsOnWithoutNotify(selected);
                }

                // Correct wins over selected: a correct option is Correct whether or not it was
                // chosen, a chosen wrong option is Incorrect, and the rest are Default.
                optionView.SetState(correct
                    ? DroneQuestionOptionState.Correct
                    : selected ? DroneQuestionOptionState.Incorrect : DroneQuestionOptionState.Default);
            }

            LockAnswerControls(true);
            feedbackLabel.text = GetReviewFeedback(result.State);
            feedbackLabel.color = GetReviewFeedbackColor(result.State);
            explanationLabel.text = BuildExplanation(question, ToAnswerState(result.State));

            if (questionScrollRect != null)
            {
                questionScrollRect.StopMovement();
                Canvas.ForceUpdateCanvases();
                questionScrollRect.verticalNormalizedPosition = 1f;
            }

            SetStatus(string.Empty, false);
        }

        /// <summary>
        /// Like RenderReviewQuestion, but the state is worked out now from the stored snapshot and
        /// the current bank, with no bank version check. The review buttons' interactable states
        /// are set here because SetReviewControlsVisible bases them on completedResult, which
        /// history mode does not use.
        /// </summary>
        private void RenderHistoryReviewQuestion()
        {
            if (historyReviewAttempt == null || historyReviewAttempt.questions == null ||
                reviewIndex < 0 || reviewIndex >= historyReviewAttempt.questions.Count)
            {
                RenderReviewUnavailable("该题历史答案不可用");
                return;
            }

            EvrenoExamQuestionRecord snapshot = historyReviewAttempt.questions[reviewIndex];
            if (repository == null || !repository.IsAvailable ||
                !repository.TryGetQuestion(snapshot.questionId, out QuestionRecord question))
            {
                RenderReviewUnavailable("题目数据不存在，无法查看详情");
                return;
            }

            if (questionText == null || feedbackLabel == null || explanationLabel == null ||
                (question.Type != QuestionType.FreeText && (optionsRoot == null || optionViewPrefab == null)))
            {
                RenderReviewUnavailable("回看界面组件未完整配置");
                return;
            }

            if (modeLabel != null)
            {
                modeLabel.text = "考核历史";
            }

            if (chapterLabel != null)
            {
                chapterLabel.text = GetHistoryChapterName(question);
            }

            if (progressLabel != null)
            {
                // Uses the snapshot's ordinal over the number of stored questions.
                progressLabel.text = $"{snapshot.ordinal} / {historyReviewAttempt.questions.Count}";
            }

            questionText.text = question.Stem;
            if (questionTypeLabel != null)
            {
                questionTypeLabel.text = GetTypeName(question.Type);
            }

            if (textAnswerInput != null)
            {
                textAnswerInput.SetTextWithoutNotify(snapshot.textAnswer ?? string.Empty);
                textAnswerInput.gameObject.SetActive(question.Type == QuestionType.FreeText);
            }

            RebuildOptions(question);
            HashSet<string> selectedIds = new HashSet<string>(
                snapshot.selectedOptionIds ?? new List<string>(),
                StringComparer.OrdinalIgnoreCase);
            HashSet<string> correctIds = GetCorrectOptionIds(question);

            foreach (DroneQuestionOptionView optionView in optionViews)
            {
                if (optionView == null)
                {
                    continue;
                }

                bool selected = selectedIds.Contains(optionView.OptionId);
                bool correct = correctIds.Contains(optionView.OptionId);
                if (optionView.Toggle != null)
                {
                    optionView.Toggle.SetIsOnWithoutNotify(selected);
                }

                optionView.SetState(correct
                    ? DroneQuestionOptionState.Correct
                    : selected ? DroneQuestionOptionState.Incorrect : DroneQuestionOptionState.Default);
            }

            LockAnswerControls(true);
            QuestionPracticeResultState resultState = EvrenoExamHistorySnapshot.Evaluate(snapshot, question);
            feedbackLabel.text = GetReviewFeedback(resultState);
            feedbackLabel.color = GetReviewFeedbackColor(resultState);
            explanationLabel.text = BuildExplanation(question, ToAnswerState(resultState));
            if (questionScrollRect != null)
            {
                questionScrollRect.StopMovement();
                Canvas.ForceUpdateCanvases();
                questionScrollRect.verticalNormalizedPosition = 1f;
            }

            if (reviewPreviousButton != null)
            {
                reviewPreviousButton.interactable = reviewIndex > 0;
            }

            if (reviewNextButton != null)
            {
                reviewNextButton.interactable = reviewIndex < historyReviewAttempt.questions.Count - 1;
            }

            SetStatus(string.Empty, false);
        }

        /// <summary>
        /// Destroys the options, hides the text input and shows the reason in the question,
        /// feedback and status. The progress label shows the stored ordinal in history mode, or
        /// reviewIndex + 1 otherwise, so index 4 shows "5 / total".
        /// </summary>
        private void RenderReviewUnavailable(string message)
        {
            optionToggles.Clear();
            optionViews.Clear();
            DestroyOptionChildren();

            if (questionText != null)
            {
                questionText.text = message;
            }

            if (questionTypeLabel != null)
            {
                questionTypeLabel.text = "回看不可用";
            }

            if (progressLabel != null && reviewIndex >= 0)
            {
                if (historyReviewAttempt?.questions != null && reviewIndex < historyReviewAttempt.questions.Count)
                {
                    progressLabel.text = $"{historyReviewAttempt.questions[reviewIndex].ordinal} / {historyReviewAttempt.questions.Count}";
                }
                else if (completedResult != null)
                {
                    progressLabel.text = $"{reviewIndex + 1} / {completedResult.Total}";
                }
            }

            if (feedbackLabel != null)
            {
                feedbackLabel.text = message;
            }

            if (explanationLabel != null)
            {
                explanationLabel.text = "请返回结果页选择其他题目。";
            }

            if (textAnswerInput != null)
            {
                textAnswerInput.gameObject.SetActive(false);
            }

            SetStatus(message, true);
        }

        /// <summary>
        /// For judgement questions the single correct id is "true" or "false" from JudgementAnswer,
        /// matching the two fixed judgement options. Other types use CorrectOptionIds, and a null
        /// list or question gives an empty set. Matching ignores case.
        /// </summary>
        private static HashSet<string> GetCorrectOptionIds(QuestionRecord question)
        {
            if (question != null && question.Type == QuestionType.Judgement)
            {
                return new HashSet<string>(new[] { question.JudgementAnswer ? "true" : "false" },
                    StringComparer.OrdinalIgnoreCase);
            }

            return new HashSet<string>(question?.CorrectOptionIds ?? Array.Empty<string>(),
                StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Incorrect and any state without its own case share the wrong-answer message.
        /// </summary>
        private static string GetReviewFeedback(QuestionPracticeResultState state)
        {
            switch (state)
            {
                case QuestionPracticeResultState.Correct:
                    return "本题回答正确";
                case QuestionPracticeResultState.ManualReview:
                    return "本题需人工判断";
                case QuestionPracticeResultState.Unanswered:
                    return "本题未作答";
                default:
                    return "本题回答错误";
            }
        }

        private static Color GetReviewFeedbackColor(QuestionPracticeResultState state)
        {
            switch (state)
            {
                case QuestionPracticeResultState.Correct:
                    return new Color(0.337f, 0.851f, 0.608f);
                case QuestionPracticeResultState.ManualReview:
                    return new Color(1f, 0.55f, 0.35f);
                case QuestionPracticeResultState.Unanswered:
                    return new Color(0.72f, 0.78f, 0.82f);
                default:
                    return new Color(1f, 0.42f, 0.42f);
            }
        }

        /// <summary>
        /// Unanswered and any other unmapped state become Invalid.
        /// </summary>
        private static PracticeAnswerState ToAnswerState(QuestionPracticeResultState state)
        {
            switch (state)
            {
                case QuestionPracticeResultState.Correct:
                    return PracticeAnswerState.Correct;
                case QuestionPracticeResultState.Incorrect:
                    return PracticeAnswerState.Incorrect;
                case QuestionPracticeResultState.ManualReview:
                    return PracticeAnswerState.ManualReview;
                default:
                    return PracticeAnswerState.Invalid;
            }
        }

        /// <summary>
        /// Destroys every child under the list root, not only the tracked items, iterating
        /// backwards so indices stay valid while children are removed.
        /// </summary>
        private void ClearResultItems()
        {
            resultItems.Clear();
            if (resultItemsRoot == null)
            {
                return;
            }

            for (int i = resultItemsRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(resultItemsRoot.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Destroy takes effect only at the end of the frame, so each child is first detached from
        /// the shared toggle group, switched off without callbacks and deactivated, keeping the old
        /// options out of the group and the layout until then.
        /// </summary>
        private void DestroyOptionChildren()
        {
            if (optionsRoot == null)
            {
                return;
            }

            for (int i = optionsRoot.childCount - 1; i >= 0; i--)
            {
                GameObject child = optionsRoot.GetChild(i).gameObject;
                Toggle toggle = child.GetComponent<Toggle>();
                if (toggle != null)
                {
                    toggle.group = null;
                    toggle.SetIsOnWithoutNotify(false);
                }

                child.SetActive(false);
                Destroy(child);
            }
        }

        /// <summary>
        /// Drops both the fresh result and any history review without invoking the history close
        /// callback.
        /// </summary>
        private void ClearCompletedResult()
        {
            completedResult = null;
            historyReviewAttempt = null;
            historyReviewClosed = null;
            reviewIndex = -1;
            isReviewMode = false;
            resultScrollPosition = 1f;
            ClearResultItems();
            SetReviewControlsVisible(false);
        }

        private void ShowStudySummary(PracticeResult result)
        {
            SetStatus(string.Empty, false);
        }

        /// <summary>
        /// Free text shows the reference answer; other types list the correct ids joined with "、",
        /// so ids A and C read "正确答案：A、C" and a judgement shows "true" or "false". The stored
        /// explanation follows on a new line, or a placeholder when it is blank.
        /// </summary>
        private string BuildExplanation(QuestionRecord question, PracticeAnswerState state)
        {
            if (question == null)
            {
                return string.Empty;
            }

            string answerText = question.Type == QuestionType.FreeText
                ? "参考答案：" + question.ReferenceAnswer
                : "正确答案：" + string.Join("、", GetCorrectOptionIds(question));
            return answerText + "\n" + (string.IsNullOrWhiteSpace(question.Explanation) ? "暂无解析" : question.Explanation);
        }

        /// <summary>
        /// The first label is always the all-chapters entry; each available chapter adds its
        /// display name and question count, such as "名称（12题）". With an unavailable bank only the
        /// first entry is created.
        /// </summary>
        private void ConfigureChapterButtons()
        {
            if (repository == null)
            {
                return;
            }

            List<string> names = new List<string> { "全部章节" };
            if (repository.IsAvailable)
            {
                names.AddRange(repository.Chapters.Select(c =>
                {
                    int count = repository.GetQuestions(c.ChapterId, true).Count;
                    return $"{c.DisplayName}（{count}题）";
                }));
            }

            ConfigureChapterButtons(names);
        }

        private void ConfigureChapterButtons(IReadOnlyList<string> names)
        {
            ClearChapterButtons();
            if (chapterButtonsRoot == null || chapterButtonPrefab == null || names == null)
            {
                return;
            }

            for (int i = 0; i < names.Count; i++)
            {
                // The index is copied into a local so each click closure keeps its own value
                // instead of sharing the loop variable.
                int chapterIndex = i;
                Button button = Instantiate(chapterButtonPrefab, chapterButtonsRoot);
                // Names run "ChapterButton00", "ChapterButton01" and so on, in label order.
                button.name = $"ChapterButton{chapterIndex:00}";
                button.gameObject.SetActive(true);

                Text label = button.GetComponentInChildren<Text>(true);
                if (label != null)
                {
                    label.text = names[i];
                }

                // 克隆按钮会携带预制体上的 UnityEvent 监听器，先清除再挂载当前按钮的回调。
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => SelectChapterAndStart(chapterIndex));
                chapterButtonInstances.Add(button);
            }

            // 动态克隆出的实例需要立即重建布局，使按钮矩形和可拾取范围同步。
            LayoutRebuilder.ForceRebuildLayoutImmediate(chapterButtonsRoot);
        }

        /// <summary>
        /// Every child under the root is removed, deactivated first because Destroy only completes
        /// at the end of the frame.
        /// </summary>
        private void ClearChapterButtons()
        {
            chapterButtonInstances.Clear();
            if (chapterButtonsRoot == null)
            {
                return;
            }

            for (int i = chapterButtonsRoot.childCount - 1; i >= 0; i--)
            {
                GameObject child = chapterButtonsRoot.GetChild(i).gameObject;
                child.SetActive(false);
                Destroy(child);
            }
        }

        /// <summary>
        /// Button 0 means all chapters and button n means the repository's chapter n - 1, so button
        /// 2 starts the second chapter. An index past the chapter list does nothing.
        /// </summary>
        private void SelectChapterAndStart(int index)
        {
            if (index < 0 || repository == null)
            {
                return;
            }

            if (index == 0)
            {
                StartSelectedMode(string.Empty);
                return;
            }

            int chapterIndex = index - 1;
            if (chapterIndex >= repository.Chapters.Count)
            {
                return;
            }

            StartSelectedMode(repository.Chapters[chapterIndex].ChapterId);
        }

        /// <summary>
        /// Summarises the selected licence's question count, duration and pass mark, or reports an
        /// unavailable bank.
        /// </summary>
        private string GetAssessmentStatus()
        {
            if (repository == null || !repository.IsAvailable)
            {
                return "题库不可用";
            }

            TheoryLicenseProfile profile = TheoryLicenseProfiles.Get(selectedLicense);
            return $"{profile.DisplayName}：{profile.QuestionCount} 题 / {profile.DurationMinutes} 分钟 / {profile.PassingScorePercent} 分合格";
        }

        /// <summary>
        /// Returns at once when there is neither a licence root nor an entry panel. With an
        /// assigned root it looks for a details label and for buttons named "LicenseOption…",
        /// sorted by name; when their count matches the profiles they are configured and the method
        /// ends. Otherwise a panel is built under the entry panel. Later calls find the built panel
        /// and its buttons and take the early return.
        /// </summary>
        private void EnsureLicenseSelectionUi()
        {
            if (licenseSelectionRoot == null && assessmentEntryPanel == null)
            {
                return;
            }

            if (licenseProfiles == null || licenseProfiles.Length == 0)
            {
                licenseProfiles = TheoryLicenseProfiles.GetAll();
            }

            if (licenseSelectionRoot != null)
            {
                if (licenseSelectionDetailsLabel == null)
                {
                    Text[] texts = licenseSelectionRoot.GetComponentsInChildren<Text>(true);
                    for (int i = 0; i < texts.Length; i++)
                    {
                        if (texts[i] != null && texts[i].name == "LicenseSelectionDetails")
                        {
                            licenseSelectionDetailsLabel = texts[i];
                            break;
                        }
                    }
                }

                if (licenseSelectionButtons.Count == 0)
                {
                    // Ordinal name order puts "LicenseOption00" before "LicenseOption01", so
                    // buttons line up with profile indices.
                    Button[] buttons = licenseSelectionRoot.GetComponentsInChildren<Button>(true)
                        .Where(button => button != null && button.name.StartsWith("LicenseOption", StringComparison.Ordinal))
                        .OrderBy(button => button.name)
                        .ToArray();
                    licenseSelectionButtons.AddRange(buttons);
                }

                if (licenseSelectionButtons.Count == licenseProfiles.Length)
                {
                    ConfigureLicenseSelectionButtons();
                    UpdateLicenseSelectionUi();
                    return;
                }
            }

            if (licenseSelectionRoot != null && licenseSelectionButtons.Count == licenseProfiles.Length)
            {
                UpdateLicenseSelectionUi();
                return;
            }

            // The entry start button serves as the clone template for the buttons and as the font
            // source for the labels, so nothing is built without it.
            if (assessmentEntryPanel == null || assessmentStartButton == null)
            {
                return;
            }

            GameObject rootObject = new GameObject("LicenseSelectionPanel", typeof(RectTransform));
            licenseSelectionRoot = rootObject.GetComponent<RectTransform>();
            licenseSelectionRoot.SetParent(assessmentEntryPanel.transform, false);
            licenseSelectionRoot.anchorMin = new Vector2(0.5f, 0.5f);
            licenseSelectionRoot.anchorMax = new Vector2(0.5f, 0.5f);
            licenseSelectionRoot.pivot = new Vector2(0.5f, 0.5f);
            // The panel is 920 by 270 units, centred 135 units above the middle of the entry
            // panel.
            licenseSelectionRoot.anchoredPosition = new Vector2(0f, 135f);
            licenseSelectionRoot.sizeDelta = new Vector2(920f, 270f);

            Text reference = assessmentStartButton.GetComponentInChildren<Text>(true);
            CreateLicenseLabel(licenseSelectionRoot, "LicenseSelectionTitle", "选择驾照类型", reference, 28,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -8f), new Vector2(880f, 44f), TextAnchor.MiddleCenter);

            GameObject buttonsObject = new GameObject("LicenseSelectionButtons", typeof(RectTransform));
            RectTransform buttonsRoot = buttonsObject.GetComponent<RectTransform>();
            buttonsRoot.SetParent(licenseSelectionRoot, false);
            buttonsRoot.anchorMin = new Vector2(0.5f, 1f);
            buttonsRoot.anchorMax = new Vector2(0.5f, 1f);
            buttonsRoot.pivot = new Vector2(0.5f, 1f);
            buttonsRoot.anchoredPosition = new Vector2(0f, -72f);
            buttonsRoot.sizeDelta = new Vector2(880f, 68f);

            // The row's layout sizes its children, so button sizes come from the LayoutElement
            // values set in ConfigureLicenseSelectionButton.
            HorizontalLayoutGroup layout = buttonsObject.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 20f;
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;
            layout.childControlWidth = true;
            layout.childControlHeight = true;

            licenseSelectionDetailsLabel = CreateLicenseLabel(licenseSelectionRoot, "LicenseSelectionDetails", string.Empty, reference, 20,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -166f), new Vector2(880f, 44f), TextAnchor.MiddleCenter);
            licenseSelectionDetailsLabel.color = new Color(0.72f, 0.82f, 0.86f, 1f);

            for (int i = 0; i < licenseProfiles.Length; i++)
            {
                // Buttons already found are reused in order; any missing ones are cloned from the
                // start button into the new row.
                Button button = i < licenseSelectionButtons.Count ? licenseSelectionButtons[i] : null;
                if (button == null)
                {
                    button = Instantiate(assessmentStartButton, buttonsRoot, false);
                    licenseSelectionButtons.Add(button);
                }

                ConfigureLicenseSelectionButton(button, i);
            }

            ConfigureLicenseSelectionButtons();
            UpdateLicenseSelectionUi();
        }

        private void ConfigureLicenseSelectionButtons()
        {
            for (int i = 0; i < licenseSelectionButtons.Count && i < licenseProfiles.Length; i++)
            {
                ConfigureLicenseSelectionButton(licenseSelectionButtons[i], i);
            }
        }

        /// <summary>
        /// Renames the button to "LicenseOption" plus the two-digit index, so later searches find
        /// it, fixes its size at 280 by 68, and replaces its runtime listeners with one that
        /// selects this profile.
        /// </summary>
        private void ConfigureLicenseSelectionButton(Button button, int index)
        {
            if (button == null || index < 0 || index >= licenseProfiles.Length)
            {
                return;
            }

            int profileIndex = index;
            button.name = $"LicenseOption{index:00}";
            button.gameObject.SetActive(true);
            RectTransform buttonRect = button.transform as RectTransform;
            if (buttonRect != null)
            {
                buttonRect.sizeDelta = new Vector2(280f, 68f);
                buttonRect.localScale = Vector3.one;
            }

            // The layout element pins both minimum and preferred sizes and turns off flexible
            // growth, keeping every licence button 280 by 68 inside the row.
            LayoutElement layoutElement = button.GetComponent<LayoutElement>();
            if (layoutElement == null)
            {
                layoutElement = button.gameObject.AddComponent<LayoutElement>();
            }
            layoutElement.minWidth = 280f;
            layoutElement.preferredWidth = 280f;
            layoutElement.minHeight = 68f;
            layoutElement.preferredHeight = 68f;
            layoutElement.flexibleWidth = 0f;
            layoutElement.flexibleHeight = 0f;

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => SelectLicense(profileIndex));

            Text label = button.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.text = licenseProfiles[index].DisplayName;
                label.fontSize = 20;
                label.alignment = TextAnchor.MiddleCenter;
            }

            DisableLicenseLocalization(button);
        }

        /// <summary>
        /// Font, style and colour are copied from the source label so the new labels match the
        /// entry button text. Raycasts are turned off so the labels never take clicks meant for the
        /// controls around them.
        /// </summary>
        private Text CreateLicenseLabel(RectTransform parent, string objectName, string text, Text source,
            int fontSize, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, Vector2 size,
            TextAnchor alignment)
        {
            GameObject labelObject = new GameObject(objectName, typeof(RectTransform), typeof(Text));
            RectTransform rect = labelObject.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = anchoredPosition;
            rect.sizeDelta = size;

            Text label = labelObject.GetComponent<Text>();
            if (source != null)
            {
                label.font = source.font;
                label.fontStyle = source.fontStyle;
                label.color = source.color;
            }
            label.fontSize = fontSize;
            label.alignment = alignment;
            label.horizontalOverflow = HorizontalWrapMode.Wrap;
            label.verticalOverflow = VerticalWrapMode.Overflow;
            label.raycastTarget = false;
            label.text = text;
            return label;
        }

        /// <summary>
        /// Disables every enabled component on the button or its children whose type name contains
        /// "Localize" in any letter case, leaving the profile name written into the label in place.
        /// Only the type name is matched.
        /// </summary>
        private static void DisableLicenseLocalization(Button button)
        {
            if (button == null)
            {
                return;
            }

            Behaviour[] behaviours = button.GetComponentsInChildren<Behaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                Behaviour behaviour = behaviours[i];
                if (behaviour != null && behaviour.GetType().Name.IndexOf("Localize", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    behaviour.enabled = false;
                }
            }
        }

        /// <summary>
        /// Rewrites the details for the selected licence and tints each button whose profile at the
        /// same index is selected; unselected buttons return to white.
        /// </summary>
        private void UpdateLicenseSelectionUi()
        {
            if (licenseProfiles == null || licenseProfiles.Length == 0)
            {
                licenseProfiles = TheoryLicenseProfiles.GetAll();
            }

            TheoryLicenseProfile profile = TheoryLicenseProfiles.Get(selectedLicense);
            if (licenseSelectionDetailsLabel != null)
            {
                licenseSelectionDetailsLabel.text =
                    $"理论题量：{profile.QuestionCount} 题　考试时长：{profile.DurationMinutes} 分钟　合格分数：{profile.PassingScorePercent} 分";
            }

            for (int i = 0; i < licenseSelectionButtons.Count; i++)
            {
                Button button = licenseSelectionButtons[i];
                if (button == null || i >= licenseProfiles.Length)
                {
                    continue;
                }

                bool isSelected = licenseProfiles[i].Type == selectedLicense;
                Image image = button.targetGraphic as Image;
                if (image != null)
                {
                    image.color = isSelected
                        ? new Color(0.20f, 0.78f, 0.86f, 1f)
                        : Color.white;
                }
            }
        }

        /// <summary>
        /// The duration comes from the session's licence, not the current selection, so 40 minutes
        /// gives 2400 seconds.
        /// </summary>
        private void StartAssessmentTimerIfNeeded()
        {
            if (session == null || session.Mode != PracticeMode.Assessment)
            {
                StopAssessmentTimer();
                return;
            }

            TheoryLicenseProfile profile = TheoryLicenseProfiles.Get(session.AssessmentLicense);
            assessmentRemainingSeconds = profile.DurationMinutes * 60f;
            assessmentTimerRunning = true;
            UpdateAssessmentTimerStatus();
        }

        private void StopAssessmentTimer()
        {
            assessmentTimerRunning = false;
            assessmentRemainingSeconds = 0f;
        }

        /// <summary>
        /// The remaining seconds are rounded up, so 59.2 s shows "00:01:00" and the display reaches
        /// "00:00:00" only when time is up.
        /// </summary>
        private void UpdateAssessmentTimerStatus()
        {
            if (!assessmentTimerRunning || statusLabel == null)
            {
                return;
            }

            TimeSpan remaining = TimeSpan.FromSeconds(Mathf.CeilToInt(assessmentRemainingSeconds));
            TheoryLicenseProfile profile = TheoryLicenseProfiles.Get(session.AssessmentLicense);
            SetStatus($"{profile.DisplayName}　剩余时间 {remaining.Hours:00}:{remaining.Minutes:00}:{remaining.Seconds:00}", false);
        }

        /// <summary>
        /// Without a status label every message, including errors and the countdown, is dropped.
        /// </summary>
        private void SetStatus(string message, bool error)
        {
            if (statusLabel == null)
            {
                return;
            }

            // Any non-blank message is shown, errors in the error colour and the rest (licence
            // summary, exam countdown) in white. A blank message clears and hides the label.
            bool visible = !string.IsNullOrWhiteSpace(message);
            statusLabel.text = visible ? message : string.Empty;
            statusLabel.color = error ? new Color(1f, 0.45f, 0.35f) : Color.white;
            statusLabel.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Any type without its own case is labelled as single choice.
        /// </summary>
        private static string GetTypeName(QuestionType type)
        {
            switch (type)
            {
                case QuestionType.MultipleChoice:
                    return "多选题";
                case QuestionType.Judgement:
                    return "判断题";
                case QuestionType.FreeText:
                    return "综合问答";
                default:
                    return "单选题";
            }
        }

        /// <summary>
        /// Adds runtime listeners to the assigned buttons; option, chapter and licence buttons get
        /// theirs when they are built. The module back buttons and the history button get no
        /// listener here.
        /// </summary>
        private void WireEvents()
        {
            if (assessmentStartButton != null)
            {
                assessmentStartButton.onClick.AddListener(EnterAssessmentMode);
            }

            if (startButton != null)
            {
                startButton.onClick.AddListener(StartSelectedMode);
            }

            if (nextButton != null)
            {
                nextButton.onClick.AddListener(NextQuestion);
            }

            if (previousButton != null)
            {
                previousButton.onClick.AddListener(PreviousQuestion);
            }

            if (handInButton != null)
            {
                handInButton.onClick.AddListener(HandInAssessment);
            }

            if (resultRestartButton != null)
            {
                resultRestartButton.onClick.AddListener(RestartFromResult);
            }

            if (resultBackButton != null)
            {
                resultBackButton.onClick.AddListener(BackFromResult);
            }

            if (reviewPreviousButton != null)
            {
                reviewPreviousButton.onClick.AddListener(ReviewPreviousQuestion);
            }

            if (reviewNextButton != null)
            {
                reviewNextButton.onClick.AddListener(ReviewNextQuestion);
            }

            if (reviewBackButton != null)
            {
                reviewBackButton.onClick.AddListener(BackToResultList);
            }
        }

        /// <summary>
        /// Forces Study mode and shows only the chapter page with its back button.
        /// </summary>
        private void ShowChapterSelection()
        {
            // As on the exam entry page, any session in progress is discarded with its timer.
            StopAssessmentTimer();
            CancelPendingAssessmentAdvance();
            session?.Abandon();
            session = null;
            SelectMode(PracticeMode.Study);
            ResetPracticeView();
            SetActive(chapterSelectionPanel, true);
            SetActive(assessmentEntryPanel, false);
            // Clearing the event system's selection drops focus from whatever control was selected
            // on the previous page.
            EventSystem.current?.SetSelectedGameObject(null);
            SetActive(practicePanel, false);
            SetActive(resultPanel, false);
            SetReviewControlsVisible(false);
            if (statusLabel != null)
            {
                statusLabel.gameObject.SetActive(false);
            }

            SetSessionControlsVisible(false);
            if (backToModeSelectionButton != null)
            {
                backToModeSelectionButton.gameObject.SetActive(true);
            }

            SetQuestionActionsVisible(false);
        }

        /// <summary>
        /// Prepares the practice page for a mode with the start and back buttons shown and question
        /// actions hidden; the question area holds the reset placeholder until a session starts.
        /// </summary>
        private void EnterMode(PracticeMode mode)
        {
            SelectMode(mode);
            ResetPracticeView();
            SetActive(chapterSelectionPanel, false);
            SetActive(resultPanel, false);
            SetReviewControlsVisible(false);
            SetActive(practicePanel, !hideUntilStarted || repository == null || repository.IsAvailable);
            SetSessionControlsVisible(true);
            SetQuestionActionsVisible(false);
        }

        /// <summary>
        /// Hides every module page, the status line and the session controls, and stops the
        /// countdown.
        /// </summary>
        private void HideModulePages()
        {
            StopAssessmentTimer();
            SetActive(chapterSelectionPanel, false);
            SetActive(assessmentEntryPanel, false);
            SetActive(practicePanel, false);
            SetActive(resultPanel, false);
            SetReviewControlsVisible(false);
            if (statusLabel != null)
            {
                statusLabel.gameObject.SetActive(false);
            }
            SetSessionControlsVisible(false);
        }

        /// <summary>
        /// Destroys the options and resets the labels to an empty state, with the question text
        /// showing the prompt to start.
        /// </summary>
        private void ResetPracticeView()
        {
            optionToggles.Clear();
            optionViews.Clear();
            DestroyOptionChildren();

            if (chapterLabel != null)
            {
                chapterLabel.text = string.Empty;
            }

            if (progressLabel != null)
            {
                progressLabel.text = "0 / 0";
            }

            if (questionTypeLabel != null)
            {
                questionTypeLabel.text = string.Empty;
            }

            if (questionText != null)
            {
                questionText.text = "点击开始加载题目";
            }

            if (feedbackLabel != null)
            {
                feedbackLabel.text = string.Empty;
            }

            if (explanationLabel != null)
            {
                explanationLabel.text = string.Empty;
            }

            if (textAnswerInput != null)
            {
                textAnswerInput.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The random-order toggle is hidden whatever is passed; start and back follow the
        /// argument.
        /// </summary>
        private void SetSessionControlsVisible(bool visible)
        {
            if (randomOrderToggle != null)
            {
                randomOrderToggle.gameObject.SetActive(false);
            }

            if (startButton != null)
            {
                startButton.gameObject.SetActive(visible);
            }

            if (backToModeSelectionButton != null)
            {
                backToModeSelectionButton.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Next appears only for Study and hand-in only for Assessment, judged from the selected
        /// mode rather than from the session.
        /// </summary>
        private void SetQuestionActionsVisible(bool visible)
        {
            if (previousButton != null)
            {
                previousButton.gameObject.SetActive(visible);
            }

            if (nextButton != null)
            {
                nextButton.gameObject.SetActive(visible && selectedMode == PracticeMode.Study);
            }

            if (handInButton != null)
            {
                handInButton.gameObject.SetActive(visible && selectedMode == PracticeMode.Assessment);
            }
        }

        /// <summary>
        /// The next button's interactable state is judged from completedResult, so in history mode
        /// it is off until RenderHistoryReviewQuestion sets it.
        /// </summary>
        private void SetReviewControlsVisible(bool visible)
        {
            if (reviewPreviousButton != null)
            {
                reviewPreviousButton.gameObject.SetActive(visible);
                reviewPreviousButton.interactable = visible && reviewIndex > 0;
            }

            if (reviewNextButton != null)
            {
                reviewNextButton.gameObject.SetActive(visible);
                reviewNextButton.interactable = visible && completedResult != null && reviewIndex < completedResult.QuestionResults.Count - 1;
            }

            if (reviewBackButton != null)
            {
                reviewBackButton.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Missing references are skipped, so any page field may be left unassigned.
        /// </summary>
        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
            {
                target.SetActive(active);
            }
        }

    }
}
