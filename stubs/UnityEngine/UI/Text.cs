// Stand-in for Unity's uGUI Text: the string and font settings are kept; preferred sizes are estimated (half the font size a character, a full size for CJK).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_AlignByGeometry;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] protected string m_Text = string.Empty;
        [NonSerialized] private TextGenerator m_TextCache, m_TextCacheForLayout;

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = "";
                }
                else if (m_Text != value) m_Text = value;
                else return;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public Font font { get => m_Font; set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetAllDirty(); } }
        public FontStyle fontStyle { get => m_FontStyle; set { m_FontStyle = value; SetAllDirty(); } }
        public bool resizeTextForBestFit { get => m_BestFit; set { m_BestFit = value; SetAllDirty(); } }
        public int resizeTextMinSize { get => m_MinSize; set { m_MinSize = value; SetAllDirty(); } }
        public int resizeTextMaxSize { get => m_MaxSize; set { m_MaxSize = value; SetAllDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set { m_Alignment = value; SetVerticesDirty(); } }
        public bool alignByGeometry { get => m_AlignByGeometry; set { m_AlignByGeometry = value; SetVerticesDirty(); } }
        public bool supportRichText { get => m_RichText; set { m_RichText = value; SetAllDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set { m_HorizontalOverflow = value; SetAllDirty(); } }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set { m_VerticalOverflow = value; SetAllDirty(); } }
        public float lineSpacing { get => m_LineSpacing; set { m_LineSpacing = value; SetAllDirty(); } }
        public float pixelsPerUnit => 1f;

        public override Texture mainTexture => m_Font != null && m_Font.material != null && m_Font.material.mainTexture != null ? m_Font.material.mainTexture : base.mainTexture;

        public TextGenerator cachedTextGenerator
        {
            get
            {
                m_TextCache ??= new TextGenerator();
                m_TextCache.Populate(m_Text, GetGenerationSettings(rectTransform.rect.size));
                return m_TextCache;
            }
        }

        public TextGenerator cachedTextGeneratorForLayout => m_TextCacheForLayout ??= new TextGenerator();

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            generationExtents = extents,
            font = m_Font,
            fontSize = m_FontSize,
            fontStyle = m_FontStyle,
            lineSpacing = m_LineSpacing,
            richText = m_RichText,
            scaleFactor = canvas != null ? canvas.scaleFactor : 1f,
            textAnchor = m_Alignment,
            alignByGeometry = m_AlignByGeometry,
            resizeTextForBestFit = m_BestFit,
            resizeTextMinSize = m_MinSize,
            resizeTextMaxSize = m_MaxSize,
            updateBounds = false,
            horizontalOverflow = m_HorizontalOverflow,
            verticalOverflow = m_VerticalOverflow,
            pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
            color = color,
            generateOutOfBounds = true,
        };

        public static Vector2 GetTextAnchorPivot(TextAnchor anchor) =>
            new Vector2((int)anchor % 3 * 0.5f, 1f - (int)anchor / 3 * 0.5f);

        public void FontTextureChanged() => SetAllDirty();

        // ---- layout ----
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float minHeight => 0;
        public virtual float flexibleWidth => -1;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;

        /// <summary>The widest line: half the font size a character, a full size for CJK.</summary>
        public virtual float preferredWidth =>
            TextGenerator.Visible(m_Text ?? "", m_RichText).Replace("\r", "").Split('\n').Select(l => TextGenerator.Width(l, m_FontSize)).DefaultIfEmpty(0).Max();

        /// <summary>Lines (wrapped at the rect width when wrapping) times the font size times the line spacing.</summary>
        public virtual float preferredHeight
        {
            get
            {
                float width = m_HorizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null && rectTransform.rect.width > 0 ? rectTransform.rect.width : float.PositiveInfinity;
                return TextGenerator.Lines(TextGenerator.Visible(m_Text ?? "", m_RichText), m_FontSize, width).Count * m_FontSize * m_LineSpacing;
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill) => toFill.Clear();

    }
}
