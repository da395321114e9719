/*
 * String helpers for null checks, Unity rich-text tags, an MD5 hex digest, ellipsis clamping,
 * measuring text size with a TextGenerator, and replacing spaces for UI text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using JALSALOR.Foundation;

namespace JALSALOR.Foundation {
    public static class StringExtensions {
        public static bool IsNullOrEmpty(this string self) {
            return string.IsNullOrEmpty(self);
        }

        /// <summary>
        /// Example: "Hi".RichText("color", "red") gives "&lt;color=red&gt;Hi&lt;/color&gt;".
        /// </summary>
        public static string RichText(this string targetStr, string richType, string richValue) {
            return "<" + richType + "=" + richValue + ">" + targetStr + "</" + richType + ">";
        }

        public static string RichTextBlod(this string targetStr) {
            return "<b>" + targetStr + "</b>";
        }

        public static string MD5(this string input) {
            using (var md5 = System.Security.Cryptography.MD5.Create()) {
                var inputBytes = Encoding.UTF8.GetBytes(input);
                var hash = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                foreach (var t in hash) {
                    // Each byte becomes two uppercase hex digits, so the 16-byte digest becomes a
                    // 32-character string.
                    sb.Append(t.ToString("X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Keeps the first beginLength and last endLength characters around "..." when str is
        /// longer than their sum.
        /// </summary>
        public static string ClampWithEllipsis(this string str, int beginLength, int endLength) {
            string ellipsis = "...";
            int length = beginLength + endLength;
            int strLength = str.Length;

            // Example: "abcdefghij" with 3 and 2 gives "abc...ij"; a string of 5 or fewer
            // characters is returned unchanged.
            if (strLength > length) {
                StringBuilder sb = new StringBuilder();

                // A zero or negative part is dropped, so beginLength 0 yields only "..." followed
                // by the tail.
                if (beginLength > 0) {
                    string begin = strLength > beginLength ? str.Substring(0, beginLength) : str;
                    sb.Append(begin);
                }

                sb.Append(ellipsis);

                if (endLength > 0) {
                    string end = strLength > endLength ? str.Substring(strLength - endLength, endLength) : str;
                    sb.Append(end);
                }

                return sb.ToString();
            }

            return str;
        }

        public static Vector2 PreferredSize(this string str, Vector2 contentSize, Font font, int fontSize, float lineSpacing = 1f,
                                            FontStyle fontStyle = FontStyle.Normal, float scaleFactor = 1f) {
            var textGenerator = new TextGenerator();
            var generationSettings = new TextGenerationSettings {
                                                                    generationExtents = contentSize,
                                                                    font = font,
                                                                    fontSize = fontSize,
                                                                    fontStyle = fontStyle,
                                                                    lineSpacing = lineSpacing,
                                                                    scaleFactor = scaleFactor,
                                                                };
            // Only the extents, font, size, style, line spacing and scale are set; the other
            // settings keep the struct's default values.
            var width = textGenerator.GetPreferredWidth(str, generationSettings);
            var height = textGenerator.GetPreferredHeight(str, generationSettings);

            return new Vector2(width, height);
        }

        /// <summary>
        /// Reads the font, size, spacing and style from label; the label's own rect size is not
        /// used.
        /// </summary>
        public static Vector2 PreferredSize(this string str, Vector2 contentSize, Text label, float scaleFactor = 1f) {
            return str.PreferredSize(contentSize, label.font, label.fontSize, label.lineSpacing, label.fontStyle,
                                     scaleFactor);
        }

        /// <summary>
        /// 过滤空格和回车
        /// </summary>
        public static string FilterSpace(this string str) {
            // Turns every space into a non-breaking space (U+00A0) instead of removing it, and
            // deletes "\n"; "\r" is left in place.
            str = str.Replace(" ", "\u00A0");
            str = str.Replace("\n", "");
            return str;
        }
    }
}
