// Stand-in for InControl: the attached game controllers, the active one, and the update, detach and active-device events (controllers are attached and moved through Stubs.Devices).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    /// <summary>One axis or button of a controller; RawValue is what the hardware reports, Value the same here (no filtering).</summary>
    public class OneAxisInputControl
    {
        public float RawValue { get; internal set; }
        public float Value => RawValue;
    }

    public class InputControl : OneAxisInputControl
    {
        public string Handle { get; }

        internal InputControl(string handle) { Handle = handle; }
    }

    public class InputDevice
    {
        internal readonly List<InputControl> controls = new List<InputControl>();
        internal readonly Dictionary<int, float> pending = new Dictionary<int, float>();

        /// <summary>The device's description as the driver reports it, e.g. "Controller (XBOX 360 For Windows)".</summary>
        public string Meta { get; }

        public ReadOnlyCollection<InputControl> Controls { get; }

        internal InputDevice(string meta, IEnumerable<string> handles)
        {
            Meta = meta;
            foreach (var h in handles) controls.Add(new InputControl(h));
            Controls = controls.AsReadOnly();
        }
    }

    /// <summary>
    /// Updates once a frame, before any script: control values set since the last frame take effect, a
    /// device whose values changed becomes the active one, then OnUpdate runs. With no device attached
    /// ActiveDevice is null. Attaching a device while none is active makes it active; detaching the
    /// active one hands over to the most recently attached device left.
    /// </summary>
    public static class InputManager
    {
        private static readonly List<InputDevice> Attached = new List<InputDevice>();
        private static ulong _tick;
        private static bool _hooked;

        public static event Action<ulong, float> OnUpdate;
        public static event Action<InputDevice> OnDeviceDetached;
        public static event Action<InputDevice> OnActiveDeviceChanged;

        public static ReadOnlyCollection<InputDevice> Devices { get { Ensure(); return Attached.AsReadOnly(); } }

        public static InputDevice ActiveDevice { get; private set; }

        private static void Ensure()
        {
            if (_hooked) return;
            _hooked = true;
            Stubs.Engine.FrameStartHooks += Update;
            Stubs.Engine.ResetHooks += () =>
            {
                Attached.Clear();
                ActiveDevice = null;
                _tick = 0;
                OnUpdate = null;
                OnDeviceDetached = null;
                OnActiveDeviceChanged = null;
            };
        }

        internal static InputDevice Attach(string meta, IEnumerable<string> handles)
        {
            Ensure();
            var device = new InputDevice(meta, handles);
            Attached.Add(device);
            if (ActiveDevice == null) SetActive(device);
            return device;
        }

        internal static void Detach(InputDevice device)
        {
            if (!Attached.Remove(device)) return;
            if (ActiveDevice == device) ActiveDevice = Attached.Count > 0 ? Attached[Attached.Count - 1] : null;
            OnDeviceDetached?.Invoke(device);
        }

        internal static void Set(InputDevice device, int index, float value)
        {
            Ensure();
            device.pending[index] = value;
        }

        private static void SetActive(InputDevice device)
        {
            if (ActiveDevice == device) return;
            ActiveDevice = device;
            OnActiveDeviceChanged?.Invoke(device);
        }

        private static void Update()
        {
            foreach (var device in Attached.ToArray())
            {
                bool changed = false;
                foreach (var p in device.pending)
                {
                    var control = device.controls[p.Key];
                    changed |= control.RawValue != p.Value;
                    control.RawValue = p.Value;
                }
                device.pending.Clear();
                if (changed) SetActive(device);
            }
            OnUpdate?.Invoke(++_tick, UnityEngine.Time.unscaledDeltaTime);
        }
    }
}
