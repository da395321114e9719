// Stand-in for Unity's uGUI Image and RawImage: the sprite or texture and the fill amount; an image's layout size is its sprite's.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutSize
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }

        /// <summary>How much of a filled image shows, 0 to 1.</summary>
        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }

        float ILayoutSize.Min(int axis) => 0;

        /// <summary>The sprite's size in pixels (none without a sprite).</summary>
        float ILayoutSize.Preferred(int axis) => sprite == null ? 0 : axis == 0 ? sprite.rect.width : sprite.rect.height;

        float ILayoutSize.Flexible(int axis) => 0;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
