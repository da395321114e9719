/*
 * Builds in code the theory menu used by the question-bank tests. It has an entry page with study
 * and exam buttons and a closed bank UI with chapter, assessment, practice, result and history
 * pages. It also makes prefab objects for chapter buttons, options, result items and history
 * items. Build wires each controller by setting its serialized fields by name, then activates the
 * menu and steps once, and tests call Activate before entering, as OpenExam does. Each test owns a
 * Backend on its data directory, and Dispose restores the static log switch and the network
 * reachability that tests change. ServerHas seeds exam attempts on the server, and Answer answers
 * the current question like a player.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using DroneUI.QuestionBank;
using DroneUI.QuestionBank.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tests.QuestionBank
{
    /// <summary>The theory menu as the scene holds it: the entry page with Example and the history coordinator, the bank UI root (closed) with its pages, and the history panel.</summary>
    public abstract class BankTest : GameTest
    {
        protected readonly Backend Backend;
        protected Example Example;
        protected DroneQuestionPracticeController Bank;
        protected EvrenoExamHistoryCoordinator Coordinator;
        protected GameObject Menu, Entry, Root, ChapterPage, ExamEntry, Practice, ResultPage, HistoryPanel;
        protected Button StudyEntry, ExamEntryButton, ExamStart, ExamHistory, ExamBack, Back, Submit, Next, Previous, HandIn,
            Restart, ResultBack, ReviewPrevious, ReviewNext, ReviewBack, HistoryClose, HistoryRefresh;
        protected Transform ChapterButtons, Options, ResultItems, HistoryItems;
        protected Text Progress, TypeLabel, Question, Feedback, Explanation, Status, ResultText, HistoryStatistics, HistoryStatus;
        protected InputField TextAnswer;
        protected Toggle RandomOrder;

        /// <summary>
        /// Each test gets its own Backend over its DataDir; Dispose releases it.
        /// </summary>
        protected BankTest() { Backend = new Backend(DataDir); }

        public override void Dispose()
        {
            // The base is disposed before the backend, and the two static settings are reset so
            // the next test starts with bank logging on and the network reachable.
            base.Dispose();
            Backend.Dispose();
            EvrenoBankLog.Enabled = true;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>
        /// Attempts posted by ServerHas carry this identifier as machineCode, so the server ties
        /// them to this device.
        /// </summary>
        protected static string Machine => Drone.DeviceInfoUtility.DeviceUniqueIdentifier;

        private static Text Label(string name, Transform parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        private static Button Btn(string name, Transform parent, string text = "")
        {
            var go = Ui(name, parent);
            var button = go.AddComponent<Button>();
            // Unlike the Menu helper, this button's Image is also its targetGraphic, and its label
            // can carry text.
            button.targetGraphic = go.AddComponent<Image>();
            Label("Text", go.transform, text);
            return button;
        }

        private static GameObject PrefabUi(string name)
        {
            var go = Stubs.Assets.Prefab(Ui(name));
            go.AddComponent<Image>();
            return go;
        }

        /// <summary>Builds the menu (active) and the bank UI (closed), then runs one frame.</summary>
        protected void Build(bool bankLog = true)
        {
            Menu = Ui("TheoryMenu");
            // Inactive while controllers are added and wired, so none of them starts with empty
            // fields; it is activated at the end of Build.
            Menu.SetActive(false);
            Example = Menu.AddComponent<Example>();
            Coordinator = Menu.AddComponent<EvrenoExamHistoryCoordinator>();
            Entry = Ui("TheoryEntry", Menu.transform);
            StudyEntry = Btn("Study", Entry.transform, "理论学习");
            ExamEntryButton = Btn("Exam", Entry.transform, "理论考核");

            Root = Ui("QuestionBankUI", Menu.transform);
            // The bank UI root stays inactive even after the menu is activated; Example receives
            // it as questionBankUiRoot.
            Root.SetActive(false);
            Bank = Root.AddComponent<DroneQuestionPracticeController>();
            // The bank content comes from a Resources asset; Resources.Load returns null when no
            // such asset exists.
            Bank.questionBank = Resources.Load<QuestionBankAsset>("DroneQuestionBank2026");

            ChapterPage = Ui("ChapterSelection", Root.transform);
            ChapterButtons = Ui("Chapters", ChapterPage.transform).transform;
            Back = Btn("Back", Root.transform, "返回");
            var chapterPrefab = PrefabUi("ChapterButton");
            chapterPrefab.AddComponent<Button>();
            Label("Text", chapterPrefab.transform);

            ExamEntry = Ui("AssessmentEntry", Root.transform);
            ExamStart = Btn("Start", ExamEntry.transform, "开始考核");
            ExamHistory = Btn("History", ExamEntry.transform, "考核历史");
            ExamBack = Btn("Back", ExamEntry.transform, "返回");

            Practice = Ui("Practice", Root.transform);
            var mode = Label("Mode", Practice.transform);
            var chapter = Label("Chapter", Practice.transform);
            Progress = Label("Progress", Practice.transform);
            TypeLabel = Label("Type", Practice.transform);
            Question = Label("Question", Practice.transform);
            Options = Ui("Options", Practice.transform).transform;
            var group = Options.gameObject.AddComponent<ToggleGroup>();
            var inputGo = Ui("Answer", Practice.transform);
            inputGo.AddComponent<Image>();
            TextAnswer = inputGo.AddComponent<InputField>();
            TextAnswer.textComponent = Label("Text", inputGo.transform);
            // Ending an edit in the answer field submits, which is how the free-text branch of
            // Answer gets its answer in.
            TextAnswer.onEndEdit.AddListener(_ => Bank.SubmitCurrentAnswer());
            Submit = Btn("Submit", Practice.transform, "提交");
            // Submit is wired here directly as well; Answer clicks it only for multiple choice.
            Submit.onClick.AddListener(Bank.SubmitCurrentAnswer);
            Next = Btn("Next", Practice.transform, "下一题");
            Previous = Btn("Previous", Practice.transform, "上一题");
            HandIn = Btn("HandIn", Practice.transform, "交卷");
            Feedback = Label("Feedback", Practice.transform);
            Explanation = Label("Explanation", Practice.transform);
            Status = Label("Status", Root.transform);
            ReviewPrevious = Btn("ReviewPrevious", Practice.transform);
            ReviewNext = Btn("ReviewNext", Practice.transform);
            ReviewBack = Btn("ReviewBack", Practice.transform);
            RandomOrder = Ui("RandomOrder", Practice.transform).AddComponent<Toggle>();
            RandomOrder.isOn = false;

            var optionPrefab = PrefabUi("Option");
            optionPrefab.AddComponent<Toggle>();
            var option = optionPrefab.AddComponent<DroneQuestionOptionView>();
            // Set writes the option view's label field by name; result and history items are wired
            // the same way below.
            Set(option, "label", Label("Label", optionPrefab.transform));

            ResultPage = Ui("Result", Root.transform);
            ResultText = Label("Summary", ResultPage.transform);
            ResultItems = Ui("Items", ResultPage.transform).transform;
            Restart = Btn("Restart", ResultPage.transform, "重新开始");
            ResultBack = Btn("Back", ResultPage.transform, "返回");
            var resultPrefab = PrefabUi("ResultItem");
            resultPrefab.AddComponent<Button>();
            var resultItem = resultPrefab.AddComponent<AssessmentResultQuestionItem>();
            Set(resultItem, "ordinalLabel", Label("Ordinal", resultPrefab.transform));
            Set(resultItem, "chapterLabel", Label("Chapter", resultPrefab.transform));
            Set(resultItem, "statusLabel", Label("Status", resultPrefab.transform));

            // The history controller sits on its own object, while the panel it opens is a
            // separate sibling under the root.
            var historyHost = Ui("ExamHistory", Root.transform);
            var history = historyHost.AddComponent<EvrenoExamHistoryPanelController>();
            HistoryPanel = Ui("HistoryPanel", Root.transform);
            var list = Ui("List", HistoryPanel.transform);
            HistoryStatistics = Label("Statistics", list.transform);
            HistoryStatus = Label("Status", list.transform);
            HistoryItems = Ui("Items", list.transform).transform;
            HistoryClose = Btn("Close", HistoryPanel.transform, "关闭");
            HistoryRefresh = Btn("Refresh", HistoryPanel.transform, "刷新");
            var itemPrefab = PrefabUi("HistoryItem");
            var itemButton = itemPrefab.AddComponent<Button>();
            var item = itemPrefab.AddComponent<EvrenoExamHistoryListItem>();
            Set(item, "button", itemButton);
            Set(item, "timeLabel", Label("Time", itemPrefab.transform));
            Set(item, "resultLabel", Label("Result", itemPrefab.transform));
            Set(item, "deviceLabel", Label("Device", itemPrefab.transform));
            // The history controller shares the coordinator and the practice controller with
            // Example and Bank, and uses ExamHistory as its open button.
            Set(history, "coordinator", Coordinator);
            Set(history, "practiceController", Bank);
            Set(history, "openButton", ExamHistory);
            Set(history, "historyPanel", HistoryPanel);
            Set(history, "listPanel", list);
            Set(history, "closeButton", HistoryClose);
            Set(history, "refreshButton", HistoryRefresh);
            Set(history, "statisticsLabel", HistoryStatistics);
            Set(history, "statusLabel", HistoryStatus);
            Set(history, "itemsRoot", HistoryItems);
            Set(history, "itemPrefab", item);

            // Leaving the bank through the exit event, the chapter page's back button or the exam
            // entry's back button all routes to Example.Uninit.
            var exit = new UnityEvent();
            exit.AddListener(Example.Uninit);
            // Field names paired with values for the controller; bankLog goes into
            // enableEvrenoBankLog, which BankLogTests turns off.
            var fields = new (string, object)[]
            {
                ("enableEvrenoBankLog", bankLog), ("examHistoryCoordinator", Coordinator), ("randomOrderToggle", RandomOrder),
                ("chapterSelectionPanel", ChapterPage), ("assessmentEntryPanel", ExamEntry), ("assessmentStartButton", ExamStart),
                ("assessmentHistoryButton", ExamHistory), ("assessmentBackButton", ExamBack),
                ("chapterButtonsRoot", (RectTransform)ChapterButtons), ("chapterButtonPrefab", chapterPrefab.GetComponent<Button>()),
                ("backToModeSelectionButton", Back), ("exitRequested", exit), ("practicePanel", Practice), ("modeLabel", mode),
                ("chapterLabel", chapter), ("progressLabel", Progress), ("questionTypeLabel", TypeLabel), ("questionText", Question),
                ("optionsRoot", Options), ("optionsGroup", group), ("optionViewPrefab", option), ("textAnswerInput", TextAnswer),
                ("nextButton", Next), ("previousButton", Previous), ("handInButton", HandIn), ("feedbackLabel", Feedback),
                ("explanationLabel", Explanation), ("statusLabel", Status), ("resultPanel", ResultPage), ("resultLabel", ResultText),
                ("resultItemsRoot", ResultItems), ("resultItemPrefab", resultItem), ("resultRestartButton", Restart),
                ("resultBackButton", ResultBack), ("reviewPreviousButton", ReviewPrevious), ("reviewNextButton", ReviewNext),
                ("reviewBackButton", ReviewBack)
            };
            // Each field is set by name in the listed order while the controller's object is still
            // inactive.
            foreach (var (name, value) in fields) Set(Bank, name, value);
            ExamBack.onClick.AddListener(Example.Uninit);
            Back.onClick.AddListener(Example.Uninit);

            Set(Example, "questionBankUiRoot", Root);
            Set(Example, "externalEntryPanel", Entry);
            Set(Example, "practiceController", Bank);
            // The two entry buttons call Example's configured study and assessment openers.
            StudyEntry.onClick.AddListener(Example.OpenConfiguredTheoryStudy);
            ExamEntryButton.onClick.AddListener(Example.OpenConfiguredTheoryAssessment);
            // Activating last lets Example, the coordinator and the entry page start with all
            // references in place, while the bank UI itself stays closed.
            Menu.SetActive(true);
            Stubs.Player.Step();
        }

        /// <summary>The activation a player did earlier: the only way in behind the code check.</summary>
        protected static void Activate(string code = "EVR-TEST-0001") =>
            Drone.GameManager.Instance.ActiveEvrenoPro(code, true);

        /// <summary>Attempts this machine uploaded in an earlier run (the server stand-in's own sync endpoint).</summary>
        protected void ServerHas(params JObject[] attempts)
        {
            // The body names this machine and lists the attempts as given; a call with none sends
            // an empty array.
            var body = new JObject { ["machineCode"] = Machine, ["attempts"] = new JArray(attempts) };
            using var http = new HttpClient();
            // The call blocks on Result; EnsureSuccessStatusCode throws on a non-success reply,
            // failing the test during setup.
            var reply = http.PostAsync(Backend.Server.Url + "evreno/exam-attempts/sync", new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
            reply.EnsureSuccessStatusCode();
        }

        protected void OpenExam()
        {
            // Build runs with bank logging on, and activation comes before the exam entry click
            // because the code check guards the way in.
            Build();
            Activate();
            Stubs.UI.Click(ExamEntryButton);
            Stubs.Player.Step();
        }

        /// <summary>
        /// Only active option views count, so inactive children under Options are ignored.
        /// </summary>
        protected DroneQuestionOptionView[] OptionViews =>
            Options.GetComponentsInChildren<DroneQuestionOptionView>().Where(o => o.gameObject.activeSelf).ToArray();

        /// <summary>
        /// First throws if no active option has that id.
        /// </summary>
        protected Toggle Option(string id) => OptionViews.First(o => o.OptionId == id).Toggle;

        /// <summary>
        /// Inactive buttons are searched too, and the first one with the name wins.
        /// </summary>
        protected static Button ButtonIn(Transform root, string name) =>
            root.GetComponentsInChildren<Button>(true).First(b => b.name == name);

        /// <summary>Answers the current question as a player would: the right options (or text), or a wrong one; a multiple choice then 提交.</summary>
        protected void Answer(bool right)
        {
            // The session's current question decides what to click.
            var q = Bank.Session.CurrentQuestion;
            switch (q.Type)
            {
                case QuestionType.FreeText:
                    Stubs.UI.Type(TextAnswer, "我的回答");
                    break;
                case QuestionType.Judgement:
                    // The "true" option is picked when JudgementAnswer equals right: a false
                    // statement answered right gives false == true, which is false, so "false" is
                    // clicked, and answering wrong flips each case.
                    Stubs.UI.Click(Option(q.JudgementAnswer == right ? "true" : "false"));
                    break;
                default:
                    // Right clicks every correct option id; wrong clicks only the first option
                    // outside the correct set, and First throws if every option is correct.
                    var ids = right ? q.CorrectOptionIds.ToList() : new() { q.Options.First(o => !q.CorrectOptionIds.Contains(o.Id)).Id };
                    foreach (var id in ids) Stubs.UI.Click(Option(id));
                    // Only multiple choice gets the Submit click; the other option types are left
                    // with their option click alone.
                    if (q.Type == QuestionType.MultipleChoice) Stubs.UI.Click(Submit);
                    break;
            }
        }
    }
}
