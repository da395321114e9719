/*
 * Turns touch input into gesture callbacks each frame. One moving finger reports its pixel
 * movement to panGestureAction, and two fingers report the change in distance between them to
 * scaleGestureAction. Frames with no touch or with more than two touches raise nothing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class GestureOperator : MonoBehaviour
    {
        public UnityAction<Vector2> panGestureAction;
        public UnityAction<float> scaleGestureAction;

        /// <summary>
        /// Finger positions as of the last two-finger Began or Moved frame; the next scale delta is
        /// measured against them.
        /// </summary>
        private Vector2 lastPoint0 = Vector2.zero;
        private Vector2 lastPoint1 = Vector2.zero;
        
        
        public void Update()
        {
            if (Input.touchCount < 1 || Input.touchCount > 2)
                return;

            int touchCount = Input.touchCount;
            if (touchCount == 1) {
                // 单指触摸移动
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Moved) {
                    Vector2 pos = touch.deltaPosition;
                    panGestureAction?.Invoke(pos);
                }
            }
            else if (touchCount == 2) {
                // 双指触摸缩放
                Touch touch0 = Input.GetTouch(0);
                Touch touch1 = Input.GetTouch(1);

                if (touch0.phase == TouchPhase.Began || touch1.phase == TouchPhase.Began) {
                    lastPoint0 = touch0.position;
                    lastPoint1 = touch1.position;

                    // A newly placed finger resets the baseline, so no jump is reported.
                    scaleGestureAction?.Invoke(0);
                }
                else if (touch0.phase == TouchPhase.Moved || touch1.phase == TouchPhase.Moved) {
                    // 计算前后帧手指的距离
                    Vector2 tempPoint0 = touch0.position;
                    Vector2 tempPoint1 = touch1.position;
                    float lastMagnitude = Vector2.Distance(lastPoint0, lastPoint1);
                    float tempMagnitude = Vector2.Distance(tempPoint0, tempPoint1);

                    lastPoint0 = tempPoint0;
                    lastPoint1 = tempPoint1;
                    // Positive when the fingers spread: 100 pixels apart last time and 120 now
                    // gives +20.
                    scaleGestureAction?.Invoke(tempMagnitude - lastMagnitude);
                }
                else {
                    scaleGestureAction?.Invoke(0);
                }
            }
        }
    }
}
