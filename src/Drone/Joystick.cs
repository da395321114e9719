/*
 * Acts as an on-screen stick. A pointer position over the joystick image becomes a vector measured
 * from the image centre, divided by radius and clamped to length 1. The handle moves to match, and
 * each axis is reported through onTouchX and onTouchY. MoveJoystickHandle is public so other code,
 * such as the settings panel preview, can place the handle without touch input.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Drone
{
    public class Joystick : UIBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler
    {
        public Image joystick;
        public Image joystickHandle;
        public bool interactable = true;
        public bool autoZero = true;
        public float radius = 80f;
        public Vector2 OutputVector { get; private set; }
        public UnityAction<float> onTouchX;
        public UnityAction<float> onTouchY;

        public virtual void OnPointerDown(PointerEventData pointerED)
        {
            if (!interactable) return;
            OnDrag(pointerED);
        }

        public virtual void OnDrag(PointerEventData pointerED)
        {
            if (!interactable) return;
            Vector2 point;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(joystick.rectTransform, pointerED.position,
                    pointerED.pressEventCamera, out point))
            {
                // Moves the origin from the pivot to the rect's bottom-left and then to its
                // centre. For a 200x200 rect with pivot 0.5 and a local point (100,0): (200,100) -
                // (100,100) = (100,0), divided by 80 gives (1.25,0), which is clamped to (1,0).
                var pivotOffset = joystick.rectTransform.rect.size * joystick.rectTransform.pivot;
                point = point + pivotOffset;
                var size = joystick.rectTransform.rect.size;
                OutputVector = (point - size * 0.5f) / radius;
                OutputVector = OutputVector.magnitude > 1 ? OutputVector.normalized : OutputVector;
                MoveJoystickHandle(OutputVector);
                onTouchX?.Invoke(OutputVector.x);
                onTouchY?.Invoke(OutputVector.y);
            }
        }

        public virtual void OnPointerUp(PointerEventData pointerED)
        {
            // With autoZero off, the stick and its output keep the last dragged position after
            // release.
            if (!interactable || !autoZero)
                return;
            OutputVector = Vector2.zero;
            MoveJoystickHandle(OutputVector);
            onTouchX?.Invoke(OutputVector.x);
            onTouchY?.Invoke(OutputVector.y);
        }

        public void MoveJoystickHandle(Vector2 inputVector)
        {
            joystickHandle.rectTransform.anchoredPosition = inputVector * radius;
        }
    }
}
