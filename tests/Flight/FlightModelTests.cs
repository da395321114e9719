/*
 * Drives the flight model by writing raw stick values straight into the input module, with no
 * controller component on the drone, then steps the player for set spans of simulated time and
 * checks positions, velocities and angles. Each test gets its drone from the Drone helper, which
 * activates the object only after the scene builder has wired it while inactive. The tests cover
 * arming, the ACRO, ANGLE and HORIZON configurations, transmitter modes with locked axes, the
 * speed cap, and impact handling.
 */
using LeafDronePhysics;
using UnityEngine;
using Xunit;

namespace Tests.Flight
{
    /// <summary>The flight model on the stand-in physics, sticks written into the input module as DroneInputController writes them.</summary>
    public class FlightModelTests : FlightTest
    {
        /// <summary>
        /// Builds the FPV drone at the given height with withInput false, so nothing but the test
        /// writes the raw sticks; returns the object with its input module and flight model for the
        /// test to drive and inspect.
        /// </summary>
        private static (GameObject go, YeInputModule input, YeDronePhysics physics) Drone(float height)
        {
            var go = FlightScene.FpvDrone(new Vector3(0, height, 0), withInput: false);
            go.SetActive(true);
            return (go, go.GetComponent<YeInputModule>(), go.GetComponent<YeDronePhysics>());
        }

        /// <summary>
        /// Maps the Euler z angle from 0..360 into -180..180, so the right roll these tests produce
        /// reads negative: 335° gives Repeat(515, 360) = 155, minus 180 = -25.
        /// </summary>
        private static float Roll(Transform t) => Mathf.Repeat(t.eulerAngles.z + 180f, 360f) - 180f;

        [Fact]
        public void DisarmedTheMotorsGiveNothing()
        {
            FlightScene.Ground();
            // The ground's top face is at y 0 (centre -0.5, height 1), so a drone starting 5 cm up
            // and held on the ground stays between 0 and 0.1.
            var (go, input, physics) = Drone(0.05f);
            input.rawLeftVertical = 1f;
            Stubs.Player.Run(1f);
            Assert.InRange(go.transform.position.y, 0f, 0.1f);
            // While disarmed, full throttle must leave appliedForce at exactly zero.
            Assert.Equal(Vector3.zero, physics.appliedForce);

            physics.armed = true;
            Stubs.Player.Run(1f);
            Assert.True(go.transform.position.y > 2f);
            // While climbing, drag also points down, so once thrust is gone the vertical speed
            // must fall by more than g (9.81) over one second.
            physics.armed = false;
            var body = go.GetComponent<Rigidbody>();
            var climbing = body.velocity.y;
            Stubs.Player.Run(1f);
            Assert.True(body.velocity.y < climbing - 9.81f, "only gravity and drag once disarmed");
        }

        [Fact]
        public void AcroHoldsTheRatesAngleAndHorizonLevel()
        {
            var (go, input, physics) = Drone(50f);
            physics.armed = true;
            physics.flightConfig = YeDronePhysicsFlightConfiguration.ACRO;
            input.rawLeftVertical = -0.48f; // about hover thrust
            input.rawRightHorizontal = 0.3f; // roll right at 0.3·8 + 0.09·250 = 24.9°/s
            Stubs.Player.Run(1f);
            input.rawRightHorizontal = 0f;
            Stubs.Player.Run(1f);
            // 24.9°/s for one second, then one second with the stick centred, gives about 25° of
            // right roll (Roll near -25), and ACRO keeps that angle.
            Assert.InRange(Roll(go.transform), -27f, -20f); // rolled right and held there

            input.rawLeftHorizontal = 0.5f; // yaw at 66.5°/s while held
            var before = FlightScene.Heading(go.transform);
            Stubs.Player.Run(1f);
            input.rawLeftHorizontal = 0f;
            Stubs.Player.Run(0.5f);
            // Takes the signed angle about world up between the old heading's forward and the
            // current forward flattened onto the horizontal, so the roll still on the drone does
            // not skew the yaw reading.
            var turned = Vector3.SignedAngle(Quaternion.Euler(0, before, 0) * Vector3.forward,
                Vector3.ProjectOnPlane(go.transform.forward, Vector3.up), Vector3.up);
            Assert.InRange(turned, 55f, 75f);

            // With the stick centred, switching to ANGLE must level the still-rolled drone within
            // a second.
            physics.flightConfig = YeDronePhysicsFlightConfiguration.ANGLE;
            Stubs.Player.Run(1f);
            Assert.True(Vector3.Angle(go.transform.up, Vector3.up) < 2f, "ANGLE levels");
            input.rawRightHorizontal = 0.5f; // tilt to half of maxAngle and stay
            Stubs.Player.Run(2f);
            // The -24..-21 window puts half the stick at about 22.5° of roll, held for as long as
            // the stick stays there.
            Assert.InRange(Roll(go.transform), -24f, -21f);

            physics.flightConfig = YeDronePhysicsFlightConfiguration.HORIZON;
            Stubs.Player.Run(1f);
            // Using the same rate formula, 0.5 gives 0.5·8 + 0.25·250 = 66.5°/s; from about -22°
            // that passes -60° well within the second.
            Assert.True(Roll(go.transform) < -60f, "HORIZON turns at the rate while the stick is held");
            input.rawRightHorizontal = 0f;
            Stubs.Player.Run(1.5f);
            Assert.True(Vector3.Angle(go.transform.up, Vector3.up) < 2f, "HORIZON levels with the sticks centred");
            NoExceptions();
        }

        [Fact]
        public void TransmitterModeDecidesWhichStickIsWhichAndLockedAxesReadTheirValue()
        {
            var (_, input, _) = Drone(1f);
            // Four distinct values let each asserted tuple show which physical stick feeds thrust,
            // yaw, pitch and roll.
            input.rawLeftHorizontal = 0.1f;
            input.rawLeftVertical = 0.2f;
            input.rawRightHorizontal = 0.3f;
            input.rawRightVertical = 0.4f;
            input.ratesConfig.mode = YeTransmitterMode.Mode1;
            // Mode1 takes thrust from the right vertical stick and pitch from the left vertical
            // one; Mode2 swaps those two, and Mode3 and Mode4 also swap yaw and roll between the
            // horizontal sticks.
            Assert.Equal((0.4f, 0.1f, 0.2f, 0.3f), (input.rawThrust, input.rawYaw, input.rawPitch, input.rawRoll));
            input.ratesConfig.mode = YeTransmitterMode.Mode2;
            Assert.Equal((0.2f, 0.1f, 0.4f, 0.3f), (input.rawThrust, input.rawYaw, input.rawPitch, input.rawRoll));
            input.ratesConfig.mode = YeTransmitterMode.Mode3;
            Assert.Equal((0.4f, 0.3f, 0.2f, 0.1f), (input.rawThrust, input.rawYaw, input.rawPitch, input.rawRoll));
            input.ratesConfig.mode = YeTransmitterMode.Mode4;
            Assert.Equal((0.2f, 0.3f, 0.4f, 0.1f), (input.rawThrust, input.rawYaw, input.rawPitch, input.rawRoll));

            // Disabling an axis makes its processed value read the stored lock value instead of
            // the stick.
            input.EnablePitch = false;
            input.enablePitchValue = 0.3f;
            input.EnableThrust = false;
            Assert.Equal(0.3f, input.pitch);
            Assert.Equal(0.5f, input.thrust); // a locked throttle of 0 is the centred stick
            Assert.Equal(0.4f, input.rawPitch); // the stick itself still reads
        }

        [Fact]
        public void SpeedIsCappedAndOnlyHardImpactsThrowItOutOfControl()
        {
            var (go, input, physics) = Drone(20f);
            var body = go.GetComponent<Rigidbody>();
            physics.armed = true;
            physics.physicsConfig.maxSpeed = 10f;
            input.rawLeftVertical = 1f;
            Stubs.Player.Run(2f);
            // After two seconds of full throttle the speed sits at the 10 m/s cap; the 10.01 upper
            // bound allows for float error.
            Assert.InRange(body.velocity.magnitude, 9.5f, 10.01f);

            input.rawLeftVertical = 0f; // ANGLE holds the height
            physics.flightConfig = YeDronePhysicsFlightConfiguration.ANGLE;
            Stubs.Player.Run(3f);
            var wall = new GameObject("Wall");
            // The wall's centre is 2 m ahead on z and it is 0.5 m thick, so its near face is 1.75
            // m from the drone's centre.
            wall.transform.position = go.transform.position + new Vector3(0, 0, 2);
            wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.5f);
            Stubs.Player.Step();
            body.velocity = new Vector3(0, 0, 3); // a bump below CollisionMinSpeed
            Stubs.Player.Run(1f);
            // Resting against the wall puts the centres 0.4 m apart: 0.25 for half the wall's
            // thickness plus 0.15 for half the drone's 0.3 m box.
            Assert.InRange(wall.transform.position.z - go.transform.position.z, 0.35f, 0.45f); // against the wall
            // A 3 m/s bump does not count as a collision.
            Assert.False(physics.IsCollision);
            // Backs off 1.5 m and lets two steps pass at rest, so the next push starts with room
            // before it hits.
            go.transform.position -= new Vector3(0, 0, 1.5f);
            body.velocity = Vector3.zero;
            Stubs.Player.Step(2);
            body.velocity = new Vector3(0, 0, 8);
            // An 8 m/s hit must raise IsCollision within one second of simulated time.
            Assert.True(Stubs.Player.RunUntil(() => physics.IsCollision, 1f));
            // Once it is thrown out of control, the body's angular velocity cap matches the flight
            // model's MaxAngularSpeed.
            Assert.Equal(physics.MaxAngularSpeed, body.maxAngularVelocity);
            NoExceptions();
        }
    }
}
