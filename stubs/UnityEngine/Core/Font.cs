// Stand-in for the Unity engine's Font and TextGenerator: fonts by name, and text sizes estimated from the font size (half a size per character, a full size for CJK).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic => true;
        public int fontSize { get; internal set; } = 16;
        public int ascent => fontSize;
        public int lineHeight => Mathf.CeilToInt(fontSize * 1.15f);

        public static event System.Action<Font> textureRebuilt;

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontNames = new[] { fontname }, fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontNames = fontnames ?? new string[0], fontSize = size };
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
        public static string[] GetPathsToOSFonts() => new string[0];

        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    /// <summary>Estimates sizes: a character is half the font size wide (a full size for CJK and full-width forms), a line is the font size times the line spacing.</summary>
    public sealed class TextGenerator
    {
        private int _characterCount, _lineCount;
        private Rect _extents;

        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { }

        public int characterCount => _characterCount;
        public int characterCountVisible => _characterCount;
        public int lineCount => _lineCount;
        public int vertexCount => _characterCount * 4;
        public Rect rectExtents => _extents;
        public int fontSizeUsedForBestFit { get; private set; }

        public void Invalidate() { _characterCount = _lineCount = 0; }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            str = Visible(str ?? "", settings.richText);
            int size = settings.fontSize <= 0 ? 14 : settings.fontSize;
            fontSizeUsedForBestFit = size;
            var ext = settings.generationExtents;
            float width = settings.horizontalOverflow == HorizontalWrapMode.Wrap ? ext.x : float.PositiveInfinity;
            var lines = Lines(str, size, width);
            float lineH = size * (settings.lineSpacing == 0 ? 1f : settings.lineSpacing);
            int fit = lines.Count;
            if (settings.verticalOverflow == VerticalWrapMode.Truncate && lineH > 0)
                fit = Mathf.Min(lines.Count, Mathf.FloorToInt(ext.y / lineH + 1e-4f));
            _lineCount = fit;
            _characterCount = 0;
            float maxW = 0;
            for (int i = 0; i < fit; i++)
            {
                _characterCount += lines[i].Length;
                maxW = Mathf.Max(maxW, Width(lines[i], size));
            }
            _extents = new Rect(0, 0, maxW, fit * lineH);
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int size = settings.fontSize <= 0 ? 14 : settings.fontSize;
            float w = 0;
            foreach (var line in Visible(str ?? "", settings.richText).Split('\n')) w = Mathf.Max(w, Width(line, size));
            return w;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            int size = settings.fontSize <= 0 ? 14 : settings.fontSize;
            float width = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0 ? settings.generationExtents.x : float.PositiveInfinity;
            return Lines(Visible(str ?? "", settings.richText), size, width).Count * size * (settings.lineSpacing == 0 ? 1f : settings.lineSpacing);
        }

        // ---- the estimate, shared with UI.Text ----
        private static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        internal static string Visible(string s, bool richText) => richText ? Tags.Replace(s, "") : s;

        internal static bool IsWide(char c) =>
            c >= 0x1100 && (c <= 0x115F || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF) ||
                            (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6));

        internal static float Width(string s, int fontSize)
        {
            float w = 0;
            foreach (var c in s)
                if (c != '\n' && c != '\r') w += IsWide(c) ? fontSize : fontSize * 0.5f;
            return w;
        }

        /// <summary>Splits at line breaks, then wraps each line where the next character would pass the width (at least one character a line).</summary>
        internal static List<string> Lines(string s, int fontSize, float width)
        {
            var lines = new List<string>();
            foreach (var raw in s.Replace("\r", "").Split('\n'))
            {
                var sb = new StringBuilder();
                float w = 0;
                foreach (var c in raw)
                {
                    float cw = IsWide(c) ? fontSize : fontSize * 0.5f;
                    if (sb.Length > 0 && w + cw > width + 1e-3f)
                    {
                        lines.Add(sb.ToString());
                        sb.Clear();
                        w = 0;
                    }
                    sb.Append(c);
                    w += cw;
                }
                lines.Add(sb.ToString());
            }
            return lines;
        }
    }
}
