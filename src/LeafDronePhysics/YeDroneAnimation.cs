namespace LeafDronePhysics
{
    using UnityEngine;

    /// <summary>
    /// Spins the four rotors of the FPV drone while it is armed, faster with more throttle; diagonal
    /// pairs turn opposite ways, as on a real quadcopter.
    /// </summary>
    public class YeDroneAnimation : MonoBehaviour
    {
        public Transform FrontLeft;
        public Transform FrontRight;
        public Transform RearLeft;
        public Transform RearRight;

        /// <summary>Degrees per second at idle and at full throttle.</summary>
        public float idleSpeed = 720f;
        public float maxSpeed = 3600f;

        private YeDronePhysics _physics;
        private YeInputModule _input;

        private void Start()
        {
            _physics = GetComponent<YeDronePhysics>();
            _input = GetComponent<YeInputModule>();
        }

        private void Update()
        {
            if (_physics == null || !_physics.armed) return;

            var thrust = _input != null ? Mathf.Clamp01(_input.thrust) : 0f;
            var angle = Mathf.Lerp(idleSpeed, maxSpeed, thrust) * Time.deltaTime;
            if (FrontLeft) FrontLeft.Rotate(0, angle, 0);
            if (RearRight) RearRight.Rotate(0, angle, 0);
            if (FrontRight) FrontRight.Rotate(0, -angle, 0);
            if (RearLeft) RearLeft.Rotate(0, -angle, 0);
        }
    }
}
