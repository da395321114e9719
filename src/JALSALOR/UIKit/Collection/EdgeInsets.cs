/*
 * Holds four float margins, one per side, as a serializable value type so Unity can save it in
 * inspector fields.
 */
using System;
using UnityEngine;

namespace JALSALOR.UIKit.Collection
{
    [Serializable]
    public struct EdgeInsets
    {
        public float top;
        public float left;
        public float bottom;
        public float right;

        /// <summary>
        /// Arguments run top, left, bottom, right, which is not clockwise order.
        /// </summary>
        public EdgeInsets (float top, float left, float bottom, float right)
        {
            this.top = top;
            this.left = left;
            this.bottom = bottom;
            this.right = right;
        }

        public EdgeInsets (float value)
        {
            this.top = value;
            this.left = value;
            this.bottom = value;
            this.right = value;
        }
    }
}
