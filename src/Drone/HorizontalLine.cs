/*
 * Draws an artificial horizon: roll rotates the content, pitch slides it vertically, and the
 * canvas group's alpha shows or hides it.
 */
using UnityEngine;

namespace Drone
{
    public class HorizontalLine : MonoBehaviour
    {
        public RectTransform content;
        public CanvasGroup   canvasGroup;

        public float height = 300;

        public void Show()
        {
            canvasGroup.alpha = 1;
        }

        public void Hide()
        {
            canvasGroup.alpha = 0;
        }

        public void UpdateRollAngle(float angle)
        {
            content.eulerAngles = new Vector3(0, 0, angle);
        }

        /// <summary>
        /// Maps Euler x from the 0–360 range to -180–180 and flips the sign when upside down. With
        /// height 300, an angle of 330 becomes -30, giving y = -100.
        /// </summary>
        public void UpdatePitchAngle(float angle, Vector3 up)
        {
            if (angle >= 180) angle -= 360;
            if (up.y < 0) angle *= -1;

            content.anchoredPosition = new Vector2(0, angle / 90 * height);
        }
    }
}
