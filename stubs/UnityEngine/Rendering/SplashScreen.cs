// Stand-in for the Unity engine's splash screen: shown until the first scene, or until the game stops it.
namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public enum StopBehavior { StopImmediate, FadeOut }

        private static volatile bool _finished;

        public static bool isFinished => _finished;

        public static void Stop(StopBehavior stopBehavior) => _finished = true;

        internal static void Reset() => _finished = false;
    }
}
