namespace LeafDronePhysics
{
    using UnityEngine;

    /// <summary>
    /// Quadcopter flight model on the Rigidbody. The sticks of the YeInputModule move a target
    /// attitude (TargetQuad) and the body is turned toward it by torque; the motors push along the
    /// body's up axis. ACRO turns the target at the stick rates and holds it when the sticks are
    /// centred; ANGLE tilts it by stick × maxAngle and levels it when centred; HORIZON turns like ACRO
    /// while pitch or roll is moved and levels when both are centred. In ACRO the throttle is the
    /// share of full thrust; in ANGLE and HORIZON it asks for a climb or sink rate and the altitude
    /// gains hold the height. Disarmed, the motors give nothing and the target follows the body.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class YeDronePhysics : MonoBehaviour
    {
        private const float AttitudeGain = 10f; // 1/s: turn rate asked per radian of attitude error
        private const float RateGain = 20f; // 1/s: how fast the turn rate follows what is asked
        private const float Centred = 0.05f;
        private const float MaxAltitudeError = 0.5f;
        private const float NormalMaxAngularVelocity = 50f;

        public YeDronePhysicsConfiguration physicsConfig = new YeDronePhysicsConfiguration();
        public YeDronePhysicsFlightConfiguration flightConfig = YeDronePhysicsFlightConfiguration.ACRO;
        public bool armed;

        /// <summary>Climb or sink speed (m/s) at full throttle stick in ANGLE and HORIZON.</summary>
        public float climbSpeed = 4f;

        /// <summary>Impacts faster than this (m/s) throw the drone out of control for ResetCollisionDuration seconds.</summary>
        public float CollisionMinSpeed = 5f;
        public float ResetCollisionDuration = 1f;
        /// <summary>Spin limit (rad/s) while the drone tumbles after an impact.</summary>
        public float MaxAngularSpeed = 20f;
        public bool IsCollision;

        /// <summary>The attitude the controller steers to; a transform of its own, out of the drone's hierarchy.</summary>
        public Transform TargetQuad;

        /// <summary>The motor force of the last physics step, in world space.</summary>
        public Vector3 appliedForce { get; private set; }

        public float MaxSpeed => physicsConfig.maxSpeed;

        private Rigidbody _rb;
        private YeInputModule _input;
        private Vector3 _errorIntegral;
        private float _targetAltitude;
        private float _altitudeIntegral;
        private float _collisionEnd = -1f;

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
            _input = GetComponent<YeInputModule>();
            if (TargetQuad == null)
            {
                TargetQuad = new GameObject(name + " Target").transform;
            }

            _rb.maxAngularVelocity = NormalMaxAngularVelocity;
            FollowBody();
        }

        private void OnDestroy()
        {
            if (TargetQuad != null && TargetQuad.parent == null && TargetQuad != transform)
            {
                Destroy(TargetQuad.gameObject);
            }
        }

        /// <summary>
        /// Clears the controller's memory after a reset or restart: the drone stands level at its
        /// heading, still, and the target attitude and height are where it is.
        /// </summary>
        public void ResetInternals()
        {
            _rb.velocity = Vector3.zero;
            _rb.angularVelocity = Vector3.zero;
            transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            IsCollision = false;
            _collisionEnd = -1f;
            _rb.maxAngularVelocity = NormalMaxAngularVelocity;
            FollowBody();
        }

        private void FollowBody()
        {
            TargetQuad.localRotation = transform.rotation;
            _targetAltitude = transform.position.y;
            _errorIntegral = Vector3.zero;
            _altitudeIntegral = 0;
        }

        private void FixedUpdate()
        {
            _rb.mass = physicsConfig.mass;
            _rb.drag = physicsConfig.drag;
            _rb.angularDrag = physicsConfig.angularDrag;
            appliedForce = Vector3.zero;

            if (_collisionEnd >= 0 && Time.time >= _collisionEnd)
            {
                _collisionEnd = -1f;
                IsCollision = false;
                _rb.maxAngularVelocity = NormalMaxAngularVelocity;
                TargetQuad.localRotation = _rb.rotation;
            }

            if (!armed || _input == null)
            {
                FollowBody();
                return;
            }

            var dt = Time.fixedDeltaTime;
            var feedForward = MoveTarget(dt);
            if (!IsCollision)
            {
                Steer(feedForward, dt);
            }

            appliedForce = transform.up * MotorForce(dt);
            _rb.AddForce(appliedForce, ForceMode.Force);

            // The speed this step would reach is held to MaxSpeed.
            var next = _rb.velocity + (appliedForce / _rb.mass + (_rb.useGravity ? Physics.gravity : Vector3.zero)) * dt;
            if (next.magnitude > MaxSpeed)
            {
                _rb.AddForce(next.normalized * MaxSpeed - next, ForceMode.VelocityChange);
            }
        }

        /// <summary>Moves the target attitude by the sticks; returns the turn rate asked (rad/s, world).</summary>
        private Vector3 MoveTarget(float dt)
        {
            var yawRate = _input.Rate(_input.yaw);
            var pitch = _input.pitch;
            var roll = _input.roll;
            var heading = TargetQuad.localRotation.eulerAngles.y;
            var acro = flightConfig == YeDronePhysicsFlightConfiguration.ACRO ||
                       flightConfig == YeDronePhysicsFlightConfiguration.HORIZON &&
                       (Mathf.Abs(pitch) > Centred || Mathf.Abs(roll) > Centred);
            if (acro)
            {
                // Stick forward pitches the nose down (+x), stick right rolls right (-z).
                var rates = new Vector3(_input.Rate(pitch), yawRate, -_input.Rate(roll));
                TargetQuad.localRotation *= Quaternion.Euler(rates * dt);
                return TargetQuad.localRotation * (rates * Mathf.Deg2Rad);
            }

            var maxAngle = _input.ratesConfig.maxAngle;
            var tilt = flightConfig == YeDronePhysicsFlightConfiguration.ANGLE ? 1f : 0f;
            TargetQuad.localRotation = Quaternion.Euler(pitch * maxAngle * tilt, heading + yawRate * dt, -roll * maxAngle * tilt);
            return Vector3.up * (yawRate * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Torque toward the target: the attitude error (plus p, and i on its sum) asks for a turn
        /// rate, and d adds to how hard the body's turn rate is pulled to it.
        /// </summary>
        private void Steer(Vector3 feedForward, float dt)
        {
            (TargetQuad.localRotation * Quaternion.Inverse(_rb.rotation)).ToAngleAxis(out var angle, out var axis);
            if (angle > 180f) angle -= 360f;
            var error = float.IsInfinity(axis.x) || float.IsNaN(axis.x) ? Vector3.zero : axis * (angle * Mathf.Deg2Rad);
            _errorIntegral += error * dt;

            var wanted = feedForward + error * (AttitudeGain + physicsConfig.p) + _errorIntegral * physicsConfig.i;
            var torque = (wanted - _rb.angularVelocity) * (RateGain + physicsConfig.d);
            _rb.AddTorque(torque, ForceMode.Acceleration);
        }

        /// <summary>Motor force in newtons along the body's up axis, at most physicsConfig.thrust.</summary>
        private float MotorForce(float dt)
        {
            if (flightConfig == YeDronePhysicsFlightConfiguration.ACRO)
            {
                return Mathf.Clamp01(_input.thrust) * physicsConfig.thrust;
            }

            // Throttle stick -1..1 asks for a sink or climb speed; a PID on height gives the
            // vertical acceleration, tilted thrust is raised to keep it.
            var climb = (Mathf.Clamp01(_input.thrust) * 2f - 1f) * climbSpeed;
            var height = transform.position.y;
            _targetAltitude = Mathf.Clamp(_targetAltitude + climb * dt, height - MaxAltitudeError, height + MaxAltitudeError);
            var error = _targetAltitude - height;
            _altitudeIntegral += error * dt;
            var accel = -Physics.gravity.y + physicsConfig.pAltitude * error + physicsConfig.iAltitude * _altitudeIntegral +
                        physicsConfig.dAltitude * (climb - _rb.velocity.y);
            var force = _rb.mass * accel / Mathf.Max(transform.up.y, 0.3f);
            return Mathf.Clamp(force, 0f, physicsConfig.thrust);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (IsCollision || collision.relativeVelocity.magnitude <= CollisionMinSpeed) return;

            IsCollision = true;
            _rb.maxAngularVelocity = MaxAngularSpeed;
            _collisionEnd = Time.time + ResetCollisionDuration;
        }
    }
}
