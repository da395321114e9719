/*
 * Forwards this object's 3D trigger enter and exit events, with the other collider's GameObject,
 * and its own disable event to public delegates; any delegate left null is skipped.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class TriggerDetector : MonoBehaviour
    {
        public UnityAction<GameObject> onTriggerEnter;
        public UnityAction<GameObject> onTriggerExit;
        public UnityAction onDisable;
        
        private void OnTriggerEnter(Collider other)
        {
            onTriggerEnter?.Invoke(other.gameObject);
        }

        private void OnTriggerExit(Collider other)
        {
            onTriggerExit?.Invoke(other.gameObject);
        }

        private void OnDisable()
        {
            onDisable?.Invoke();
        }
    }
}
