// Stand-in for the Unity engine's Screen: a window size and orientation the loop driver may set.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        /// <summary>
        /// Stays 96 unless the loop driver sets it. Unity reports the display's actual DPI, or 0
        /// when that is unknown.
        /// </summary>
        public static float dpi { get; internal set; } = 96f;
        private static ScreenOrientation _orientation = ScreenOrientation.LandscapeLeft;

        /// <summary>The orientation the screen is in; setting AutoRotation lets the device turn and leaves it as it is.</summary>
        public static ScreenOrientation orientation
        {
            get => _orientation;
            set { if (value != ScreenOrientation.AutoRotation) _orientation = value; }
        }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool fullScreen { get; set; }
        public static Rect safeArea => safeAreaOverride ?? new Rect(0, 0, width, height);
        internal static Rect? safeAreaOverride;

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int w, int h, FullScreenMode mode) => SetResolution(w, h, mode != FullScreenMode.Windowed);
    }
}
