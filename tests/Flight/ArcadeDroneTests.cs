/*
 * Flies the arcade drone with a virtual gamepad. Build subscribes to the alert and operation
 * events, attaches the pad, saves its bindings, creates ground and device input, and only then
 * spawns and activates the drone. Sticks sets all four axes at once, and Unlock performs the
 * arming gesture and checks that the motor comes on only after the sticks are centred again. The
 * first test covers the wrong-gesture prompt, climb, hover, forward, strafe, turn, reset and
 * restart. The second repeats the flight in transmitter modes 1 and 2, then checks wind drift and
 * headless driving along a compass.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.Foundation;
using UnityEngine;
using Xunit;

namespace Tests.Flight
{
    public class ArcadeDroneTests : FlightTest
    {
        /// <summary>
        /// Alert texts and operations collected from the static GameManager events that Build
        /// subscribes to; Unlock asserts against both.
        /// </summary>
        private readonly List<string> _alerts = new List<string>();
        private readonly List<Operation> _ops = new List<Operation>();
        private InControl.InputDevice _pad;
        private GameObject _go;
        private DroneController _drone;
        private DroneInputController _input;

        /// <summary>
        /// Everything the drone reads is created before the drone is spawned and activated, and two
        /// steps then let its start-up run.
        /// </summary>
        private void Build(Vector3 start)
        {
            MonoSingleton<GameManager>.Instance.droneType = DroneType.General;
            GameManager.onAlertInfo += (text, _) => _alerts.Add(text);
            GameManager.onOperationAction += _ops.Add;
            _pad = FlightScene.AttachPad();
            FlightScene.SaveBindings();
            FlightScene.Ground();
            FlightScene.DeviceInput();
            _go = FlightScene.ArcadeDrone(start);
            _go.SetActive(true);
            _drone = _go.GetComponent<DroneController>();
            _input = _go.GetComponent<DroneInputController>();
            Stubs.Player.Step(2);
        }

        /// <summary>
        /// Axes 0 and 1 are the left stick x and y, axes 2 and 3 the right stick; the tests pass
        /// values from -1 to 1.
        /// </summary>
        private void Sticks(float lx, float ly, float rx, float ry)
        {
            Stubs.Devices.MoveControl(_pad, 0, lx);
            Stubs.Devices.MoveControl(_pad, 1, ly);
            Stubs.Devices.MoveControl(_pad, 2, rx);
            Stubs.Devices.MoveControl(_pad, 3, ry);
        }

        private void Unlock()
        {
            Sticks(1, -1, -1, -1); // both sticks down and inward
            // The gesture is held for three steps, which is long enough for the alert and the
            // propeller spin to appear.
            Stubs.Player.Step(3);
            Assert.Contains("已解锁", _alerts);
            Assert.True(_drone.IsPropSpin);
            Assert.False(_drone.IsMotorOn); // armed only once the sticks leave the gesture
            Sticks(0, 0, 0, 0);
            Stubs.Player.RunUntilQuit(0.5f); // the unlock polls the sticks every 200 ms of real time
            Assert.True(_drone.IsMotorOn);
            // Arming also reports the lock-drone operation to the onOperationAction listeners.
            Assert.Contains(Operation.LockDrone, _ops);
        }

        [Fact]
        public void TheInwardDownGestureStartsTheMotorsAndTheSticksFly()
        {
            Build(new Vector3(0, 0.05f, 0));
            // A half-right left stick is not the gesture, so the prompt alert appears and the
            // motor stays off.
            Sticks(0.5f, 0, 0, 0);
            Stubs.Player.Step(3);
            Assert.Contains("请将摇杆内八进行解锁", _alerts);
            Assert.False(_drone.IsMotorOn);
            // Centring and stepping clears the stick state before the real gesture begins.
            Sticks(0, 0, 0, 0);
            Stubs.Player.Step(3);

            Unlock();
            Sticks(0, 1, 0, 0); // mode 2: left stick up lifts
            Stubs.Player.Run(1f);
            // One second of full lift must climb above 2 units; centred sticks must then hold the
            // height within 0.05 for another second.
            var height = _go.transform.position.y;
            Assert.True(height > 2f, "lifted to " + height);
            Sticks(0, 0, 0, 0); // centred: it hovers
            Stubs.Player.Run(1f);
            height = _go.transform.position.y;
            Stubs.Player.Run(1f);
            Assert.InRange(_go.transform.position.y, height - 0.05f, height + 0.05f);

            Sticks(0, 0, 0, 1); // right stick up drives forward
            Stubs.Player.Run(1f);
            Sticks(0, 0, 0, 0);
            Assert.True(_go.transform.position.z > 1f, "drove to " + _go.transform.position.z);
            Sticks(0, 0, 1, 0); // right stick right strafes right
            Stubs.Player.Run(1f);
            Sticks(0, 0, 0, 0);
            Assert.True(_go.transform.position.x > 1f, "strafed to " + _go.transform.position.x);
            Sticks(1, 0, 0, 0); // left stick right turns
            Stubs.Player.Run(0.5f);
            Sticks(0, 0, 0, 0);
            Stubs.Player.Step(2);
            // Heading is compared in degrees, and half a second of full yaw must turn the drone
            // more than 20.
            Assert.True(FlightScene.Heading(_go.transform) > 20f, "turned to " + FlightScene.Heading(_go.transform));

            // The drone is given a tilted pose with yaw 50 before reset; afterwards its up axis
            // must be within 1 degree of world up.
            _go.transform.rotation = Quaternion.Euler(30, 50, 20);
            Stubs.Devices.Tap(KeyCode.R); // reset keeps the heading, clears the tilt
            Assert.InRange(Vector3.Angle(_go.transform.up, Vector3.up), 0f, 1f);

            GameManager.onRestart(); // restart switches the motors off
            Assert.False(_drone.IsMotorOn);
            Assert.False(_input.IsGeneralMotorOn);
            NoExceptions();
        }

        [Fact]
        public void TransmitterModeMovesTheLiftToTheRightStickAndWindAndHeadlessApply()
        {
            CacheManager.SetTransmitterMode(0); // mode 1: throttle on the right stick
            // The drone starts 3 units up, and one second passes before the unlock.
            Build(new Vector3(0, 3f, 0));
            Stubs.Player.Run(1f);
            Unlock();
            Sticks(0, 0, 0, 1);
            Stubs.Player.Run(1f);
            Sticks(0, 0, 0, 0);
            // In mode 1, right stick up lifts without driving: the height ends above 2 and z stays
            // within 0.3 of zero.
            Assert.True(_go.transform.position.y > 2f && System.Math.Abs(_go.transform.position.z) < 0.3f);

            // Wind is set directly on the controller, bypassing any wind UI.
            _drone.windAddDir = Vector3.right;
            _drone.windSpeed = 2f;
            var x = _go.transform.position.x;
            Stubs.Player.Run(2f);
            Assert.True(_go.transform.position.x > x + 0.05f, "wind drifts the hovering drone"); // windSpeed·dt a step
            // The wind is cleared so it does not shift x during the headless check.
            _drone.windSpeed = 0f;

            var compass = new GameObject("Compass").transform;
            compass.rotation = Quaternion.Euler(0, 90, 0); // forward is world +x
            _drone.compass = compass;
            // With headless on, the forward stick follows the compass instead of the drone's own
            // heading, so x must grow while z stays within 0.5.
            _drone.headless = true;
            x = _go.transform.position.x;
            var z = _go.transform.position.z;
            Sticks(0, 1, 0, 0); // mode 1: left stick up drives
            Stubs.Player.Run(1f);
            Sticks(0, 0, 0, 0);
            Assert.True(_go.transform.position.x > x + 1f, "headless drives along the compass");
            Assert.InRange(_go.transform.position.z, z - 0.5f, z + 0.5f);

            GameManager.onRestart(); // transmitter mode 2 mirrors the gesture and arms only once the sticks leave it
            CacheManager.SetTransmitterMode(2);
            // Mode 2's gesture puts the left stick fully left and down and the right stick right
            // and down.
            Sticks(-1, -1, 1, -1);
            Stubs.Player.Step(3);
            // The input controller reports the motors on during the gesture, while the drone
            // itself stays off until the sticks centre.
            Assert.True(_input.IsGeneralMotorOn);
            Stubs.Player.RunUntilQuit(0.5f);
            Assert.False(_drone.IsMotorOn);
            Sticks(0, 0, 0, 0);
            Stubs.Player.RunUntilQuit(0.5f);
            Assert.True(_drone.IsMotorOn);
            NoExceptions();
        }
    }
}
