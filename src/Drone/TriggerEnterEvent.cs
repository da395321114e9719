/*
 * Relays Unity's trigger-enter message to a code delegate and to an inspector UnityEvent, so
 * components such as PassPoint can react to a collider on another GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
    public class TriggerEnterEvent : MonoBehaviour
    {
        public UnityAction<Collider> onTriggerEnter;
        public UnityEvent<Collider> onTriggerEnterEvent;


        void OnTriggerEnter(Collider other)
        {
            onTriggerEnter?.Invoke(other);
            onTriggerEnterEvent?.Invoke(other);
        }
    }
}
