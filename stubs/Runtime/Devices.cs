// The stand-in's device side: what a player does with keyboard, mouse, touch screen and gyroscope, and the machine the game runs on.
using System.Collections.Generic;
using UnityEngine;

namespace Stubs
{
    public static partial class Devices
    {
        /// <summary>Holds a key (or mouse button: KeyCode.Mouse0..) down from the next frame on.</summary>
        public static void Press(KeyCode key) => Input.PressKey(key);

        public static void Release(KeyCode key) => Input.ReleaseKey(key);

        /// <summary>Presses the key for one frame.</summary>
        public static void Tap(KeyCode key)
        {
            Input.PressKey(key);
            Player.Step();
            Input.ReleaseKey(key);
            Player.Step();
        }

        public static void MoveMouse(Vector2 position) => Input.SetMouse(position);

        public static void Scroll(Vector2 delta) => Input.Scroll(delta);

        /// <summary>Overrides a named input axis (null returns it to the keys).</summary>
        public static void Axis(string name, float? value) => Input.SetAxis(name, value);

        public static void Touches(params Touch[] touches) => Input.SetTouches(touches);

        /// <summary>Attaches the gyroscope (if it was not) with the given attitude.</summary>
        public static void Gyroscope(Quaternion attitude)
        {
            Input.gyro.attitude = attitude;
            Input.gyro.attached = true;
        }

        public static void Screen(int width, int height) => UnityEngine.Screen.SetResolution(width, height, false);

        /// <summary>The platform and version the game believes it runs as.</summary>
        public static void Platform(RuntimePlatform platform, bool isEditor = false)
        {
            Application.platform = platform;
            Application.isEditor = isEditor;
        }

        public static void Version(string version) => Application.version = version;

        internal static void Reset()
        {
            Input.Reset();
            Application.platform = RuntimePlatform.WindowsPlayer;
            Application.isEditor = false;
            Application.version = "1.0.0";
            Application.openedUrls.Clear();
            ResetHid();
            UnityEngine.Screen.SetResolution(1920, 1080, false);
            ResetScreen();
        }
    }
}
