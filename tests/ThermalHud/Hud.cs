/*
 * Hud holds references into the thermal demo scene and finds HUD children by path relative to the
 * DroneHudController's object. HudTest.BuildHud builds that scene. Path walks a slash path and
 * creates each missing RectTransform node, so helpers that name the same parent share it. Tog and
 * Btn add a control with an Image as its target graphic. Box makes the collider objects used as
 * ground, target and walls.
 */
using DroneUI.ThermalVision;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.ThermalHud
{
    /// <summary>The thermal demo scene: the HUD canvas with the children DroneHudController finds, the demo drone
    /// carrying its camera, a ground and a recognition target ahead of the drone.</summary>
    public sealed class Hud
    {
        public DroneHudController Controller;
        public SimpleDroneController Drone;
        public Camera Camera;
        public GameObject Target;
        public RawImage MiniMap;
        public Image DroneMarker, TargetMarker;

        /// <summary>
        /// Transform.Find returns null for a missing path, so Get and Text then throw rather than
        /// return a value.
        /// </summary>
        public Transform Find(string path) => Controller.transform.Find(path);
        public T Get<T>(string path) where T : Component => Find(path).GetComponent<T>();
        public string Text(string path) => Get<Text>(path).text;
    }

    public abstract class HudTest : GameTest
    {
        /// <summary>The UI object at the slash path under root, made with its missing parents.</summary>
        private static GameObject Path(string path, Transform root)
        {
            var node = root;
            foreach (var name in path.Split('/'))
            {
                // An existing child is reused, so for example CameraAngleButton and
                // CameraAngleButton/CameraAngleText end up under one button.
                var child = node.Find(name);
                if (child == null)
                {
                    child = new GameObject(name, typeof(RectTransform)).transform;
                    // Passing false keeps the child's default local layout instead of adjusting it
                    // to keep its world position.
                    child.SetParent(node, false);
                }
                node = child;
            }
            return node.gameObject;
        }

        private static Toggle Tog(string path, Transform root)
        {
            var go = Path(path, root);
            var t = go.AddComponent<Toggle>();
            t.targetGraphic = go.AddComponent<Image>();
            return t;
        }

        private static Button Btn(string path, Transform root, Vector2 at = default)
        {
            var go = Path(path, root);
            var rt = (RectTransform)go.transform;
            // The 80 px size gives the button a hit area. The zoom buttons are placed at distinct
            // positions, (700, 0) and (700, -200), so a touch at one's screen point does not also
            // land on the other.
            rt.anchoredPosition = at;
            rt.sizeDelta = new Vector2(80, 80);
            var b = go.AddComponent<Button>();
            b.targetGraphic = go.AddComponent<Image>();
            return b;
        }

        protected static GameObject Box(string name, Vector3 at, Vector3 size, bool rendered = false)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().size = size;
            if (rendered)
            {
                // A rendered box is scaled to its size with a unit collider, so its collider
                // covers the same space as an unrendered box's sized collider, and it also gets a
                // MeshRenderer.
                go.transform.localScale = size;
                go.GetComponent<BoxCollider>().size = Vector3.one;
                go.AddComponent<MeshRenderer>();
            }
            return go;
        }

        /// <summary>Builds the scene inactive, sets the references, then activates it as a scene load does; the HUD
        /// is initialised by the drone's Start in the first frame.</summary>
        protected static Hud BuildHud()
        {
            var h = new Hud();
            var root = new GameObject("DroneHud", typeof(RectTransform));
            root.SetActive(false);
            root.AddComponent<Canvas>();
            foreach (var p in new[] { "TopMenuPanel/MeasurementToggle", "TopMenuPanel/CompassToggle", "TopMenuPanel/RecognizeToggle",
                         "LeftMenuPanel/InfraredToggle", "LeftMenuPanel/ZoomToggle" })
                Tog(p, root.transform);
            // The zoom toggle starts on, so zoom input works until a test switches it off.
            root.transform.Find("LeftMenuPanel/ZoomToggle").GetComponent<Toggle>().isOn = true;
            Btn("CameraAngleButton", root.transform);
            Path("CameraAngleButton/CameraAngleText", root.transform).AddComponent<Text>();
            Path("CameraAngleButton/CameraAngleImage", root.transform).AddComponent<Image>();
            foreach (var a in new[] { "0", "45", "90" })
            {
                Btn("CameraAngleButtonPanel/CameraAngle" + a + "Button", root.transform);
                Path("CameraAngleButtonPanel/CameraAngle" + a + "Button/CameraAngleText", root.transform).AddComponent<Text>();
                Path("CameraAngleButtonPanel/CameraAngle" + a + "Button/CameraAngleImage", root.transform).AddComponent<Image>();
            }
            Btn("Zoom", root.transform);
            Btn("ZoomButtonPanel/ZoomInButton", root.transform, new Vector2(700, 0));
            Btn("ZoomButtonPanel/ZoomOutButton", root.transform, new Vector2(700, -200));
            foreach (var p in new[] { "Zoom/ZoomText", "MeasurementPanel/RNGText", "MeasurementPanel/MSLText", "MeasurementPanel/LatitudeText",
                         "MeasurementPanel/LongitudeText", "Direction/AboveGroundLevelText", "Direction/VerticalSpeedText",
                         "Direction/DistanceText", "Direction/HorizontalSpeedText", "MeanSeaLevelText", "DroneGPSText",
                         "CompassPanel/N", "CompassPanel/Text", "CompassPanel/LeftAngleText", "CompassPanel/RightAngleText" })
                Path(p, root.transform).AddComponent<Text>();
            Path("Aim/ProgressImage", root.transform).AddComponent<Image>();
            foreach (var p in new[] { "NImage", "SImage", "WImage", "EImage" })
                Path("Direction/Map/BGImage/" + p, root.transform).AddComponent<Image>();
            Path("Direction/Map/LevelMaskImage", root.transform).AddComponent<Image>();
            h.MiniMap = Path("SituationMapPanel/MiniMap", root.transform).AddComponent<RawImage>();
            ((RectTransform)h.MiniMap.transform).sizeDelta = new Vector2(200, 200);
            // The mini-map image gets a render texture, which the tests later expect to find as
            // the mini-map camera's target.
            h.MiniMap.texture = new RenderTexture(256, 256, 16);
            h.DroneMarker = Path("SituationMapPanel/MiniMap/DroneMarker", root.transform).AddComponent<Image>();
            h.TargetMarker = Path("SituationMapPanel/MiniMap/TargetMarker", root.transform).AddComponent<Image>();
            ((RectTransform)h.TargetMarker.transform).sizeDelta = new Vector2(20, 20);
            // The controller is added while the root is inactive, so its private mini-map fields
            // are set before its enable callbacks run.
            h.Controller = root.AddComponent<DroneHudController>();
            Set(h.Controller, "miniMapImage", h.MiniMap);
            Set(h.Controller, "miniMapDroneMarker", h.DroneMarker);
            Set(h.Controller, "miniMapTargetMarker", h.TargetMarker);

            var drone = new GameObject("Drone");
            drone.SetActive(false);
            // The ground box is centred at y −0.5 and 1 m tall, so its top is at 0 and the drone
            // starts 0.2 m above it.
            drone.transform.position = new Vector3(0, 0.2f, 0);
            h.Camera = drone.AddComponent<Camera>();
            h.Drone = drone.AddComponent<SimpleDroneController>();
            Set(h.Drone, "demoHudController", h.Controller);
            Set(h.Drone, "droneCamera", h.Camera);

            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
            // The person is 1 × 2 × 1 m centred 10 m north, so its near face is 9.5 m from the
            // drone's camera.
            h.Target = Box("Person", new Vector3(0, 0.2f, 10), new Vector3(1, 2, 1), true);
            h.Target.AddComponent<DroneRecognitionTarget>();

            root.SetActive(true);
            drone.SetActive(true);
            Stubs.Player.Step();
            return h;
        }
    }
}
