/*
 * Flies the FPV drone end to end through saved pad bindings and the device input object, moving
 * the pad's analog channels and tapping keys instead of writing stick fields. The first test
 * checks arming on start, climbing, holding height, pitching forward and yawing. The second checks
 * the mode switch channel and the E key, the R reset key, the restart channel and the motor
 * switch. GameManager events are gathered into lists and counters.
 */
using System.Collections.Generic;
using Drone;
using LeafDronePhysics;
using UnityEngine;
using Xunit;

namespace Tests.Flight
{
    public class FpvDroneTests : FlightTest
    {
        [Fact]
        public void SticksFlyTheDroneThroughTheSavedBindings()
        {
            var ops = new List<Operation>();
            var alerts = new List<string>();
            // Records every operation and every alert text the game raises, so the test can check
            // what arming announced.
            GameManager.onOperationAction += ops.Add;
            GameManager.onAlertInfo += (text, _) => alerts.Add(text);
            var pad = FlightScene.AttachPad();
            // Pad, bindings, ground and device input are all in place before the drone is
            // activated.
            FlightScene.SaveBindings();
            FlightScene.Ground();
            FlightScene.DeviceInput();
            var drone = FlightScene.FpvDrone(new Vector3(0, 0.05f, 0));
            drone.SetActive(true);
            var physics = drone.GetComponent<YeDronePhysics>();
            // Within three frames the drone must have armed itself, raised the expected alert text
            // and a LockDrone operation, and started in HORIZON.
            Stubs.Player.Step(3);
            Assert.True(physics.armed);
            Assert.Contains("已解锁", alerts);
            Assert.Contains(Operation.LockDrone, ops);
            Assert.Equal(YeDronePhysicsFlightConfiguration.HORIZON, physics.flightConfig);

            Stubs.Devices.MoveControl(pad, 1, 1f); // mode 2: left stick up is throttle
            Stubs.Player.Run(1.5f);
            var climbed = drone.transform.position.y;
            Assert.True(climbed > 3f, "climbed to " + climbed);

            // With the throttle centred, HORIZON holds the height: after 3 s to settle, one more
            // second may drift by no more than 10 cm.
            Stubs.Devices.MoveControl(pad, 1, 0f);
            Stubs.Player.Run(3f);
            var held = drone.transform.position.y;
            Stubs.Player.Run(1f);
            Assert.InRange(drone.transform.position.y, held - 0.1f, held + 0.1f);

            Stubs.Devices.MoveControl(pad, 3, 0.3f); // right stick up: pitch forward
            Stubs.Player.Run(1f);
            Stubs.Devices.MoveControl(pad, 3, 0f);
            Stubs.Player.Run(2f);
            // A 0.3 stick for one second, then two seconds centred, must carry the drone over 2 m
            // forward on z, with HORIZON levelling it to within 3°.
            Assert.True(drone.transform.position.z > 2f, "went " + drone.transform.position.z);
            Assert.True(Vector3.Angle(drone.transform.up, Vector3.up) < 3f, "levelled");

            Stubs.Devices.MoveControl(pad, 0, 0.5f); // left stick right: yaw right at 66.5°/s
            Stubs.Player.Run(1f);
            Stubs.Devices.MoveControl(pad, 0, 0f);
            Stubs.Player.Run(0.5f);
            // The drone starts facing heading 0, so 66.5°/s for one second plus half a second to
            // settle lands in 55..75.
            Assert.InRange(FlightScene.Heading(drone.transform), 55f, 75f);
            NoExceptions();
        }

        [Fact]
        public void ModeSwitchAndKeyChangeTheFlightModeAndTheResetChannelsResetIt()
        {
            var ops = new List<Operation>();
            int restarts = 0, resets = 0;
            GameManager.onOperationAction += ops.Add;
            GameManager.onRestart += () => restarts++;
            GameManager.onResetPos += () => resets++;
            var pad = FlightScene.AttachPad();
            FlightScene.SaveBindings();
            FlightScene.DeviceInput();
            var drone = FlightScene.FpvDrone(new Vector3(0, 20f, 0));
            drone.SetActive(true);
            var physics = drone.GetComponent<YeDronePhysics>();
            // Two start-up frames pass, then the list is cleared so that only the operations from
            // the switch changes are counted.
            Stubs.Player.Step(2);
            ops.Clear();

            // The mode switch held low selects ANGLE and raises exactly one CameraMode operation;
            // held high it selects ACRO.
            Stubs.Devices.MoveControl(pad, 4, -1f);
            Stubs.Player.Step(2);
            Assert.Equal(YeDronePhysicsFlightConfiguration.ANGLE, physics.flightConfig);
            Assert.Equal(new[] { Operation.CameraMode }, ops);
            Stubs.Devices.MoveControl(pad, 4, 1f);
            Stubs.Player.Step(2);
            Assert.Equal(YeDronePhysicsFlightConfiguration.ACRO, physics.flightConfig);
            // Tapping E takes ACRO to ANGLE; three mode changes have now produced three
            // operations.
            Stubs.Devices.Tap(KeyCode.E);
            Assert.Equal(YeDronePhysicsFlightConfiguration.ANGLE, physics.flightConfig);
            Assert.Equal(3, ops.Count);

            // The drone is rolled 70°, turned to a 30° heading and moving; R must level it, keep
            // the heading, nearly stop it and raise onResetPos once.
            drone.transform.rotation = Quaternion.Euler(0, 30, 70);
            drone.GetComponent<Rigidbody>().velocity = new Vector3(3, -2, 0);
            Stubs.Devices.Tap(KeyCode.R);
            Assert.Equal(1, resets);
            Assert.True(Vector3.Angle(drone.transform.up, Vector3.up) < 1f);
            Assert.InRange(FlightScene.Heading(drone.transform), 25f, 35f); // keeps its heading
            Assert.True(drone.GetComponent<Rigidbody>().velocity.magnitude < 0.5f);

            Stubs.Devices.MoveControl(pad, 6, 1f); // the reset channel restarts on each change
            Stubs.Player.Step(2);
            Stubs.Devices.MoveControl(pad, 6, 0f);
            Stubs.Player.Step(2);
            // High then low is two changes, so restart is raised twice.
            Assert.Equal(2, restarts);

            // The drone is pitched 40°, and the motor switch must level it, raise a second
            // onResetPos and leave it armed.
            drone.transform.rotation = Quaternion.Euler(40, 0, 0);
            Stubs.Devices.MoveControl(pad, 5, 1f); // the motor switch resets the drone too
            Stubs.Player.Step(2);
            Assert.Equal(2, resets);
            Assert.True(Vector3.Angle(drone.transform.up, Vector3.up) < 3f);
            Assert.True(physics.armed);
            NoExceptions();
        }
    }
}
