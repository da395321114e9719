// Stand-in for the Unity engine's legacy Input: keyboard, mouse, touch and gyroscope state that the loop driver sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public float updateInterval { get; set; } = 0.0167f;
        public Quaternion attitude { get; set; } = Quaternion.identity;
        internal bool attached;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> DownFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> UpFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        private static readonly List<Touch> Touches = new List<Touch>();
        private static Vector3 _mousePosition, _lastMousePosition;
        private static Vector2 _scroll;
        private static int _scrollFrame = -1;

        public static readonly Gyroscope gyro = new Gyroscope();
        public static bool compensateSensors { get; set; } = true;

        // ---- reads ----
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => DownFrame.TryGetValue(key, out var f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => UpFrame.TryGetValue(key, out var f) && f == Time.frameCount;
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool anyKey => Held.Count > 0;
        public static bool anyKeyDown { get { foreach (var f in DownFrame.Values) if (f == Time.frameCount) return true; return false; } }

        public static Vector3 mousePosition => _mousePosition;
        public static Vector2 mouseScrollDelta => _scrollFrame == Time.frameCount ? _scroll : Vector2.zero;

        public static int touchCount => Touches.Count;
        public static Touch GetTouch(int index) => Touches[index];
        public static Touch[] touches => Touches.ToArray();

        private static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
        {
            { "Fire1", KeyCode.LeftControl }, { "Fire2", KeyCode.LeftAlt }, { "Fire3", KeyCode.LeftShift },
            { "Jump", KeyCode.Space }, { "Submit", KeyCode.Return }, { "Cancel", KeyCode.Escape }
        };

        /// <summary>
        /// Any button name outside the table reads as not pressed, where Unity throws an
        /// ArgumentException for a button that is not set up. Unity's default Fire1, Fire2 and
        /// Fire3 also answer mouse buttons 0, 1 and 2, but here each has only its keyboard key.
        /// </summary>
        public static bool GetButton(string name) => Buttons.TryGetValue(name, out var k) && GetKey(k);
        public static bool GetButtonDown(string name) => Buttons.TryGetValue(name, out var k) && GetKeyDown(k);
        public static bool GetButtonUp(string name) => Buttons.TryGetValue(name, out var k) && GetKeyUp(k);

        /// <summary>The engine's default axes: Horizontal/Vertical from the arrows and WASD, Mouse X/Y from the mouse movement of the frame.</summary>
        public static float GetAxisRaw(string axis)
        {
            if (Axes.TryGetValue(axis, out var v)) return v;
            switch (axis)
            {
                case "Horizontal": return Dir(KeyCode.RightArrow, KeyCode.D) - Dir(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Dir(KeyCode.UpArrow, KeyCode.W) - Dir(KeyCode.DownArrow, KeyCode.S);
                case "Mouse X": return (_mousePosition.x - _lastMousePosition.x) * 0.1f;
                case "Mouse Y": return (_mousePosition.y - _lastMousePosition.y) * 0.1f;
                case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
                // An axis name that is neither set by the driver nor listed here gives 0 in this
                // stub, unlike Unity, which throws an ArgumentException for an axis that is not
                // set up.
                default: return 0f;
            }
        }

        /// <summary>
        /// Unity's GetAxis smooths keyboard axes over time with each axis's sensitivity and
        /// gravity, but this stub returns the raw value. For example, Horizontal jumps straight
        /// between -1, 0 and 1.
        /// </summary>
        public static float GetAxis(string axis) => GetAxisRaw(axis);

        private static float Dir(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        private static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
                return char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : KeyCode.A + (char.ToLower(name[0]) - 'a');
            switch (name)
            {
                case "space": return KeyCode.Space;
                case "escape": return KeyCode.Escape;
                case "return": case "enter": return KeyCode.Return;
                case "left shift": return KeyCode.LeftShift;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
            }
            // An unknown key name gives KeyCode.None, so a call such as GetKey("foo") is simply
            // false, unlike Unity, which throws an ArgumentException for a name it does not know.
            return System.Enum.TryParse<KeyCode>(name, true, out var k) ? k : KeyCode.None;
        }

        // ---- driver side ----
        internal static void PressKey(KeyCode key)
        {
            if (!Held.Add(key)) return;
            DownFrame[key] = Time.frameCount + 1;
        }

        internal static void ReleaseKey(KeyCode key)
        {
            if (!Held.Remove(key)) return;
            UpFrame[key] = Time.frameCount + 1;
        }

        internal static void SetMouse(Vector3 position) => _mousePosition = position;

        internal static void Scroll(Vector2 delta)
        {
            _scroll = delta;
            _scrollFrame = Time.frameCount + 1;
        }
        internal static void SetAxis(string axis, float? value)
        {
            if (value.HasValue) Axes[axis] = value.Value;
            else Axes.Remove(axis);
        }

        internal static void SetTouches(IEnumerable<Touch> touches)
        {
            Touches.Clear();
            if (touches != null) Touches.AddRange(touches);
        }

        internal static void EndFrame()
        {
            _lastMousePosition = _mousePosition;
        }

        internal static void Reset()
        {
            Held.Clear();
            DownFrame.Clear();
            UpFrame.Clear();
            Axes.Clear();
            Touches.Clear();
            _mousePosition = _lastMousePosition = Vector3.zero;
            _scrollFrame = -1;
            gyro.enabled = false;
            gyro.attitude = Quaternion.identity;
            gyro.attached = false;
        }
    }
}
