using System;

namespace LeafDronePhysics
{
    /// <summary>
    /// Airframe values of the FPV flight model: motor thrust, rigid-body mass and drag, the
    /// attitude PID gains (p, i, d), the altitude-hold PID gains and the top speed.
    /// </summary>
    [Serializable]
    public class YeDronePhysicsConfiguration
    {
        public float thrust = 15;
        public float mass = 0.4f;
        public float drag = 0.7f;
        public float angularDrag = 0.1f;
        public float p;
        public float i;
        public float d;
        public float pAltitude = 25;
        public float iAltitude;
        public float dAltitude = 25;
        public float maxSpeed = 30;

        public YeDronePhysicsConfiguration()
        {
        }

        public YeDronePhysicsConfiguration(YeDronePhysicsConfiguration other)
        {
            thrust = other.thrust;
            mass = other.mass;
            drag = other.drag;
            angularDrag = other.angularDrag;
            p = other.p;
            i = other.i;
            d = other.d;
            pAltitude = other.pAltitude;
            iAltitude = other.iAltitude;
            dAltitude = other.dAltitude;
            maxSpeed = other.maxSpeed;
        }
    }
}
