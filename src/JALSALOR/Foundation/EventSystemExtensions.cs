/*
 * Returns the first GameObject hit by a UI raycast at a screen position, or null when nothing is
 * hit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALSALOR.Foundation
{
    public static class EventSystemExtensions
    {
        /// <summary>
        /// Shared result buffer, created on first use and reused so calls avoid allocating a new
        /// list; it is cleared before every raycast.
        /// </summary>
        private static List<RaycastResult> _raycastResults;

        private static List<RaycastResult> RaycastResults
        {
            get
            {
                if (_raycastResults == null)
                    _raycastResults = new List<RaycastResult>();
                return _raycastResults;
            }
        }

        public static GameObject GetFirstPickGameObject(this EventSystem eventSystem, Vector2 position)
        {
            PointerEventData pointerEventData = new PointerEventData(eventSystem)
            {
                position = position
            };
            RaycastResults.Clear();
            eventSystem.RaycastAll(pointerEventData, RaycastResults);
            if (RaycastResults.Count == 0)
                return null;

            // EventSystem.RaycastAll sorts its results, so index 0 is the hit it ranks frontmost.
            return RaycastResults[0].gameObject;
        }
    }
}
