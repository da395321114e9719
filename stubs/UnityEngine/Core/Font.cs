// Stand-in for Unity's uGUI Font and TextGenerator: a font is only a reference; text sizes are estimated from the font size (half a size a character, a full size for CJK and full-width forms).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class Font : Object { }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public float scaleFactor;
        public Vector2 generationExtents;
        internal HorizontalWrapMode horizontalOverflow;
        internal VerticalWrapMode verticalOverflow;
    }

    /// <summary>The estimate: a character is half the font size wide (a full size when wide), a line is the font size times the line spacing; rich-text tags take no room.</summary>
    public sealed class TextGenerator
    {
        /// <summary>Characters on the lines that fit in the extents at the last Populate (all of them when the text may overflow).</summary>
        public int characterCountVisible { get; private set; }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            int size = Size(settings);
            var ext = settings.generationExtents;
            var lines = Lines(str, size, settings.horizontalOverflow == HorizontalWrapMode.Wrap ? ext.x : float.PositiveInfinity);
            int fit = lines.Count;
            float lineHeight = LineHeight(settings);
            if (settings.verticalOverflow == VerticalWrapMode.Truncate && lineHeight > 0)
                fit = Mathf.Min(fit, Mathf.FloorToInt(ext.y / lineHeight + 1e-4f));
            characterCountVisible = 0;
            for (int i = 0; i < fit; i++) characterCountVisible += lines[i].Length;
            return true;
        }

        /// <summary>The widest line.</summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings) => Width(str, Size(settings));

        /// <summary>The lines (wrapped at the extents' width when wrapping and the width is set) times the line height.</summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            float width = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0 ? settings.generationExtents.x : float.PositiveInfinity;
            return Lines(str, Size(settings), width).Count * LineHeight(settings);
        }

        private static int Size(TextGenerationSettings s) => s.fontSize > 0 ? s.fontSize : 14;

        private static float LineHeight(TextGenerationSettings s) => Size(s) * (s.lineSpacing == 0 ? 1f : s.lineSpacing);

        private static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        private static float CharWidth(char c, int size)
        {
            bool wide = c >= 0x1100 && (c <= 0x115F || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF) ||
                                        (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6));
            return wide ? size : size * 0.5f;
        }

        /// <summary>The width of the widest line of the text.</summary>
        internal static float Width(string text, int size)
        {
            float widest = 0;
            foreach (var line in Lines(text, size, float.PositiveInfinity))
            {
                float w = 0;
                foreach (var c in line) w += CharWidth(c, size);
                widest = Mathf.Max(widest, w);
            }
            return widest;
        }

        /// <summary>The text's lines: split at line breaks, then wrapped before a character that would pass the width (one character at least a line).</summary>
        internal static List<string> Lines(string text, int size, float width)
        {
            var lines = new List<string>();
            foreach (var raw in Tags.Replace(text ?? "", "").Replace("\r", "").Split('\n'))
            {
                var line = new StringBuilder();
                float w = 0;
                foreach (var c in raw)
                {
                    float cw = CharWidth(c, size);
                    if (line.Length > 0 && w + cw > width + 1e-3f)
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                        w = 0;
                    }
                    line.Append(c);
                    w += cw;
                }
                lines.Add(line.ToString());
            }
            return lines;
        }
    }
}
