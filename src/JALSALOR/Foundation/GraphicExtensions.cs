/*
 * Sets a UI Graphic's alpha, or its color from an HTML color string.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALSALOR.Foundation
{
    public static class GraphicExtensions
    {
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            // Color is a struct, so the edited copy must be assigned back.
            var color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        public static void SetColor(this Graphic graphic, string color)
        {
            // An unparseable string leaves the color unchanged.
            if (ColorUtility.TryParseHtmlString(color, out var c))
                graphic.color = c;
        }
    }
}
