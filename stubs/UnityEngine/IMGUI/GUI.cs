// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle): OnGUI runs once a frame after LateUpdate and what it lays out is kept as text, never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle { }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        private static GUISkin _skin;

        /// <summary>The built-in skin.</summary>
        public static GUISkin skin => _skin != null ? _skin : (_skin = ScriptableObject.CreateInstance<GUISkin>());
    }

    public static class GUILayout
    {
        private static int _frame = -1;
        internal static readonly List<string> Drawn = new List<string>();
        internal static int Frame => _frame;

        static GUILayout()
        {
            Stubs.Engine.ResetHooks += () => { Drawn.Clear(); _frame = -1; };
        }

        private static void Add(string line)
        {
            if (_frame != Time.frameCount)
            {
                Drawn.Clear();
                _frame = Time.frameCount;
            }
            Drawn.Add(line);
        }

        /// <summary>Areas place the controls inside them; positions are not kept.</summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) { }

        public static void EndArea() { }

        public static void Label(string text) => Add(text ?? "");
    }
}

namespace Stubs
{
    public static class Gui
    {
        /// <summary>The labels this frame's OnGUI laid out, in order (empty when none ran this frame).</summary>
        public static IReadOnlyList<string> Labels =>
            UnityEngine.GUILayout.Frame == UnityEngine.Time.frameCount
                ? UnityEngine.GUILayout.Drawn.ToArray() : new string[0];
    }
}
