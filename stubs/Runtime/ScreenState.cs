// The stand-in's device side for the phone's screen: its safe area, and the screen state a run leaves behind put back.
using UnityEngine;

namespace Stubs
{
    public static partial class Devices
    {
        /// <summary>The part of the screen not covered by a notch or rounded corners, in pixels (null: the whole screen).</summary>
        public static void SafeArea(Rect? area) => UnityEngine.Screen.safeAreaOverride = area;

        private static void ResetScreen()
        {
            UnityEngine.Screen.safeAreaOverride = null;
            UnityEngine.Screen.orientation = ScreenOrientation.LandscapeLeft;
            UnityEngine.Screen.sleepTimeout = SleepTimeout.SystemSetting;
            UnityEngine.Screen.autorotateToPortrait = UnityEngine.Screen.autorotateToPortraitUpsideDown = true;
            UnityEngine.Screen.autorotateToLandscapeLeft = UnityEngine.Screen.autorotateToLandscapeRight = true;
        }
    }
}
