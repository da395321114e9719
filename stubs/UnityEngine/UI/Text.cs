// Stand-in for Unity's uGUI Text: the string and its font settings; its layout size is the TextGenerator estimate.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutSize
    {
        private string value = "";

        public string text
        {
            get => value;
            set => this.value = value ?? "";
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }

        public float lineSpacing { get; set; } = 1f;

        public TextAnchor alignment { get; set; }

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }

        /// <summary>The label's settings for a TextGenerator working in a box of the given size.</summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font,
            fontSize = fontSize,
            fontStyle = fontStyle,
            lineSpacing = lineSpacing,
            scaleFactor = 1f,
            generationExtents = extents,
            horizontalOverflow = horizontalOverflow,
            verticalOverflow = verticalOverflow,
        };

        /// <summary>Preferred: the widest line; the lines, wrapped at the rect's width, times the line height.</summary>
        float ILayoutSize.Min(int axis) => 0;

        float ILayoutSize.Preferred(int axis)
        {
            var generator = new TextGenerator();
            var settings = GetGenerationSettings(new Vector2(rectTransform.rect.width, 0));
            return axis == 0 ? generator.GetPreferredWidth(value, settings) : generator.GetPreferredHeight(value, settings);
        }

        float ILayoutSize.Flexible(int axis) => 0;
    }
}
