/*
 * Expresses originTrans's rect in targetTrans's local space, measured from the target rect's
 * lower-left corner. The null camera treats originTrans's world position as a screen point.
 * Example: pivot x 10, target rect x -50 and origin rect x -5 give rect.x 55.
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class RectTransformExtensions
    {
        public static bool TransToLocalRect(this RectTransform targetTrans, RectTransform originTrans, out Rect rect)
        {
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(targetTrans, originTrans.position, null, out var pivot))
            {
                var targetTransRect = targetTrans.rect;
                rect = originTrans.rect;
                rect.x += pivot.x - targetTransRect.x;
                rect.y += pivot.y - targetTransRect.y;
                return true;
            }

            rect = Rect.zero;
            return false;
        }
    }
}
