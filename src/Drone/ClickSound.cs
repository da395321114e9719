/*
 * Plays the shared AudioManager click sound whenever an EventSystem pointer click lands on this
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using JALSALOR.Foundation;

namespace Drone
{
    public class ClickSound : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            MonoSingleton<AudioManager>.Instance.PlayClickSound();
        }
    }
}
