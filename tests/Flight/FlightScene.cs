using Drone;
using InControl;
using LeafDronePhysics;
using UnityEngine;

namespace Tests.Flight
{
    /// <summary>Builds the flight scene's objects as the scene holds them: roots made inactive, references set, then activated.</summary>
    internal static class FlightScene
    {
        public const string PadName = "Controller (XBOX 360 For Windows)";

        /// <summary>A pad with four sticks (Analog 0-3), two switches (Analog 4-5) and two buttons.</summary>
        public static InputDevice AttachPad() => Stubs.Devices.AttachController(PadName,
            "Analog 0", "Analog 1", "Analog 2", "Analog 3", "Analog 4", "Analog 5", "Button 0", "Button 1");

        /// <summary>Saves what the binding screen saves: sticks on Analog 0-3 (-1..1), the mode switch on Analog 4, motor on Analog 5, reset on Button 0.</summary>
        public static DeviceConfig SaveBindings()
        {
            var config = ConfigsManager.CreateDeviceConfig(PadName);
            Stick(config.leftInputX, 0);
            Stick(config.leftInputY, 1);
            Stick(config.rightInputX, 2);
            Stick(config.rightInputY, 3);
            Stick(config.fpvModeSwitch, 4);
            Stick(config.motorSwitch, 5);
            Stick(config.resetPos, 6);
            ConfigsManager.SaveDeviceConfig(config);
            return config;
        }

        private static void Stick(InputBinding b, int index)
        {
            b.inputType = InputType.Handle;
            b.index = index;
            b.name = "Analog " + index;
            b.minValue = -1;
            b.maxValue = 1;
        }

        public static DeviceInputController DeviceInput()
        {
            var go = new GameObject("DeviceInput");
            return go.AddComponent<DeviceInputController>();
        }

        public static GameObject Ground()
        {
            var go = new GameObject("Ground");
            go.transform.position = new Vector3(0, -0.5f, 0);
            go.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            return go;
        }

        /// <summary>The FPV drone prefab's parts: body, collider, stick module, flight model.</summary>
        public static GameObject FpvDrone(Vector3 position, bool withInput = true)
        {
            var go = new GameObject("FPV");
            go.SetActive(false);
            go.tag = "Player";
            go.transform.position = position;
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.1f, 0.3f);
            go.AddComponent<YeInputModule>();
            go.AddComponent<YeDronePhysics>();
            if (withInput) go.AddComponent<DroneInputController>();
            return go;
        }

        /// <summary>The arcade (General) drone prefab's parts: body, collider, tilt points, a propeller, the controller.</summary>
        public static GameObject ArcadeDrone(Vector3 position, bool withInput = true)
        {
            var go = new GameObject("General");
            go.SetActive(false);
            go.tag = "Player";
            go.transform.position = position;
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.1f, 0.4f);
            var drone = go.AddComponent<DroneController>();
            Transform Point(string name, Vector3 local)
            {
                var t = new GameObject(name).transform;
                t.SetParent(go.transform, false);
                t.localPosition = local;
                return t;
            }
            drone.frontTilt = Point("Front", new Vector3(0, 0, 0.2f));
            drone.backTilt = Point("Back", new Vector3(0, 0, -0.2f));
            drone.rightTilt = Point("Right", new Vector3(0.2f, 0, 0));
            drone.leftTilt = Point("Left", new Vector3(-0.2f, 0, 0));
            drone.propellers = new System.Collections.Generic.List<GameObject> { Point("Prop", new Vector3(0.2f, 0.05f, 0.2f)).gameObject };
            if (withInput) go.AddComponent<DroneInputController>();
            return go;
        }

        /// <summary>Steps frames while real time passes (the game's Task.Delay waits count real milliseconds).</summary>
        public static void RunRealtime(float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                Stubs.Player.Step();
                System.Threading.Thread.Sleep(5);
            }
        }

        public static float Heading(Transform t) => Mathf.Repeat(t.eulerAngles.y + 180f, 360f) - 180f;
    }

    /// <summary>Also clears the game's static flight events, which outlive a scene.</summary>
    public abstract class FlightTest : GameTest
    {
        protected FlightTest() => ClearEvents();

        public override void Dispose()
        {
            base.Dispose();
            ClearEvents();
        }

        private static void ClearEvents()
        {
            Drone.GameManager.onAlertInfo = null;
            Drone.GameManager.onOperationAction = null;
            Drone.GameManager.onRestart = null;
            Drone.GameManager.onResetPos = null;
            Drone.GameManager.onConfigSave = null;
            Drone.ConfigsManager.OnDroneConfigChangedEvent = null;
        }
    }
}
