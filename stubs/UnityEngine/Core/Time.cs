// Stand-in for the Unity engine's Time: frame time advanced by the loop driver, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        internal static float _time, _unscaledTime, _deltaTime, _unscaledDeltaTime, _fixedTime, _timeSinceLevelLoadStart;
        internal static bool _inFixed;
        private static float _timeScale = 1f;

        public static float time => _inFixed ? _fixedTime : _time;
        public static double timeAsDouble => time;
        public static float deltaTime => _inFixed ? fixedDeltaTime : _deltaTime;
        public static float unscaledTime => _unscaledTime;
        public static double unscaledTimeAsDouble => _unscaledTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        /// <summary>
        /// Gives the raw frame delta, where Unity returns a smoothed average of recent deltas.
        /// </summary>
        public static float smoothDeltaTime => _deltaTime;
        public static float fixedTime => _fixedTime;
        public static float fixedUnscaledTime => _fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Advances only as the loop driver moves unscaled time, not with the wall clock as in
        /// Unity.
        /// </summary>
        public static float realtimeSinceStartup => _unscaledTime;
        public static double realtimeSinceStartupAsDouble => _unscaledTime;
        public static float timeSinceLevelLoad => _time - _timeSinceLevelLoadStart;
        public static bool inFixedTimeStep => _inFixed;

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = value < 0 ? 0 : value;
        }

        internal static void Reset()
        {
            _time = _unscaledTime = _deltaTime = _unscaledDeltaTime = _fixedTime = _timeSinceLevelLoadStart = 0;
            _inFixed = false;
            _timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
