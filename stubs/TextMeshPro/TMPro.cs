// Stand-in for TextMeshPro: text components that hold their text like uGUI Text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
