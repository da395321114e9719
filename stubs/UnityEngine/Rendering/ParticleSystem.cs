// Stand-in for the Unity engine's ParticleSystem: the main module's timing values (no particles are simulated).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMax;
        }

        public struct MainModule
        {
            public float duration;
            public MinMaxCurve startLifetime;
        }

        public MainModule main = new MainModule { duration = 5, startLifetime = new MinMaxCurve { constantMax = 5 } };
    }
}
