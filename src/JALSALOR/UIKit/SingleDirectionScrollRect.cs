/*
 * A ScrollRect that locks each drag to one axis, chosen from the first drag delta, and re-enables
 * both axes when the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALSALOR.UIKit
{
    public class SingleDirectionScrollRect : ScrollRect
    {
        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (!IsActive())
                return;

            // Equal deltas, including a zero delta, choose vertical.
            if (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y))
            {
                horizontal = true;
                vertical = false;
            }
            else
            {
                horizontal = false;
                vertical = true;
            }
            base.OnBeginDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            // Re-enabling both axes lets the next drag choose its own direction.
            horizontal = true;
            vertical = true;
        }
    }
}
