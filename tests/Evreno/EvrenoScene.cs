/*
 * Builds the EVRENO scene in code for tests derived from it and flies its drone through the pad's
 * sticks. Manager sets the mode on the game manager and must run before LoadScene, because the
 * mode controller built in BuildScene maps that mode to either the practice root or the exam root.
 * As BuildScene creates each part it stores it in a protected field, so tests can reach the
 * controllers, tasks, voices, cone and dots directly. The static fields of EVRENOSetting and the
 * flight-data cache are put back to their captured values when each test is built and again when
 * it is disposed. The flying helpers set a stick, step frames until a condition holds, and centre
 * the stick again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Drone;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using Tests.Flight;
using Tests.Sessions;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static Tests.Menu.Menu;

namespace Tests.Evreno
{
    /// <summary>
    /// The EVRENO scene as it holds its objects: the mode switch choosing the practice or the exam
    /// root, the drone's start, the cone, the two figure-eight dots, the wind and the voice; flown
    /// through the pad's sticks.
    /// </summary>
    public abstract class EvrenoTest : SessionTest
    {
        /// <summary>
        /// Captured once, with the values they hold when this class is first used; ResetStatics
        /// copies them back field by field.
        /// </summary>
        private static readonly FieldInfo[] SettingStatics = typeof(EVRENOSetting).GetFields(BindingFlags.Public | BindingFlags.Static);
        private static readonly object[] SettingDefaults = SettingStatics.Select(f => f.GetValue(null)).ToArray();

        /// <summary>
        /// Resetting here and again in Dispose means a test starts from the defaults even if an
        /// earlier test stopped before its Dispose ran.
        /// </summary>
        protected EvrenoTest() => ResetStatics();

        public override void Dispose()
        {
            base.Dispose();
            ResetStatics();
        }

        /// <summary>The flight-data cache and the tuning panel's values outlive a scene.</summary>
        private static void ResetStatics()
        {
            // The field is private, so it is cleared through reflection; without this, flight data
            // cached by one test would carry over into the next.
            typeof(FlightDataStorage).GetField("cachedWrapper", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            for (int i = 0; i < SettingStatics.Length; i++) SettingStatics[i].SetValue(null, SettingDefaults[i]);
        }

        /// <summary>
        /// The keys under which the voice controller stores its clips; Speaking reports them as the
        /// key followed by "/Chinese" or "/English".
        /// </summary>
        public static readonly string[] VoiceKeys =
        {
            "已解锁", "已上锁", "请飞到雪糕筒上方开始考核", "自旋开始", "自旋及格", "八字开始",
            "本轮考核不及格,请飞回起飞点重考", "考核次数不足 此次考核不及格", "恭喜你 已完成所有的考核"
        };

        /// <summary>
        /// Collects every text raised through GameManager.onAlertInfo once Manager has subscribed
        /// to it.
        /// </summary>
        protected readonly List<string> Said = new List<string>();

        /// <summary>The DontDestroyOnLoad managers the Start scene leaves: the game manager in the given EVRENO mode, and the audio with its mixer.</summary>
        protected GameManager Manager(EVRENOMode mode, EVRENOExaminationMode exam = EVRENOExaminationMode.POS, int segment = 0)
        {
            // The tuple sets the mode, the exam mode, the segment index, and drone index 0; Rig
            // gives each controller a single drone prefab.
            var gm = Tests.Menu.Menu.Manager(false);
            (gm.evreNoMode, gm.evreNoExaminationMode, gm.evreNoSegmentedExaminationIndex, gm.evrenoDroneIndex) = (mode, exam, segment, 0);
            // The audio manager is built inactive and its private _isDontDestroyOnLoad flag is set
            // on the singleton base before activation, so the flag is already in place when it
            // wakes.
            var go = new GameObject("AudioManager");
            go.SetActive(false);
            var audio = go.AddComponent<AudioManager>();
            audio.audioMixer = new AudioMixer();
            audio.clickSource = go.AddComponent<AudioSource>();
            typeof(MonoSingleton<AudioManager>).GetField("_isDontDestroyOnLoad", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(audio, true);
            go.SetActive(true);
            audio.BackgroundVolume = -10f;
            GameManager.onAlertInfo += (text, _) => Said.Add(text);
            return gm;
        }

        /// <summary>The voice prompts: one clip a language (Chinese, English) for each key.</summary>
        private static VoiceBroadcastController Voice(GameObject parent)
        {
            // Each clip holds 44100 samples, mono, at 44100 Hz, which is one second of sound.
            var voice = Child(parent, "Voice").AddComponent<VoiceBroadcastController>();
            foreach (var key in VoiceKeys)
                voice.audioDatas.Add(new VoiceBroadcastController.AudioData
                {
                    key = key,
                    clips = new List<AudioClip> { AudioClip.Create(key + "/Chinese", 44100, 1, 44100, false), AudioClip.Create(key + "/English", 44100, 1, 44100, false) }
                });
            return voice;
        }

        /// <summary>The clips the voice is playing now.</summary>
        protected static List<string> Speaking(VoiceBroadcastController voice) =>
            voice.audioSources.Where(s => s.isPlaying).Select(s => s.clip.name).ToList();

        /// <summary>
        /// A CustomButton used as a switch, starting in the given on state.
        /// </summary>
        protected static CustomButton Toggle(string name, Transform parent, bool on = false)
        {
            var b = Custom(name, parent);
            b.isOn = on;
            return b;
        }

        /// <summary>
        /// All count toggles share one ToggleGroup, so at most one of them stays on.
        /// </summary>
        private static List<Toggle> Toggles(string name, Transform parent, int count)
        {
            var group = Ui(name, parent).AddComponent<ToggleGroup>();
            var list = new List<Toggle>();
            for (int i = 0; i < count; i++)
            {
                var t = Ui(name + i, group.transform).AddComponent<Toggle>();
                t.group = group;
                list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// A slider with the given range and a 200 by 20 size.
        /// </summary>
        private static Slider Range(string name, Transform parent, float min, float max)
        {
            var s = Ui(name, parent).AddComponent<Slider>();
            (s.minValue, s.maxValue) = (min, max);
            ((RectTransform)s.transform).sizeDelta = new Vector2(200, 20);
            return s;
        }

        /// <summary>
        /// An InputField with an Image and a label as its text component, starting with the given
        /// text.
        /// </summary>
        protected static InputField Field(string name, Transform parent, string text = "")
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            var f = go.AddComponent<InputField>();
            f.textComponent = Label("Text", go.transform);
            f.text = text;
            return f;
        }

        /// <summary>The controls both HUDs share: wind levels, wind directions, the motor switch (on = motors off), and the task list.</summary>
        private static void Controls(UIView view, Transform root, Transform buttons)
        {
            // Fields are set by name; there are three wind levels with the first on, eight
            // directions, and a motor switch that starts on.
            Set(view, "windBtnList", Enumerable.Range(0, 3).Select(i => Toggle("Wind" + i, root, i == 0)).ToList());
            Set(view, "windToggleList", Toggles("Direction", root, 8));
            Set(view, "motorOnBtn", Toggle("Motor", root, true));
            foreach (var label in new[] { "heightErrorLabel", "horizontalErrorLabel", "angleErrorLabel", "speedErrorLabel", "descriptionLabel" })
                Set(view, label, Label(label, root));
            Set(view, "errorPanel", Ui("ErrorPanel", root));
            Set(view, "taskContainer", Rect("Tasks", root));
            // The task item is built inactive and registered as an asset, so the view's copies of
            // it start from this template; finished tasks show green and unfinished ones gray.
            var item = Ui("TaskItem");
            item.SetActive(false);
            var task = item.AddComponent<TaskItem>();
            task.bgImage = item.AddComponent<Image>();
            task.label = Label("Label", item.transform);
            (task.finishedColor, task.unfinishedcolor) = (Color.green, Color.gray);
            Set(view, "taskItemPrefab", Asset(item).GetComponent<TaskItem>());
            // The finished panel starts hidden; restart and exit go under the buttons transform,
            // which is bottomTrans for the practice HUD and failUI for the exam HUD.
            var finished = Ui("Finished", root);
            finished.SetActive(false);
            Set(view, "finished", finished);
            Set(view, "restartBtn", Btn("Restart", buttons));
            Set(view, "exitBtn", Btn("Exit", buttons));
        }

        /// <summary>The scene's drone pieces on a root's controller: prefabs, start, line, trail, camera-height slider, wind inputs.</summary>
        private static void Rig(MonoBehaviour controller, GameObject root, Transform start)
        {
            // Fields are set by name; the line has two points, the fixed-height slider runs from 0
            // to 10, and the angle and speed fields start at "0".
            Set(controller, "fpvDronePrefabs", new[] { ArcadePrefab() });
            Set(controller, "cameraPrefab", CameraPrefab());
            Set(controller, "deviceInputPrefab", DeviceInputPrefab());
            Set(controller, "_startPos", start.gameObject);
            var line = Child(root, "PlayerLine").AddComponent<LineRenderer>();
            line.positionCount = 2;
            Set(controller, "playerLine", line);
            Set(controller, "droneTrail", Child(root, "Trail").transform);
            Set(controller, "fixedHeightSlider", Range("FixedHeight", Ui("Controls", root.transform).transform, 0, 10));
            Set(controller, "angleText", Field("Angle", root.transform, "0"));
            Set(controller, "speedText", Field("Speed", root.transform, "0"));
        }

        /// <summary>
        /// Starts 3 m behind the cone, which sits at the origin, and 0.05 m above the ground.
        /// </summary>
        protected static readonly Vector3 StartAt = new Vector3(0, 0.05f, -3);

        // Scene parts, set as the scene is built.
        protected EVRENOTrainingController Practice;
        protected EVRENOExaminationController Exam;
        protected ExaminationManager Tasks;
        protected SpinningExamination Spin;
        protected FigureEightExamination Eight;
        protected EVRENOSetting Setting, ExamSetting;
        protected EVRENOWindController Wind;
        protected VoiceBroadcastController PracticeVoice, ExamVoice;
        protected Transform Cone;
        protected readonly List<Transform> Dots = new List<Transform>();
        protected GameObject SegmentOne, BvlosCover;
        protected SpinDirectionExamination BothWays;
        protected Toggle RandomWind;

        /// <summary>Registers the EVRENO scene and loads it.</summary>
        protected void LoadScene()
        {
            // Registering BuildScene means the scene's objects are created when it loads; the Step
            // then runs their first frame.
            Stubs.Scenes.Register("EVRENO", BuildScene);
            Stubs.Scenes.Load("EVRENO");
            Stubs.Player.Step();
        }

        private void BuildScene()
        {
            // Cleared first, so loading the scene again does not leave four dots.
            Dots.Clear();
            FlightScene.Ground();
            var start = Place("Start", StartAt, "StartPosition");
            Cone = Place("Cone", Vector3.zero);
            Dots.Add(Place("DotLeft", new Vector3(-6, 0, 0)));
            Dots.Add(Place("DotRight", new Vector3(6, 0, 0)));
            // The wind is built inactive so its three level entries, level 0 being calm, are set
            // before it wakes; it must exist before PracticeRoot, which hooks RandomWind to it.
            var windGo = new GameObject("Wind");
            windGo.SetActive(false);
            Wind = windGo.AddComponent<EVRENOWindController>();
            Wind.EVRENOWindLevelDataList = new List<Vector2> { Vector2.zero, new Vector2(1, 2), new Vector2(3, 4) };
            windGo.SetActive(true);

            // Examination and SegmentedExamination both map to the exam root; the mode controller
            // is activated only after its list is filled.
            var practice = PracticeRoot(start);
            var exam = ExamRoot(start);
            var modes = new GameObject("EVRENOModelGameController");
            modes.SetActive(false);
            modes.AddComponent<EVRENOModelGameController>().loadModelControllerList = new List<DataPair<EVRENOMode, GameObject>>
            {
                new DataPair<EVRENOMode, GameObject> { Value1 = EVRENOMode.Training, Value2 = practice },
                new DataPair<EVRENOMode, GameObject> { Value1 = EVRENOMode.Examination, Value2 = exam },
                new DataPair<EVRENOMode, GameObject> { Value1 = EVRENOMode.SegmentedExamination, Value2 = exam }
            };
            modes.SetActive(true);
        }

        private FigureEightTrainingController FigureEight(GameObject parent)
        {
            // The dots are copied, so a later Dots.Clear leaves this list alone; the 1.5 to 2.5 m
            // band contains the 2 m that TakeOff and ToCone fly at.
            var f = Child(parent, "FigureEight").AddComponent<FigureEightTrainingController>();
            f.dotTranList = new List<Transform>(Dots);
            f.normalHeight = new Vector2(1.5f, 2.5f);
            return f;
        }

        private GameObject PracticeRoot(Transform start)
        {
            var root = new GameObject("Training");
            root.SetActive(false);
            Practice = Child(root, "Controller").AddComponent<EVRENOTrainingController>();
            Rig(Practice, root, start);
            Practice.figureEightTrainingController = FigureEight(root);
            Practice.voiceBroadcastController = PracticeVoice = Voice(root);

            // The practice HUD puts restart and exit under bottomTrans, and the RandomWind toggle
            // forwards its value to Wind.SetRandomAngleDegrees.
            var canvas = Canvas();
            var view = Hud<EVRENOTrainingView>(canvas);
            Controls(view, view.transform, view.bottomTrans);
            view.bvlosBtn = Toggle("BVLOS", view.transform);
            RandomWind = Ui("RandomWind", view.transform).AddComponent<Toggle>();
            RandomWind.onValueChanged.AddListener(Wind.SetRandomAngleDegrees);
            Practice.uiPrefab = canvas;

            // The tuning panel lives on the practice canvas; the exam root builds its own.
            Setting = Tuning(canvas);
            return root;
        }

        /// <summary>The hidden tuning panel: its fields, the fixed-wind switch and an apply button.</summary>
        private static EVRENOSetting Tuning(GameObject canvas)
        {
            // Eleven fields are set by name; WindSpeed starts at "0", and the Apply button calls
            // ApplySetting.
            var setting = Ui("Setting", canvas.transform).AddComponent<EVRENOSetting>();
            setting.Panel = Ui("Panel", setting.transform);
            foreach (var name in new[] { "HeightY", "SpeedX", "SpeedY", "Width", "Angle", "Acceleration", "AccelerationY", "MoveSpeed", "TurnSensitivty", "DriftingSpeed", "DriftingMinSpeed" })
                Set(setting, name, Field(name, setting.Panel.transform));
            setting.WindSpeed = Field("WindSpeed", setting.Panel.transform, "0");
            setting.WindSpeedTog = Ui("WindSpeedTog", setting.Panel.transform).AddComponent<Toggle>();
            Btn("Apply", setting.Panel.transform).onClick.AddListener(setting.ApplySetting);
            return setting;
        }

        /// <summary>
        /// Each item starts at 20 points and deducts at rate 2, so the spin's three items total 60
        /// against a threshold of 50, and the figure-eight's five total 100 against 70.
        /// </summary>
        private static EVRENOTaskScoreManager Scores(SubExamination task, float threshold, params ScoreItem[] items)
        {
            var scores = task.gameObject.AddComponent<EVRENOTaskScoreManager>();
            Set(scores, "configs", items.Select(i => new ScoreConfig { item = i, initialScore = 20, deductionRate = 2 }).ToList());
            Set(scores, "totalFailThreshold", threshold);
            return scores;
        }

        /// <summary>
        /// The title is set by field name; each task starts at its own marker, targets the cone,
        /// checks its start, and counts down 1.
        /// </summary>
        private static T Task<T>(GameObject parent, string title, Transform cone) where T : SubExamination
        {
            var go = Child(parent, title);
            var task = go.AddComponent<T>();
            Set(task, "title", title);
            task.startTrans = Child(go, "StartMarker").transform;
            task.targetTrans = cone;
            task.startCheckStart = true;
            task.countDown = 1;
            return task;
        }

        private GameObject ExamRoot(Transform start)
        {
            var root = new GameObject("Examination");
            root.SetActive(false);
            Exam = Child(root, "Controller").AddComponent<EVRENOExaminationController>();
            Rig(Exam, root, start);
            Exam.voiceBroadcastController = ExamVoice = Voice(root);

            // The exam-mode and segment events: the chosen segment's task root shows, BVLOS covers the view.
            BvlosCover = Child(root, "BvlosCover");
            BvlosCover.SetActive(false);
            // Each exam mode gets its own event, but only BVLOS has a listener, and that listener
            // shows or hides the cover.
            foreach (EVRENOExaminationMode mode in Enum.GetValues(typeof(EVRENOExaminationMode)))
            {
                var e = new ValueNotifiableEvent<EVRENOExaminationMode> { value = mode };
                if (mode == EVRENOExaminationMode.BVLOS) e.onEqualsValueEvent.AddListener(BvlosCover.SetActive);
                Exam.valueNotifiableEventList.Add(e);
            }

            var tasksGo = Child(root, "Tasks");
            Tasks = tasksGo.AddComponent<ExaminationManager>();
            Tasks.voiceBroadcastController = ExamVoice;
            // The spin runs for 20 s and the figure-eight for 60 s; the figure-eight shares one
            // FigureEightTrainingController with the exam controller.
            Spin = Task<SpinningExamination>(tasksGo, "自旋", Cone);
            Spin.taskTimer = 20;
            Scores(Spin, 50, ScoreItem.Height, ScoreItem.Horizontal, ScoreItem.Time);
            Eight = Task<FigureEightExamination>(tasksGo, "八字", Cone);
            Eight.taskTimer = 60;
            Eight.figureEightTrainingController = Exam.figureEightTrainingController = FigureEight(Eight.gameObject);
            // Two trigger gates, each 1 by 6 by 6 m, stand at x = 6 and then x = -6, 6 m in front
            // of the start, and they enter the event list in that order.
            foreach (var at in new[] { new Vector3(6, 2, -6), new Vector3(-6, 2, -6) })
            {
                var gate = Child(Eight.gameObject, "Gate", at);
                var box = gate.AddComponent<BoxCollider>();
                (box.isTrigger, box.size) = (true, new Vector3(1, 6, 6));
                Eight.triggerEnterEventList.Add(gate.AddComponent<TriggerEnterEvent>());
            }
            Scores(Eight, 70, ScoreItem.Height, ScoreItem.Horizontal, ScoreItem.Course, ScoreItem.Speed, ScoreItem.Time);

            // Segment 1 of the segmented exam: its own tasks, a spin each way, in place of the continuous ones.
            SegmentOne = Child(root, "SegmentOne");
            SegmentOne.SetActive(false);
            SegmentOne.AddComponent<ExaminationManager>().voiceBroadcastController = ExamVoice;
            BothWays = Task<SpinDirectionExamination>(SegmentOne, "自旋", Cone);
            BothWays.taskTimer = 30;
            Scores(BothWays, 50, ScoreItem.Height, ScoreItem.Horizontal, ScoreItem.Time);
            var segment = new ValueNotifiableEvent<EVRENOMode> { value = EVRENOMode.SegmentedExamination, value2 = 1 };
            segment.onEqualsValueEvent.AddListener(SegmentOne.SetActive);
            segment.onEqualsValueEvent.AddListener(on => tasksGo.SetActive(!on));
            Exam.evreNoSegmentedExaminationIndexEventList.Add(segment);

            // The track camera sits 20 m above the cone and is shared by the screenshot capture
            // and the exam controller.
            var track = Child(root, "TrackCamera", new Vector3(0, 20, 0));
            var shot = track.AddComponent<ScreenshotCapture>();
            shot.targetCamera = Exam.trackCamera = track.AddComponent<Camera>();
            Exam.uiPrefab = ExamUi(shot);
            // SE1 is the spin, SE2 the two-way spin, and Examination1 and Examination2 are both
            // the figure-eight.
            ExamSetting = Tuning(Exam.uiPrefab); // the tasks' limits come from the panel
            (ExamSetting.SE1, ExamSetting.SE2, ExamSetting.Examination1, ExamSetting.Examination2) = (Spin, BothWays, Eight, Eight);
            return root;
        }

        private static GameObject ExamUi(ScreenshotCapture shot)
        {
            var canvas = Canvas();
            var view = Hud<EVRENOExaminationView>(canvas);
            var root = view.transform;
            // The result panel starts hidden and holds restart and exit.
            view.failUI = Ui("Result", root);
            view.failUI.SetActive(false);
            Controls(view, root, view.failUI.transform);
            foreach (var label in new[] { "taskCountLabel", "taskTimerLabel", "finishedLabel", "flyModelLabel", "subjectLabel" })
                Set(view, label, Label(label, root));
            view.screenshotCapture = shot;
            // Three capture images, three error labels and three capture tabs, one of each per
            // index.
            for (int i = 0; i < 3; i++)
            {
                view.captureRawList.Add(Ui("Capture" + i, root).AddComponent<RawImage>());
                view.ErrvLabelList.Add(Label("Err" + i, root));
            }
            view.captureToggleList = Toggles("CaptureTabs", root, 3);
            view.failLabel = Label("ResultLabel", view.failUI.transform);
            view.flightDataView = DataView(root);

            // The replay view starts hidden, and its progress slider runs from 0 to 1.
            var replay = Ui("Replay", canvas.transform);
            replay.SetActive(false);
            view.replayView = replay.AddComponent<UIFlightReplayView>();
            view.replayView.backBtn = Btn("Back", replay.transform);
            view.replayView.progressSlider = Range("Progress", replay.transform, 0, 1);
            view.replayView.playToggle = Ui("Play", replay.transform).AddComponent<Toggle>();
            return canvas;
        }

        /// <summary>The flight-data detail view: a tab and a panel for each attempt, five score rows a panel.</summary>
        protected static UIFlightDataView DataView(Transform parent)
        {
            // Each panel holds a capture image, result and score labels, a replay button, and five
            // rows with score, maximum-error and average-error labels.
            var root = Ui("FlightData", parent);
            var view = root.AddComponent<UIFlightDataView>();
            view.itemContainer = Ui("Panels", root.transform).transform;
            view.toggleContainer = Ui("Tabs", root.transform).transform;
            var item = Ui("Panel");
            item.SetActive(false);
            var panel = item.AddComponent<UIFlightDataItem>();
            panel.captureImage = Ui("Capture", item.transform).AddComponent<RawImage>();
            panel.resultText = Label("Result", item.transform);
            panel.scoreText = Label("Score", item.transform);
            panel.replayBtn = Btn("Replay", item.transform);
            panel.scoreItemList = new List<ScoreItemUI>();
            for (int i = 0; i < 5; i++)
            {
                var row = Ui("Row" + i, item.transform).AddComponent<ScoreItemUI>();
                (row.scoreText, row.maxErrorText, row.avgErrorText) = (Label("Score", row.transform), Label("Max", row.transform), Label("Avg", row.transform));
                panel.scoreItemList.Add(row);
            }
            view.itemPrefab = Stubs.Assets.Prefab(item).GetComponent<UIFlightDataItem>(); // panels show through their tabs
            var tab = Ui("Tab");
            tab.SetActive(false);
            tab.AddComponent<Toggle>();
            Label("Title", tab.transform);
            view.togglePrefab = Asset(tab).GetComponent<Toggle>();
            return view;
        }

        /// <summary>Steps frames while real time passes until the condition holds (the exam's countdown waits real seconds).</summary>
        protected static bool RealtimeUntil(Func<bool> condition, float limitSeconds = 3f)
        {
            // Checks the condition before each frame and fails once the limit has passed; with 5
            // ms sleeps, the 3 s default allows at most about 600 frames.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > limitSeconds) return false;
                Stubs.Player.Step();
                System.Threading.Thread.Sleep(5);
            }
            return true;
        }

        // ---- Flying ----

        /// <summary>Motors on with the HUD switch, then up to 2 m.</summary>
        protected void TakeOff(UIView view)
        {
            // Two frames run after the switch before climbing, and the climb must finish within
            // ClimbTo's default 20 s.
            MotorSwitch(view);
            Stubs.Player.Step(2);
            Xunit.Assert.True(ClimbTo(2f));
        }

        /// <summary>Flies ahead to over the cone until the task's start check passes.</summary>
        protected bool ToCone(SubExamination task) => FlyTo(Body, new Vector3(0, 2, 0), () => task.isStart);

        /// <summary>Yaws at full stick one way until done.</summary>
        protected bool Spinning(float stick, Func<bool> done, float limit = 20f)
        {
            // The yaw stick is centred afterwards even when the limit runs out.
            Stick(Yaw, stick);
            bool ok = Stubs.Player.RunUntil(done, limit);
            Stick(Yaw, 0);
            return ok;
        }

        /// <summary>
        /// Uses the practice player while the practice controller is active, otherwise the exam
        /// player.
        /// </summary>
        protected Rigidbody Body => (Practice != null && Practice.isActiveAndEnabled ? Practice.player : Exam.player).GetComponent<Rigidbody>();

        /// <summary>Turns the motors on with the HUD's motor switch.</summary>
        protected static void MotorSwitch(UIView view) => Stubs.UI.Click(Get<CustomButton>(view, "motorOnBtn"));

        /// <summary>Climbs or sinks with the throttle stick to a height, then centres it.</summary>
        protected bool ClimbTo(float height, float limit = 20f)
        {
            // Holds the starting x and z, and counts as done within 0.1 m of the height with a
            // vertical speed under 0.1.
            var body = Body;
            return FlyTo(body, new Vector3(body.position.x, height, body.position.z),
                () => Mathf.Abs(body.position.y - height) < 0.1f && Mathf.Abs(body.velocity.y) < 0.1f, limit);
        }

        /// <summary>
        /// Gives the horizontal unit direction; a straight-up vector gives zero.
        /// </summary>
        protected static Vector3 Flat(Vector3 v) => Vector3.ProjectOnPlane(v, Vector3.up).normalized;

        /// <summary>
        /// Flies a circle of the given radius round a centre at a steady speed (clockwise seen from
        /// above when the centre is on the right), yawing with the path, until done.
        /// </summary>
        protected bool Circle(Vector3 centre, float radius, bool clockwise, float speed, Func<bool> done, float limit = 60f)
        {
            var body = Body;
            var drone = body.GetComponent<DroneController>();
            bool finished = Stubs.Player.RunUntil(() =>
            {
                var p = body.position;
                var outward = new Vector3(p.x - centre.x, 0, p.z - centre.z);
                float r = outward.magnitude;
                outward /= r;
                // Example: centre at the origin, drone at (6, 0, 0), so outward is (1, 0, 0) and
                // up × outward is (0, 0, -1); going south from the east point is clockwise seen
                // from above.
                var tangent = clockwise ? Vector3.Cross(Vector3.up, outward) : Vector3.Cross(outward, Vector3.up);
                var heading = Flat(body.transform.forward);
                float headingError = Vector3.SignedAngle(heading, tangent, Vector3.up) * Mathf.Deg2Rad;
                float forward = Vector3.Dot(body.velocity, heading);
                // Feed-forward turn of forward speed over radius (3 m/s on 6 m gives 0.5 rad/s),
                // plus 1.5 per metre off the radius and 2 per radian of heading error, scaled by
                // turnSensitivty.
                float rate = (clockwise ? 1 : -1) * (Mathf.Max(forward, 0) / radius + 1.5f * (r - radius)) + 2f * headingError;
                Stick(Yaw, Mathf.Clamp(rate / drone.turnSensitivty, -1, 1));
                // Pitch is speed over forwardSpeed plus 0.3 per m/s of shortfall, clamped to 0 to
                // 1, so the stick never pushes backward.
                Stick(Pitch, Mathf.Clamp(speed / drone.forwardSpeed + (speed - forward) * 0.3f, 0, 1));
                return done();
            }, limit);
            // Both sticks are centred whether or not the circle finished.
            Stick(Yaw, 0);
            Stick(Pitch, 0);
            return finished;
        }
    }
}
