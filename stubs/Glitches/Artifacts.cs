// Stand-in for the Glitches "Artifacts" screen effect: a renderer feature whose settings hold the glitch intensity (nothing is drawn).
namespace FronkonGames.Glitches.Artifacts
{
    public class Artifacts : UnityEngine.ScriptableObject
    {
        public sealed class Settings
        {
            public float intensity;
        }

        public Settings settings = new Settings();
    }
}
