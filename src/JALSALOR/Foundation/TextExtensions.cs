/*
 * Measures what fits in a UI Text using TextGenerator. CharacterCountVisible counts the characters
 * that fit a size. SetTextWithEllipsis uses it to cut a label's text to its own rect with a
 * trailing "...". GetFitStr keeps the leading characters whose summed widths stay under a width.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALSALOR.Foundation
{
    public static class TextExtensions
    {
        public static int CharacterCountVisible(this Text label, string str, Vector2 size)
        {
            var textGenerator = new TextGenerator();
            // Uses all of the label's own settings, with size as the extents.
            var generationSettings = label.GetGenerationSettings(size);

            textGenerator.Populate(str, generationSettings);

            // Number of characters of str visible within size, using the label's
            // own settings.
            return textGenerator.characterCountVisible;
        }

        public static void SetTextWithEllipsis(this Text label, string text)
        {
            var rectTransform = label.transform as RectTransform;
            var size = rectTransform.rect.size;
            int visibleCount = label.CharacterCountVisible(text, size);
            
            if (text.Length > visibleCount)
            {
                string ellipsis = "...";
                // Keeps visibleCount - 3 leading characters plus "...". Example: visibleCount 10 on 20 characters
                // gives the first 7 and "...". If visibleCount is 3 or less, only "..." remains.
                text = text.ClampWithEllipsis(visibleCount - ellipsis.Length, 0);
            }
            
            label.text = text;
        }

        public static string GetFitStr(this Text view, Vector2 contentSize, string str, float width, float scaleFactor = 1f)
        {
            List<char> tempStrList = new List<char>();
            TextGenerator tempTextGenerator = new TextGenerator(); 
            var generationSettings = new TextGenerationSettings
                                     {
                                         generationExtents = contentSize,
                                         font = view.font,
                                         fontSize = view.fontSize,
                                         fontStyle = view.fontStyle,
                                         lineSpacing = view.lineSpacing,
                                         scaleFactor = scaleFactor,
                                     };
            // Each character is measured alone, so kerning between neighbours is not counted.
            // Example: width 10 with characters 3 units wide keeps three characters (10, 7 and 4
            // remain before each) and stops at the fourth, since 3 ≥ 1.
            foreach (char c in str)
            {
                float charWidth = tempTextGenerator.GetPreferredWidth(c.ToString(), generationSettings);
                // Stops at the first character that does not fit, even if later, narrower ones
                // would fit.
                if (charWidth >= width)
                    break;
                width -= charWidth; 
                tempStrList.Add(c);
            }
            return new string(tempStrList.ToArray());
        }
    }
}
