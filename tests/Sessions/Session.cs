/*
 * Base for flight session tests. Each test gets a gamepad with saved mode-2 bindings, then builds
 * the parts a session needs as inactive objects turned into prefab assets: drones with camera
 * mounts, a camera rig with virtual cameras, device input, gate courses and HUD canvases. Stick
 * moves one pad control. FlyTo and Turn run simple feedback loops over the sticks each frame until
 * a condition holds or the time limit passes, and centre the sticks afterwards.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using Drone;
using I2.Loc;
using InControl;
using JALSALOR.UIKit;
using Tests.Flight;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Tests.Menu.Menu;

namespace Tests.Sessions
{
    /// <summary>
    /// A flight session as the scene holds it: the controller's drone, camera, device-input and UI
    /// prefabs, the start tagged StartPosition, gate courses; flown through a pad's sticks.
    /// </summary>
    public abstract class SessionTest : FlightTest
    {
        // Pad sticks in mode 2 (FlightScene.SaveBindings): 0 yaw, 1 throttle, 2 roll, 3 pitch, 5 motor, 6 reset.
        protected const int Yaw = 0, Throttle = 1, Roll = 2, Pitch = 3, Motor = 5, Reset = 6;
        /// <summary>
        /// Attached fresh in the constructor; xUnit builds a new instance per test, so every test
        /// flies its own pad.
        /// </summary>
        protected readonly InputDevice Pad;

        protected SessionTest()
        {
            Pad = FlightScene.AttachPad();
            FlightScene.SaveBindings();
        }

        /// <summary>
        /// Passes when the distance is under the tolerance, 0.1 m by default.
        /// </summary>
        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.1f) =>
            Xunit.Assert.True(Vector3.Distance(expected, actual) < tolerance, $"{actual} is not near {expected}");

        /// <summary>
        /// Sets one pad control, numbered as in the constants above, to the value.
        /// </summary>
        protected void Stick(int control, float value) => Stubs.Devices.MoveControl(Pad, control, value);

        /// <summary>
        /// Flies with the pitch and throttle sticks toward a point (ahead of or behind the drone's
        /// heading, at its height) until done, then centres the sticks.
        /// </summary>
        protected bool FlyTo(Rigidbody body, Vector3 target, Func<bool> done, float limit = 30f)
        {
            bool reached = Stubs.Player.RunUntil(() =>
            {
                // The heading flattened onto the ground plane, so the pitch stick works only along
                // it.
                var ahead = Vector3.ProjectOnPlane(body.transform.forward, Vector3.up).normalized;
                var v = body.velocity;
                // Pitch is 0.1 per metre to go along the heading minus 0.15 per m/s along it,
                // clamped to ±0.5. At rest 10 m ahead this gives 1, clamped to 0.5; 2 m ahead at 5
                // m/s it gives 0.2 − 0.75 = −0.55, clamped to −0.5, which brakes.
                Stick(Pitch, Mathf.Clamp(Vector3.Dot(target - body.position, ahead) * 0.1f - Vector3.Dot(v, ahead) * 0.15f, -0.5f, 0.5f));
                // Throttle is 0.8 per metre of height error minus 0.2 per m/s of climb, clamped to
                // ±1, which holds the target height.
                Stick(Throttle, Mathf.Clamp((target.y - body.position.y) * 0.8f - v.y * 0.2f, -1f, 1f));
                return done();
            }, limit);
            // The sticks are centred whether or not done() became true within the limit.
            Stick(Pitch, 0);
            Stick(Throttle, 0);
            return reached;
        }

        /// <summary>Turns with the yaw stick to a heading (degrees, 0 along +z).</summary>
        protected bool Turn(Transform drone, float heading)
        {
            bool turned = Stubs.Player.RunUntil(() =>
            {
                // DeltaAngle gives the signed shortest error in −180..180; from 350° to a heading
                // of 10° it is +20.
                var error = Mathf.DeltaAngle(drone.eulerAngles.y, heading);
                // 0.05 per degree, clamped to ±0.5, so 20° gives 1, clamped to 0.5. The turn
                // counts as done under 2° and gives up after 5 s.
                Stick(Yaw, Mathf.Clamp(error * 0.05f, -0.5f, 0.5f));
                return Mathf.Abs(error) < 2f;
            }, 5f);
            Stick(Yaw, 0);
            return turned;
        }

        /// <summary>Turns a GameObject built inactive into a prefab asset, active in its clones.</summary>
        protected static GameObject Asset(GameObject go)
        {
            // Callers keep the object inactive until here, so no component initialises while
            // fields are still being wired.
            Stubs.Assets.Prefab(go);
            go.SetActive(true);
            return go;
        }

        protected static GameObject Child(GameObject parent, string name, Vector3 local = default)
        {
            var go = new GameObject(name);
            // Parenting without keeping the world position makes local the offset from the parent.
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = local;
            return go;
        }

        private static GameObject WithCameraMounts(GameObject drone)
        {
            // FPVCam sits 5 cm up and 10 cm forward; TPVCam sits 2 m up and 4 m behind.
            Child(drone, "FPVCam", new Vector3(0, 0.05f, 0.1f));
            Child(drone, "TPVCam", new Vector3(0, 2, -4));
            return Asset(drone);
        }

        protected static GameObject FpvPrefab() => WithCameraMounts(FlightScene.FpvDrone(Vector3.zero));

        protected static GameObject ArcadePrefab() => WithCameraMounts(FlightScene.ArcadeDrone(Vector3.zero));

        private static CinemachineVirtualCamera VirtualCamera(GameObject rig, string name)
        {
            var go = Child(rig, name);
            var cam = go.AddComponent<CinemachineVirtualCamera>();
            // Cinemachine keeps a virtual camera's body and aim stages on a child named cm; the
            // transposer and composer fill those stages.
            var stages = Child(go, "cm");
            stages.AddComponent<CinemachineTransposer>();
            stages.AddComponent<CinemachineComposer>();
            return cam;
        }

        protected static GameObject CameraPrefab()
        {
            var rig = new GameObject("CameraRig");
            rig.SetActive(false);
            var cameras = rig.AddComponent<DroneCamera>();
            var main = Child(rig, "Main Camera");
            // The MainCamera tag lets Camera.main find this camera.
            main.tag = "MainCamera";
            cameras.mainCamera = main.AddComponent<Camera>();
            cameras.fpvCamera = VirtualCamera(rig, "FPV");
            cameras.tpvCamera = VirtualCamera(rig, "TPV");
            cameras.fixedCamera = VirtualCamera(rig, "Fixed");
            rig.AddComponent<CameraInputController>();
            return Asset(rig);
        }

        protected static GameObject DeviceInputPrefab()
        {
            var go = new GameObject("DeviceInput");
            go.SetActive(false);
            go.AddComponent<DeviceInputController>();
            return Asset(go);
        }

        protected static Transform Place(string name, Vector3 position, string tag = null)
        {
            var go = new GameObject(name);
            // The tag is set only when given.
            if (tag != null) go.tag = tag;
            go.transform.position = position;
            return go.transform;
        }

        /// <summary>A gate course: gates in list order, each a trigger 6 m wide facing its yaw.</summary>
        protected static PassManager Course(string name, params (Vector3 position, float yaw)[] gates)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            var manager = root.AddComponent<PassManager>();
            manager.audioSource = root.AddComponent<AudioSource>();
            // The pass clip is 0.5 s (22050 samples at 44100 Hz) and the over clip 1 s.
            manager.passClip = AudioClip.Create("pass", 22050, 1, 44100, false);
            manager.overClip = AudioClip.Create("over", 44100, 1, 44100, false);
            manager.passPoints = new List<PassPoint>();
            // One green and one red material, shared by every gate.
            var green = new Material(Shader.Find("Standard")) { name = "Green" };
            var red = new Material(Shader.Find("Standard")) { name = "Red" };
            foreach (var (position, yaw) in gates)
            {
                // Names follow list order, Gate0, Gate1 and so on, from the count before this gate
                // is added.
                var gate = Child(root, "Gate" + manager.passPoints.Count);
                gate.transform.SetPositionAndRotation(position, Quaternion.Euler(0, yaw, 0));
                var point = gate.AddComponent<PassPoint>();
                point.renderer = Child(gate, "Frame").AddComponent<MeshRenderer>();
                point.GreenMat = green;
                point.RedMat = red;
                var trigger = Child(gate, "Trigger");
                var box = trigger.AddComponent<BoxCollider>();
                box.isTrigger = true;
                // 6 × 6 m across and 0.5 m deep; as a child of the gate it faces the gate's yaw.
                box.size = new Vector3(6, 6, 0.5f);
                point.triggerEnterEvent = trigger.AddComponent<TriggerEnterEvent>();
                manager.passPoints.Add(point);
            }
            return manager;
        }

        protected static RectTransform Rect(string name, Transform parent) => (RectTransform)Ui(name, parent).transform;

        private static Slider Range(string name, Transform parent, float min, float max)
        {
            // Limits come from the caller: 0..90 for the top and bottom sliders, −90..90 for tilt.
            var s = Ui(name, parent).AddComponent<Slider>();
            s.minValue = min;
            s.maxValue = max;
            return s;
        }

        private static Joystick Joystick(string name, Transform parent)
        {
            var go = Ui(name, parent);
            var j = go.AddComponent<Joystick>();
            j.joystick = go.AddComponent<Image>();
            j.joystickHandle = Ui("Handle", go.transform).AddComponent<Image>();
            return j;
        }

        /// <summary>The HUD of either flight view: sticks, readouts, horizon, tilt sliders, the gate marker and the pause menu.</summary>
        protected static T Hud<T>(GameObject canvas) where T : UIView
        {
            var root = Ui(typeof(T).Name, canvas.transform);
            ((RectTransform)root.transform).sizeDelta = new Vector2(1920, 1080);
            var view = root.AddComponent<T>();
            Set(view, "leftJoystick", Joystick("Left", root.transform));
            Set(view, "rightJoystick", Joystick("Right", root.transform));
            // Five readout labels, each named after its field.
            foreach (var label in new[] { "batteryLevelLabel", "heightLabel", "velocityLabel", "modelLabel", "valueLabel" })
                Set(view, label, Label(label, root.transform));
            var line = Ui("HLine", root.transform).AddComponent<HorizontalLine>();
            line.content = Rect("Content", line.transform);
            line.canvasGroup = line.gameObject.AddComponent<CanvasGroup>();
            Set(view, "hLine", line);
            Set(view, "backBtn", Btn("Back", root.transform));
            Set(view, "fpsTrans", Rect("Fps", root.transform));
            Set(view, "bottomTrans", Rect("Bottom", root.transform));
            Set(view, "canvasGroup", root.AddComponent<CanvasGroup>());
            Set(view, "topSlider", Range("Top", root.transform, 0, 90));
            Set(view, "bottomSlider", Range("Bottom", root.transform, 0, 90));
            Set(view, "slider", Range("Tilt", root.transform, -90, 90));
            var point = Ui("Marker", root.transform).AddComponent<AlertPointView>();
            point.label = Label("Distance", point.transform);
            Set(view, "alertPointView", point);
            // view as GameView is null unless T is a GameView, so other views get a pause menu
            // without a game view.
            Set(view, "backAlertView", PauseMenu(canvas, view as GameView));
            // The alert view is added to the same canvas.
            Alerts(canvas);
            return view;
        }

        /// <summary>The pause menu with two settings buttons and their views, hidden.</summary>
        protected static BackAlertView PauseMenu(GameObject canvas, GameView gameView)
        {
            var root = Ui("BackAlertView", canvas.transform);
            var menu = root.AddComponent<BackAlertView>();
            menu.canvasGroup = root.AddComponent<CanvasGroup>();
            menu.content = Ui("Content", root.transform).transform;
            menu.backBtn = Btn("Back", menu.content);
            menu.hideBtn = Btn("Hide", menu.content);
            menu.loadingView = Loading(canvas.transform);
            menu.gameView = gameView;
            menu.settingViews = new List<UIView>();
            menu.settingBtns = new List<CustomButton>();
            // The settings views start hidden, and settingBtns[i] pairs with settingViews[i], in
            // the order ControlSetting, AppSetting.
            foreach (var name in new[] { "ControlSetting", "AppSetting" })
            {
                var view = Ui(name, canvas.transform);
                view.SetActive(false);
                menu.settingViews.Add(view.AddComponent<UIView>());
                menu.settingBtns.Add(Custom(name + "Btn", menu.content));
            }
            return menu;
        }

        protected static AlertInfoView Alerts(GameObject canvas)
        {
            var root = Ui("AlertInfoView", canvas.transform);
            var view = root.AddComponent<AlertInfoView>();
            view.items = new List<AlertInfoItem>();
            // One hidden item per alert type. Enum.GetNames lists names by value, so
            // items[(int)type] finds a type's item when the values run from 0 without gaps.
            foreach (var type in Enum.GetNames(typeof(AlertInfoType)))
            {
                var item = Ui(type, root.transform);
                item.SetActive(false);
                var alert = item.AddComponent<AlertInfoItem>();
                alert.label = Label("Text", item.transform);
                view.items.Add(alert);
            }
            return view;
        }

        /// <summary>The UI canvas prefab root, with the event system a scene keeps beside it.</summary>
        protected static GameObject Canvas()
        {
            // Creates an event system only when none exists, so later canvases in the same test
            // reuse it.
            if (EventSystem.current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = Ui("Canvas");
            // The canvas stays inactive until the caller finishes, then Asset or SetActive turns
            // it on.
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            return canvas;
        }

        /// <summary>The training view: the HUD plus the task list, the finished panel, the intro and the next tutorial scenes.</summary>
        protected static GameObject TrainingUi(params string[] nextScenes)
        {
            var canvas = Canvas();
            var view = Hud<TrainingView>(canvas);
            var root = view.gameObject;
            view.taskContainer = Rect("Tasks", root.transform);
            var item = Ui("TaskItem");
            item.SetActive(false);
            var task = item.AddComponent<TaskItem>();
            task.bgImage = item.AddComponent<Image>();
            task.label = Label("Label", item.transform);
            task.finishedColor = Color.green;
            task.unfinishedcolor = Color.gray;
            view.taskItemPrefab = Asset(item).GetComponent<TaskItem>();
            var description = Ui("DescriptionPanel", root.transform);
            description.SetActive(false);
            view.descriptionLabel = Label("Description", description.transform);
            view.finished = Ui("Finished", root.transform);
            // Restart and exit go under bottomTrans, which Hud has already set.
            view.restartBtn = Btn("Restart", view.bottomTrans);
            view.exitBtn = Btn("Exit", view.bottomTrans);
            view.loadingView = Loading(canvas.transform);
            // Scene pairs start at 1: TrainingUi("A", "B") adds (1, A) and (2, B).
            for (int i = 0; i < nextScenes.Length; i++)
                view.loadSceneNameList.Add(new DataPair<int, string> { Value1 = i + 1, Value2 = nextScenes[i] });
            var intro = Ui("Intro", canvas.transform).AddComponent<PreTask>();
            // Localize goes on the intro object beside a Text.
            intro.localize = intro.gameObject.AddComponent<Text>().gameObject.AddComponent<Localize>();
            intro.trainingView = view;
            return Asset(canvas);
        }
    }
}
