/*
 * One gate of a course. It forwards trigger entries from its TriggerEnterEvent to the PassManager,
 * together with how fast the entering body moves along the gate's forward axis. It shows green or
 * red depending on whether it is the next gate.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
    public class PassPoint : MonoBehaviour
    {
        public UnityAction<PassPoint, float> onPlayerPass;
        public TriggerEnterEvent triggerEnterEvent;
        public MeshRenderer renderer;
        public Material GreenMat;
        public Material RedMat;
        private bool _isHighLight;

        private static string PlayerTag = "Player";

        public bool IsHighLight
        {
            get => _isHighLight;
            set
            {
                _isHighLight = value;
                renderer.material = value ? GreenMat : RedMat;
            }
        }


        void Start()
        {
            triggerEnterEvent.onTriggerEnter += OnTriggerEnter;
        }

        private void OnTriggerEnter(Collider other)
        {
            // The dot product of the rigidbody velocity with the forward axis: 8 m/s straight
            // along forward gives 8, and flying backwards gives a negative value. The entering
            // collider needs an attached rigidbody.
            float angle = Vector3.Dot(other.attachedRigidbody.velocity, transform.forward);
            onPlayerPass?.Invoke(this, angle);
        }
    }
}
