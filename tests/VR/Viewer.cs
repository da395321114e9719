/*
 * Shared setup for the phone VR viewer tests. Build assembles a world with camera, event system,
 * HUD canvas and rig (display, head pivot, tracking and two eyes), and BuildOverlay adds the
 * adjustment overlay and the controller's option list. All references are assigned while the world
 * object is inactive, so each component wakes at the final activation with its references set and
 * its VR parts off. A module initializer clears the preferences' static state on each engine
 * reset, so pending values do not carry from one test to the next. Stick feeds the controller's
 * axes one frame at a time.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using PortableVR;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Tests.Menu.Menu;

namespace Tests.VR
{
    /// <summary>
    /// Tests of the phone VR viewer, built as the drone scene holds it: the game's camera and HUD canvas, the rig
    /// (switch opted in, stereo display, head pivot with tracking and the two eyes) and the adjustment
    /// overlay nested in the HUD, its buttons wired to the adjustment UI as the inspector wires them.
    /// </summary>
    public abstract class ViewerTest : GameTest
    {
        /// <summary>
        /// Holds each piece Build creates so a test can drive the controls and inspect cameras,
        /// canvases and event systems directly.
        /// </summary>
        protected sealed class Viewer
        {
            public Camera Source, Left, Right;
            public Canvas Hud, Overlay;
            public GameObject Head, Panel, ShowButton, ModeButton, FpsOverlay;
            public PortableVRRig Rig;
            public PortableVRDisplay Display;
            public PortableVRHeadTracking Tracking;
            public PortableVRAdjustmentUI Adjust;
            public PortableVRControllerUI Controller;
            public TextMesh Status;
            public EventSystem GameEvents, OverlayEvents;
            /// <summary>
            /// Indexed 0 spacing, 1 height, 2 scale, the order that the slider ranges and listeners
            /// below follow.
            /// </summary>
            public Slider[] Sliders = new Slider[3];
            public TMP_Text[] Values = new TMP_Text[3];
            public TMP_Text ModeLabel, FpsLabel;
            public Toggle FpsToggle;
            public Button ShowHide, Reset, Hide, IncreaseHeight, DecreaseScale;
        }

        /// <summary>Pending preferences live in statics, as in one process; every engine reset clears them.</summary>
        [ModuleInitializer]
        internal static void ResetPreferencesWithTheEngine() => Stubs.Engine.ResetHooks += () =>
        {
            // Each static non-public field that is not a constant is reset to its type's zero
            // value: a default instance for value types, null otherwise.
            foreach (var f in typeof(PortableVRPreferences).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (!f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? System.Activator.CreateInstance(f.FieldType) : null);
        };

        protected static Viewer Build(Vector3? adjustment = null, bool optInSwitch = true)
        {
            var v = new Viewer();
            var world = new GameObject("World");
            // The world stays inactive until everything is assigned, so Awake and OnEnable on the
            // rig, display, tracking and overlay run only at the activation at the end, with every
            // reference set.
            world.SetActive(false);
            v.Source = new GameObject("DroneCamera").AddComponent<Camera>();
            v.Source.transform.SetParent(world.transform, false);
            // Tagged MainCamera so a lookup by tag finds it; ViewerRuleTests moves the tag to a
            // camera spawned later.
            v.Source.gameObject.tag = "MainCamera";
            v.Source.nearClipPlane = 0.05f;
            v.Source.farClipPlane = 500f;
            // A non-default pose and clip planes keep the source camera distinguishable from a
            // freshly created one.
            v.Source.transform.position = new Vector3(1f, 2f, 3f);
            v.Source.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            v.GameEvents = new GameObject("EventSystem").AddComponent<EventSystem>();
            v.GameEvents.transform.SetParent(world.transform, false);

            v.Hud = Ui("HUD", world.transform).AddComponent<Canvas>();
            var rigGo = new GameObject("PortableVR");
            rigGo.transform.SetParent(world.transform, false);
            v.Display = rigGo.AddComponent<PortableVRDisplay>();
            // The display, head pivot, tracking, listener and eyes start off, the state outside
            // VR; ViewerRuleTests expects the pivot inactive and the left eye disabled again after
            // a failed entry.
            v.Display.enabled = false;
            v.Head = new GameObject("HeadPivot");
            v.Head.transform.SetParent(rigGo.transform, false);
            v.Head.SetActive(false);
            v.Tracking = v.Head.AddComponent<PortableVRHeadTracking>();
            v.Tracking.enabled = false;
            v.Status = new GameObject("Status").AddComponent<TextMesh>();
            v.Status.transform.SetParent(v.Head.transform, false);
            var listener = v.Head.AddComponent<AudioListener>();
            listener.enabled = false;
            v.Left = Eye("LeftEye", v.Head.transform);
            v.Right = Eye("RightEye", v.Head.transform);
            Set(v.Tracking, "statusText", v.Status);
            Set(v.Display, "sourceCamera", v.Source);
            Set(v.Display, "leftEye", v.Left);
            Set(v.Display, "rightEye", v.Right);
            Set(v.Display, "headPivot", v.Head);
            Set(v.Display, "headListener", listener);
            // The HUD appears here and again as the rig's screen elements; the overlay canvas is
            // its child but is in neither list.
            Set(v.Display, "hiddenScreenElements", new Behaviour[] { v.Hud });
            // The shaders carry only names; ViewerRuleTests clears the URP one to make drawing
            // fail.
            Set(v.Display, "distortionShader", new Shader { name = "PortableVR/Distortion" });
            Set(v.Display, "urpDistortionShader", new Shader { name = "PortableVR/Distortion URP" });
            Set(v.Display, "urpSettings", new PortableVRUrpSettings());
            // Defaults to spacing 0, height 0 and scale 1; ViewerRuleTests passes values outside
            // the slider ranges and expects them clamped.
            Set(v.Display, "imageAdjustment", adjustment ?? new Vector3(0f, 0f, 1f));

            v.Rig = rigGo.AddComponent<PortableVRRig>();
            Set(v.Rig, "display", v.Display);
            Set(v.Rig, "headTracking", v.Tracking);
            Set(v.Rig, "screenElements", new Behaviour[] { v.Hud });
            // Without the opt-in the field is left unassigned and keeps whatever the component
            // holds.
            if (optInSwitch) Set(v.Rig, "allowModeSwitchUI", true);
            // Built before activation so the adjustment UI and controller are pointed at the
            // overlay before anything wakes.
            BuildOverlay(v, rigGo);
            world.SetActive(true);
            return v;
        }

        /// <summary>The controller's sticks as its input sends them each frame: left stick (x, y) selects, right stick x adjusts.</summary>
        protected static void Stick(Viewer v, float x, float y, float adjust, int frames = 1)
        {
            // All three axes are sent before each step, so the controller gets fresh input on
            // every frame; between calls the last samples are left to age.
            for (int i = 0; i < frames; i++)
            {
                v.Controller.SetSelectHorizontalAxis(x);
                v.Controller.SetSelectAxis(y);
                v.Controller.SetAdjustAxis(adjust);
                Stubs.Player.Step();
            }
        }

        private static Camera Eye(string name, Transform head)
        {
            var eye = new GameObject(name).AddComponent<Camera>();
            eye.transform.SetParent(head, false);
            // Left disabled; the tests expect the eyes off outside VR.
            eye.enabled = false;
            return eye;
        }

        /// <summary>The overlay canvas sits in the HUD; its panel holds a row per setting, then the frame-rate toggle and reset.</summary>
        private static void BuildOverlay(Viewer v, GameObject rigGo)
        {
            v.Adjust = rigGo.AddComponent<PortableVRAdjustmentUI>();
            v.Overlay = Ui("VROverlay", v.Hud.transform).AddComponent<Canvas>();
            // Inactive at first; outside VR without a mode button the rule test expects it to stay
            // away.
            v.Overlay.gameObject.SetActive(false);
            var safe = (RectTransform)Ui("Safe", v.Overlay.transform).transform;
            var panel = (RectTransform)Ui("Panel", safe).transform;
            panel.sizeDelta = new Vector2(600, 500);
            v.Panel = panel.gameObject;
            v.ShowHide = Btn("Show", safe);
            v.ShowButton = v.ShowHide.gameObject;
            var mode = Btn("Mode", safe);
            v.ModeButton = mode.gameObject;
            v.ModeLabel = Ui("ModeLabel", mode.transform).AddComponent<TextMeshProUGUI>();
            v.FpsOverlay = Ui("Fps", safe);
            v.FpsLabel = Ui("FpsLabel", v.FpsOverlay.transform).AddComponent<TextMeshProUGUI>();
            // Slider ranges in index order: spacing ±0.2, height ±0.3, scale 0.4 to 1.2; the
            // adjustment tests expect the display clamped to these same bounds.
            var ranges = new[] { (-0.2f, 0.2f), (-0.3f, 0.3f), (0.4f, 1.2f) };
            for (int i = 0; i < 3; i++)
            {
                var slider = Ui("Slider" + i, panel).AddComponent<Slider>();
                slider.minValue = ranges[i].Item1;
                slider.maxValue = ranges[i].Item2;
                // Rows sit 75 apart at y 150, 75 and 0 within the 600 by 500 panel.
                Place(slider, 0, 150 - 75 * i, 300);
                v.Sliders[i] = slider;
                v.Values[i] = Ui("Value" + i, panel).AddComponent<TextMeshProUGUI>();
            }
            v.Sliders[0].onValueChanged.AddListener(v.Adjust.SetSpacing);
            v.Sliders[1].onValueChanged.AddListener(v.Adjust.SetHeight);
            v.Sliders[2].onValueChanged.AddListener(v.Adjust.SetScale);
            v.IncreaseHeight = Btn("HeightUp", panel);
            // The height button sits right of the height row at y 75, the scale button left of the
            // scale row at y 0.
            Place(v.IncreaseHeight, 220, 75, 60);
            v.DecreaseScale = Btn("ScaleDown", panel);
            Place(v.DecreaseScale, -220, 0, 60);
            v.FpsToggle = Ui("FpsToggle", panel).AddComponent<Toggle>();
            // The toggle takes the row at -75, and reset and hide share the row at -150.
            Place(v.FpsToggle, 0, -75, 300);
            v.Reset = Btn("Reset", panel);
            Place(v.Reset, -100, -150, 150);
            v.Hide = Btn("Hide", panel);
            Place(v.Hide, 100, -150, 150);
            v.IncreaseHeight.onClick.AddListener(v.Adjust.IncreaseHeight);
            v.DecreaseScale.onClick.AddListener(v.Adjust.DecreaseScale);
            v.FpsToggle.onValueChanged.AddListener(v.Adjust.SetFrameRateVisible);
            v.Reset.onClick.AddListener(v.Adjust.ResetSettings);
            v.Hide.onClick.AddListener(v.Adjust.HideSettings);
            v.ShowHide.onClick.AddListener(v.Adjust.ShowHideSettings);
            mode.onClick.AddListener(v.Adjust.ToggleVRMode);
            v.OverlayEvents = new GameObject("OverlayEventSystem").AddComponent<EventSystem>();
            v.OverlayEvents.transform.SetParent(rigGo.transform, false);
            // Starts inactive; in VR the rule test expects it enabled and the game's event system
            // disabled.
            v.OverlayEvents.gameObject.SetActive(false);

            Set(v.Adjust, "display", v.Display);
            Set(v.Adjust, "rig", v.Rig);
            Set(v.Adjust, "canvas", v.Overlay);
            Set(v.Adjust, "safeRoot", safe);
            Set(v.Adjust, "panel", panel);
            Set(v.Adjust, "showButton", v.ShowButton);
            Set(v.Adjust, "modeButton", v.ModeButton);
            Set(v.Adjust, "modeLabel", v.ModeLabel);
            Set(v.Adjust, "fpsLabel", v.FpsLabel);
            Set(v.Adjust, "fpsOverlay", v.FpsOverlay);
            Set(v.Adjust, "sliders", v.Sliders);
            Set(v.Adjust, "values", v.Values);
            Set(v.Adjust, "fpsToggle", v.FpsToggle);
            Set(v.Adjust, "overlayEventSystem", v.OverlayEvents);
            Set(v.Rig, "adjustmentUI", v.Adjust);

            v.Controller = rigGo.AddComponent<PortableVRControllerUI>();
            Set(v.Controller, "ui", v.Adjust);
            Set(v.Controller, "canvas", v.Overlay);
            var options = new System.Collections.Generic.List<PortableVRControllerUI.Option>();
            // Eight options in navigation order, so one downward push from the spacing slider
            // selects the height slider, as the stick test checks; each highlights its own Graphic
            // and moves 0.05 per adjustment step.
            foreach (Selectable control in new Selectable[] { v.Sliders[0], v.Sliders[1], v.IncreaseHeight, v.DecreaseScale, v.Sliders[2], v.FpsToggle, v.Reset, v.Hide })
                options.Add(new PortableVRControllerUI.Option { control = control, highlight = control.GetComponent<Graphic>(), step = 0.05f });
            Set(v.Controller, "options", options.ToArray());
        }

        private static void Place(Component control, float x, float y, float width)
        {
            // The cast expects the control to have a RectTransform; every row is 50 high.
            var rect = (RectTransform)control.transform;
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(width, 50);
        }
    }
}
