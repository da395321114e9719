/*
 * Draws a line split around a text gap, with vertical end pieces, where every bar has a matching
 * outline rect that is larger by outlineThick. Each property setter stores its value and acts only
 * when the value changes. Layout setters call RefreshAnchor, which resets pivots and then calls
 * RefreshLine; RefreshLine recomputes all sizes and the middle offset. Colour setters call their
 * colour refresh, and font setters write straight to the Text. Init writes the backing fields
 * directly and then runs all four refreshes, so the visuals match the stored state. Update turns
 * the text toward the main camera when isLookAtCamera is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace JALSALOR.UIKit
{
    public class LineUI : MonoBehaviour
    {
        public enum Type
        {
            Horizontal,
            Vertical
        }
        private Type _type = Type.Horizontal;
        public Type type
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    // Vertical rotates the middle transform +90 and the line transform -90 about
                    // Z, and Horizontal sets both to zero; because of the change check, assigning
                    // the current type again does not re-apply these rotations.
                    middleTransform.localEulerAngles = new Vector3(0, 0, value == Type.Vertical ? 90 : 0);
                    lineTransform.localEulerAngles = new Vector3(0, 0, value == Type.Vertical ? -90 : 0);
                    RefreshAnchor();
                }
            }
        }
        [Header("字体")]
        public RectTransform textTransform;
        public Text content;
        private float _textPivot;
        /// <summary>
        /// Share of the free length (lineWidth minus textSpace) placed left of the text gap; the
        /// right bar gets the rest, so 0.5 centres the text.
        /// </summary>
        public float textPivot
        {
            get => _textPivot;
            set
            {
                if (_textPivot != value)
                {
                    _textPivot = value;
                    RefreshLine();
                }
            }
        }
        private float _textSpace;
        /// <summary>
        /// Length of the gap left in the line for the text; RefreshLine subtracts it before
        /// splitting the line into left and right bars.
        /// </summary>
        public float textSpace
        {
            get => _textSpace;
            set
            {
                if (_textSpace != value)
                {
                    _textSpace = value;
                    RefreshLine();
                }
            }
        }
        private int _fontSize;
        public int fontSize
        {
            get => _fontSize;
            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    // Font values go straight to the Text component and do not affect layout, so
                    // no refresh is called.
                    content.fontSize = value;
                }
            }
        }
        private Color _fontColor;
        public Color fontColor
        {
            get => _fontColor;
            set
            {
                if (_fontColor != value)
                {
                    _fontColor = value;
                    content.color = value;
                }
            }
        }

        [Header("线条")]
        public RectTransform lineTransform;
        public RectTransform middleTransform;
        public RectTransform leftEndTransform;
        public RectTransform rightEndTransform;

        [Header("左边线条")]
        public RectTransform leftLineV;
        public RectTransform leftLineH;
        public RectTransform leftOutlineH;
        public RectTransform leftOutlineV;

        [Header("右边线条")]
        public RectTransform rightLineV;
        public RectTransform rightLineH;
        public RectTransform rightOutlineH;
        public RectTransform rightOutlineV;

        private Color _lineColor = Color.white;
        public Color lineColor
        {
            get => _lineColor;
            set
            {
                if (_lineColor != value)
                {
                    _lineColor = value;
                    RefreshLineColor();
                }
            }
        }

        private Color _outlineColor = Color.red;
        public Color outlineColor
        {
            get => _outlineColor;
            set
            {
                if (_outlineColor != value)
                {
                    _outlineColor = value;
                    RefreshOutlineColor();
                }
            }
        }
        /// <summary>
        /// Becomes the x pivot of lineTransform in RefreshAnchor; lineVPivot becomes the y pivot of
        /// both end transforms.
        /// </summary>
        private float _lineHPivot;
        public float lineHPivot
        {
            get => _lineHPivot;
            set
            {
                if (_lineHPivot != value)
                {
                    _lineHPivot = value;
                    RefreshAnchor();
                }
            }
        }
        private float _lineVPivot;
        public float lineVPivot
        {
            get => _lineVPivot;
            set
            {
                if (_lineVPivot != value)
                {
                    _lineVPivot = value;
                    RefreshAnchor();
                }
            }
        }
        private float _lineWidth;
        public float lineWidth
        {
            get => _lineWidth;
            set
            {
                if (_lineWidth != value)
                {
                    _lineWidth = value;
                    RefreshLine();
                }
            }
        }

        private float _lineHeight;
        public float lineHeight
        {
            get => _lineHeight;
            set
            {
                if (_lineHeight != value)
                {
                    _lineHeight = value;
                    RefreshLine();
                }
            }
        }
        private float _lineThick;
        /// <summary>
        /// Thickness of the line bars; the outline rects add outlineThick on each side of it.
        /// </summary>
        public float lineThick
        {
            get => _lineThick;
            set
            {
                if (_lineThick != value)
                {
                    _lineThick = value;
                    RefreshLine();
                }
            }
        }
        private float _outlineThick;
        public float outlineThick
        {
            get => _outlineThick;
            set
            {
                if (_outlineThick != value)
                {
                    _outlineThick = value;
                    RefreshLine();
                }
            }
        }

        [Header("Images")]
        public List<Image> lineImages;
        public List<Image> outlineImages;

        public Outline textOutline;

        private bool _isLookAtCamera = false;
        public bool isLookAtCamera
        {
            get => _isLookAtCamera;
            set
            {
                if (_isLookAtCamera != value)
                {
                    _isLookAtCamera = value;
                    // Turning the option off resets the text to zero local rotation; turning it on
                    // takes effect in the next Update.
                    if (!value)
                    {
                        textTransform.localEulerAngles = Vector3.zero;
                    }
                }
            }
        }

        private Transform _cameraTransform = null;
        private Transform cameraTransform
        {
            get
            {
                // The main camera's transform is looked up once and cached; later changes of
                // Camera.main are not picked up while the cached transform is still alive.
                if (_cameraTransform == null)
                {
                    _cameraTransform = Camera.main.transform;
                }
                return _cameraTransform;
            }
        }

        /// <summary>
        /// Sets backing fields instead of properties, because the setters skip equal values and
        /// would leave the visuals unrefreshed; outline colour starts clear, which hides the
        /// outlines.
        /// </summary>
        public void Init()
        {
            _type = Type.Horizontal;
            _lineVPivot = 0.5f;
            _lineHPivot = 0.5f;
            _textPivot = 0.5f;
            _fontSize = 10;
            _textSpace = 0.5f;
            _fontColor = Color.white;
            _lineWidth = 2;
            _lineHeight = 0.1f;
            _lineColor = Color.white;
            _lineThick = 0.01f;
            _outlineThick = 0.01f;
            _outlineColor = Color.clear;
            _isLookAtCamera = false;
            RefreshAnchor();
            RefreshLine();
            RefreshLineColor();
            RefreshOutlineColor();
        }

        void Update()
        {
            if (isLookAtCamera)
            {
                textTransform.rotation = cameraTransform.rotation;
            }
        }

        private void RefreshLine()
        {
            lineTransform.sizeDelta = new Vector2(lineWidth, 0);
            leftEndTransform.sizeDelta = new Vector2(0, lineHeight);
            rightEndTransform.sizeDelta = new Vector2(0, lineHeight);

            // Moves the middle to the centre of the text gap, measured from the line's centre.
            // Example: lineWidth 2, textSpace 0.5, textPivot 0.25 gives 0.5 - 1 - (0.125 - 0.25) =
            // -0.375, and -1 + 0.375 (left bar) + 0.25 (half the gap) is also -0.375.
            middleTransform.anchoredPosition3D = new Vector3(lineWidth * textPivot - lineWidth / 2 - (textSpace * textPivot - textSpace / 2), 0, 0);

            // With the same numbers, the left bar is 1.5 * 0.25 = 0.375 long and the right bar is
            // 1.125, so the bars plus the gap add up to lineWidth.
            leftLineH.sizeDelta = new Vector2((lineWidth - textSpace) * textPivot, lineThick);
            rightLineH.sizeDelta = new Vector2((lineWidth - textSpace) * (1 - textPivot), lineThick);
            // The end pieces are lineThick taller than lineHeight, so they overlap the horizontal
            // bars at the corners.
            leftLineV.sizeDelta = new Vector2(lineThick, lineHeight + lineThick);
            rightLineV.sizeDelta = new Vector2(lineThick, lineHeight + lineThick);

            // Each horizontal outline grows by outlineThick in length, which adds one margin at
            // the outer end, and by 2*outlineThick in thickness to frame the bar on both sides.
            leftOutlineH.sizeDelta = new Vector2((lineWidth - textSpace) * textPivot + outlineThick, lineThick + outlineThick * 2);
            rightOutlineH.sizeDelta = new Vector2((lineWidth - textSpace) * (1 - textPivot) + outlineThick, lineThick + outlineThick * 2);
            leftOutlineV.sizeDelta = new Vector2(lineThick + outlineThick * 2, lineHeight + lineThick + outlineThick * 2);
            rightOutlineV.sizeDelta = new Vector2(lineThick + outlineThick * 2, lineHeight + lineThick + outlineThick * 2);
        }

        /// <summary>
        /// Sets only the left end piece; the next RefreshLine sets it back to lineHeight +
        /// lineThick.
        /// </summary>
        public void SetLeftLineHeight(float height)
        {
            leftLineV.sizeDelta = new Vector2(lineThick, height);
        }

        public void SetRightLineHeight(float height)
        {
            rightLineV.sizeDelta = new Vector2(lineThick, height);
        }

        /// <summary>
        /// A left pivot x of 1 and a right pivot x of 0 make the ends grow outward from the line
        /// ends. The positions are reset to zero here, which clears the middle offset, so
        /// RefreshLine must run last to restore it.
        /// </summary>
        private void RefreshAnchor()
        {
            lineTransform.pivot = new Vector2(lineHPivot, 0.5f);
            lineTransform.anchoredPosition3D = Vector3.zero;
            middleTransform.pivot = new Vector2(0.5f, 0.5f);
            middleTransform.anchoredPosition3D = Vector3.zero;
            leftEndTransform.pivot = new Vector2(1, lineVPivot);
            leftEndTransform.anchoredPosition3D = Vector3.zero;
            rightEndTransform.pivot = new Vector2(0, lineVPivot);
            rightEndTransform.anchoredPosition3D = Vector3.zero;
            RefreshLine();
        }

        private void RefreshLineColor()
        {
            for (int i = 0; i < lineImages.Count; i++)
            {
                lineImages[i].color = lineColor;
            }
        }

        private void RefreshOutlineColor()
        {
            // The outline colour also goes to the text's Outline effect, so textOutline must be
            // assigned.
            textOutline.effectColor = outlineColor;
            for (int i = 0; i < outlineImages.Count; i++)
            {
                outlineImages[i].color = outlineColor;
            }
        }
    }
}
