// Stand-in for Unity's uGUI Image and RawImage: sprite/texture, fill and type settings kept; SetNativeSize sizes the rect from the sprite.
using System;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left = 0, Right = 1 }
        public enum OriginVertical { Bottom = 0, Top = 1 }
        public enum Origin90 { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }
        public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_UseSpriteMesh;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        [SerializeField] private float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : sprite;
            set
            {
                if (m_OverrideSprite == value) return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public Type type { get => m_Type; set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get => m_FillClockwise; set { m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get => m_FillOrigin; set { m_FillOrigin = value; SetVerticesDirty(); } }
        public bool useSpriteMesh { get => m_UseSpriteMesh; set { m_UseSpriteMesh = value; SetVerticesDirty(); } }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
        public float alphaHitTestMinimumThreshold { get => m_AlphaHitTestMinimumThreshold; set => m_AlphaHitTestMinimumThreshold = value; }
        [Obsolete] public float eventAlphaThreshold { get => 1 - alphaHitTestMinimumThreshold; set => alphaHitTestMinimumThreshold = 1 - value; }
        public bool hasBorder => false;

        public float pixelsPerUnit
        {
            get
            {
                float spritePpu = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
                float refPpu = canvas != null ? canvas.referencePixelsPerUnit : 100f;
                return spritePpu / refPpu * m_PixelsPerUnitMultiplier;
            }
        }

        public override Texture mainTexture =>
            overrideSprite != null ? overrideSprite.texture : (m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : base.mainTexture);

        /// <summary>Sizes the rect to the sprite's pixel size (over pixelsPerUnit).</summary>
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null || rectTransform == null) return;
            float ppu = pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(s.rect.width / ppu, s.rect.height / ppu);
            SetAllDirty();
        }

        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;

        // ---- layout ----
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float minHeight => 0;
        public virtual float preferredWidth => overrideSprite == null ? 0 : overrideSprite.rect.width / pixelsPerUnit;
        public virtual float preferredHeight => overrideSprite == null ? 0 : overrideSprite.rect.height / pixelsPerUnit;
        public virtual float flexibleWidth => -1;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;

        public void DisableSpriteOptimizations() { }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                if (m_UVRect == value) return;
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture =>
            m_Texture != null ? m_Texture : (m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : Texture2D.whiteTexture);

        /// <summary>Sizes the rect to the texture's pixels times the uv rect.</summary>
        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(Mathf.RoundToInt(tex.width * uvRect.width), Mathf.RoundToInt(tex.height * uvRect.height));
        }
    }
}
