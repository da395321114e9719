// Stand-in for the Unity engine's Rigidbody (and the Rigidbody2D type the game names): a plain body integrated by the physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    /// <summary>
    /// The pose is the Transform's world position and rotation. Each physics step (after all FixedUpdate calls)
    /// a non-kinematic body gets gravity and the accumulated forces, drag as v /= 1 + drag·dt, angular
    /// velocity through the diagonal inertia tensor (in the body's frame), the |ω| limit, the constraints
    /// (axes in world space), then moves; it turns about its centre of mass. Forces are cleared after each step.
    /// </summary>
    public class Rigidbody : Component
    {
        private float _mass = 1f;
        private Vector3 _centerOfMass, _inertiaTensor;
        private bool _centerOfMassSet, _inertiaTensorSet;
        [NonSerialized] private Vector3 _velocity, _angularVelocity;
        [NonSerialized] private Vector3 _accel, _deltaV, _torque, _angularAccel, _angularImpulse, _deltaW;
        [NonSerialized] private Vector3? _movePosition;
        [NonSerialized] private Quaternion? _moveRotation;
        [NonSerialized] private bool _sleeping;
        [NonSerialized] internal Vector3 lastPosition;   // pose at the end of the previous step
        [NonSerialized] internal bool hasLastPosition;
        [NonSerialized] internal readonly List<Collider> colliders = new List<Collider>();

        public Rigidbody() { PhysicsWorld.Ensure(); }

        public float mass
        {
            get => _mass;
            set => _mass = Math.Max(value, 1e-7f);
        }

        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 velocity
        {
            get => _velocity;
            set { _velocity = value; _sleeping = false; }
        }

        /// <summary>Radians per second, world space.</summary>
        public Vector3 angularVelocity
        {
            get => _angularVelocity;
            set { _angularVelocity = value; _sleeping = false; }
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>Local to the body's pose; by default the centre of its (non-trigger) colliders' box, else zero.</summary>
        public Vector3 centerOfMass
        {
            get
            {
                if (_centerOfMassSet) return _centerOfMass;
                return LocalBox(out var c, out _) ? c : Vector3.zero;
            }
            set { _centerOfMass = value; _centerOfMassSet = true; }
        }

        public Vector3 worldCenterOfMass => position + rotation * centerOfMass;

        /// <summary>Diagonal, in the body's frame: that of a solid box the size of its colliders' box, else (1, 1, 1).</summary>
        public Vector3 inertiaTensor
        {
            get
            {
                if (_inertiaTensorSet) return _inertiaTensor;
                if (!LocalBox(out _, out var s)) return Vector3.one;
                float k = _mass / 12f;
                return new Vector3(Math.Max(k * (s.y * s.y + s.z * s.z), 1e-6f),
                    Math.Max(k * (s.x * s.x + s.z * s.z), 1e-6f),
                    Math.Max(k * (s.x * s.x + s.y * s.y), 1e-6f));
            }
            set { _inertiaTensor = value; _inertiaTensorSet = true; }
        }

        public void ResetInertiaTensor() => _inertiaTensorSet = false;

        // ---- forces ----
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: _accel += force / _mass; break;
                case ForceMode.Acceleration: _accel += force; break;
                case ForceMode.Impulse: _deltaV += force / _mass; break;
                case ForceMode.VelocityChange: _deltaV += force; break;
            }
            _sleeping = false;
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(rotation * force, mode);

        /// <summary>Force and Impulse go through the inertia tensor; Acceleration and VelocityChange do not.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: _torque += torque; break;
                case ForceMode.Acceleration: _angularAccel += torque; break;
                case ForceMode.Impulse: _angularImpulse += torque; break;
                case ForceMode.VelocityChange: _deltaW += torque; break;
            }
            _sleeping = false;
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(rotation * torque, mode);

        /// <summary>The force, plus the torque (position − worldCenterOfMass) × force, both in the given mode.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => _velocity + Vector3.Cross(_angularVelocity, worldPoint - worldCenterOfMass);

        /// <summary>Moves the body at the next physics step; a kinematic body's move also gives the velocity its contacts report.</summary>
        public void MovePosition(Vector3 position) => _movePosition = position;

        public void MoveRotation(Quaternion rot) => _moveRotation = rot.normalized;

        public void Sleep()
        {
            _sleeping = true;
            _velocity = _angularVelocity = Vector3.zero;
        }

        public void WakeUp() => _sleeping = false;

        public bool IsSleeping() => _sleeping;

        // ---- the physics step ----
        internal bool IsDynamic => !isKinematic;

        internal float InverseMass => isKinematic ? 0f : 1f / _mass;

        /// <summary>The velocity contacts see: a kinematic body's comes from how far it moved over the step.</summary>
        internal Vector3 ContactVelocity(float dt) =>
            !isKinematic ? _velocity : hasLastPosition && dt > 0 ? (position - lastPosition) / dt : Vector3.zero;

        /// <summary>Zeroes the world axes that the position constraints freeze.</summary>
        internal Vector3 MaskPosition(Vector3 v)
        {
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            return v;
        }

        private Vector3 MaskRotation(Vector3 w)
        {
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
            return w;
        }

        private Vector3 ApplyInverseInertia(Vector3 torque, Quaternion rot)
        {
            if (torque == Vector3.zero) return Vector3.zero;
            var I = inertiaTensor;
            var l = Quaternion.Inverse(rot) * torque;
            return rot * new Vector3(l.x / I.x, l.y / I.y, l.z / I.z);
        }

        internal void Integrate(float dt)
        {
            var t = transform;
            Vector3 pos = t.position, startPos = pos;
            Quaternion rot = t.rotation, startRot = rot;
            if (!isKinematic && !_sleeping)
            {
                var v = _velocity + ((useGravity ? Physics.gravity : Vector3.zero) + _accel) * dt + _deltaV;
                v *= 1f / (1f + Math.Max(0f, drag) * dt);
                var w = _angularVelocity + (_angularAccel + ApplyInverseInertia(_torque, rot)) * dt
                        + _deltaW + ApplyInverseInertia(_angularImpulse, rot);
                w *= 1f / (1f + Math.Max(0f, angularDrag) * dt);
                if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
                v = MaskPosition(v);
                w = MaskRotation(w);
                _velocity = v;
                _angularVelocity = w;

                var com = centerOfMass;
                var worldCom = pos + rot * com + v * dt;
                float angle = w.magnitude * dt;
                if (angle > 0) rot = (Quaternion.AngleAxis(angle * Mathf.Rad2Deg, w) * rot).normalized;
                pos = worldCom - rot * com;
                var frozen = constraints;
                if ((frozen & RigidbodyConstraints.FreezePositionX) != 0) pos.x = startPos.x;
                if ((frozen & RigidbodyConstraints.FreezePositionY) != 0) pos.y = startPos.y;
                if ((frozen & RigidbodyConstraints.FreezePositionZ) != 0) pos.z = startPos.z;
            }
            if (_movePosition.HasValue) pos = _movePosition.Value;
            if (_moveRotation.HasValue) rot = _moveRotation.Value;
            if (!rot.Equals(startRot)) t.rotation = rot;
            if (!pos.Equals(startPos)) t.position = pos;
            _movePosition = null;
            _moveRotation = null;
            _accel = _deltaV = _torque = _angularAccel = _angularImpulse = _deltaW = Vector3.zero;
        }

        /// <summary>The centre and size of the box around this body's non-trigger colliders, in the body's frame.</summary>
        private bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = size = Vector3.zero;
            if (gameObject == null) return false;
            var t = transform;
            var inv = Quaternion.Inverse(t.rotation);
            var origin = t.position;
            bool any = false;
            Vector3 min = default, max = default;
            foreach (var c in gameObject.GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.attachedRigidbody != this) continue;
                foreach (var p in c.WorldShape().Points(out float r))
                {
                    var l = inv * (p - origin);
                    var lo = l - Vector3.one * r;
                    var hi = l + Vector3.one * r;
                    min = any ? Vector3.Min(min, lo) : lo;
                    max = any ? Vector3.Max(max, hi) : hi;
                    any = true;
                }
            }
            if (!any) return false;
            center = (min + max) * 0.5f;
            size = max - min;
            return true;
        }
    }

    /// <summary>Only the flag the game toggles; there is no 2D physics.</summary>
    public class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
    }
}
