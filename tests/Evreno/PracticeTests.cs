/*
 * Tests for practice mode in the loaded scene, driving the drone with sticks and clicks. The first
 * test checks that the HUD labels match errors recomputed from the drone's pose: height above 2.5
 * m, horizontal distance from a dot minus the radius of 6, speed outside 0.3 to 3 m/s, and heading
 * more than 35 degrees off the circle's tangent. The second test checks the motor switch and its
 * voice lines, beyond-sight drift, the wind buttons, random wind, and restart from both the panel
 * and the keyboard.
 */
using System.Linq;
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using Xunit;

namespace Tests.Evreno
{
    public class PracticeTests : EvrenoTest
    {
        /// <summary>
        /// Searches the scene on each access rather than caching the view.
        /// </summary>
        private EVRENOTrainingView View => Object.FindFirstObjectByType<EVRENOTrainingView>();

        /// <summary>The smaller angle between the heading and the tangent of the circle round a dot (radius 6).</summary>
        private static float TangentAngle(Transform drone, Vector3 dot)
        {
            // Flattening both vectors onto the ground plane keeps the height and the pitch of the
            // body out of the angle.
            var outward = Vector3.ProjectOnPlane(drone.position - dot, Vector3.up);
            var tangent = Vector3.Cross(outward, Vector3.up);
            var heading = Vector3.ProjectOnPlane(drone.forward, Vector3.up);
            // Taking the smaller angle to the tangent or its reverse ignores which way round the
            // circle the drone flies, so the result lies between 0 and 90 degrees.
            return Mathf.Min(Vector3.Angle(heading, tangent), Vector3.Angle(heading, -tangent));
        }

        [Fact]
        public void ThePracticeHudReadsOutHeightAngleSpeedAndHorizontalErrorsAroundTheNearerCircle()
        {
            Manager(EVRENOMode.Training);
            LoadScene();
            // Training mode leaves the exam root inactive.
            Assert.False(Exam.gameObject.activeInHierarchy); // the practice root is the one the mode picks
            var view = View;
            var eight = Practice.figureEightTrainingController;
            // The figure-eight tracker follows the drone body's own transform.
            Assert.Same(Body.transform, eight.player);
            TakeOff(view);
            Assert.True(ClimbTo(3f));
            // The drone is allowed to settle so that the speed reading is the hover value.
            Assert.True(Stubs.Player.RunUntil(() => Body.velocity.magnitude < 0.04f, 10));
            var drone = Body.transform;
            Assert.Equal((drone.position.y - 2.5f).ToString("0.0"), view.heightErrorLabel.text); // above the 1.5-2.5 m band
            // At the start position, the HUD measures from the circle round Dots[1]: the
            // ground-plane distance to that dot minus the radius of 6.
            Assert.Equal((Vector3.Distance(new Vector3(drone.position.x, 0, drone.position.z), Dots[1].position) - 6).ToString("0.0"), view.horizontalErrorLabel.text);
            // A hover speed of 0 sits 0.3 below the band's floor, which gives "-0.3".
            Assert.Equal(("-0.3", "0.0"), (view.speedErrorLabel.text, view.angleErrorLabel.text)); // hovering: under the 0.3-3 m/s band, on course

            Stick(Throttle, -0.2f); // down into the band while flying out to 8 m ahead, past the course limit
            Assert.True(FlyTo(Body, new Vector3(0.5f, 2, 8), () => drone.position.z > 7.5f));
            Stubs.Player.Run(0.5f);
            Assert.Equal("0.0", view.heightErrorLabel.text);
            // Once z is past 7.5, the drone is more than 3.5 m outside the circle.
            Assert.True(float.Parse(view.horizontalErrorLabel.text) > 3.5f);
            // The dot is chosen by the side of x the drone is on, matching the HUD's nearer
            // circle.
            float angle = TangentAngle(drone, Dots[drone.position.x < 0 ? 0 : 1].position);
            Assert.True(angle > 40);
            // The label shows the excess over 35 degrees. For example, a tangent angle of 50 reads
            // 15.0. The check rounds to whole degrees.
            Assert.Equal(angle - 35, float.Parse(view.angleErrorLabel.text), 0);

            Stick(Pitch, 1); // fast: above the speed band
            Stubs.Player.Run(3f);
            float speed = Practice.PlayerVelocity;
            Assert.True(speed > 3.5f);
            // Above the band, the error is the speed minus 3, so 4.2 m/s gives 1.2.
            Assert.Equal(speed - 3, Practice.errorSpeed, 3);
            Assert.Equal(Practice.errorSpeed, eight.errorSpeed); // the exam reads the same speed error from the tracker
            Stick(Pitch, 0);
            NoExceptions();
        }

        [Fact]
        public void MotorBvlosWindAndRestartControlsActOnTheDrone()
        {
            Manager(EVRENOMode.Training);
            LoadScene();
            var view = View;
            var drone = Body.GetComponent<DroneController>();
            MotorSwitch(view);
            Assert.True(drone.IsMotorOn);
            Assert.Contains("已解锁/Chinese", Speaking(PracticeVoice));
            Assert.True(ClimbTo(2f));

            // The stability is saved here, so the test can check that the second beyond-sight
            // click restores it exactly.
            float stability = drone.stability;
            Stubs.UI.Click(view.bvlosBtn);
            // Beyond-sight mode sets the drone drifting and sets its stability to 0.5.
            Assert.Equal((true, 0.5f), (drone.isDrifting, drone.stability));
            Stick(Pitch, 1);
            Stubs.Player.Run(1f);
            Stick(Pitch, 0);
            Stubs.Player.Run(3f);
            Assert.True(Body.velocity.magnitude > 0.19f, "beyond sight the drone drifts on"); // the panel's least drift is 0.2 m/s
            Stubs.UI.Click(view.bvlosBtn);
            Assert.Equal((false, stability), (drone.isDrifting, drone.stability));
            Stubs.Player.Run(3f);
            // Back in sight, the drift stops and the drone comes nearly to rest.
            Assert.True(Body.velocity.magnitude < 0.05f);

            Stubs.UI.Click(view.windBtnList[2]);
            Assert.Equal(2, Wind.WindLevel);
            // The wind buttons act as one group: the chosen button is on and not interactable, and
            // the others are off and interactable.
            Assert.Equal((false, true, false), (view.windBtnList[0].isOn, view.windBtnList[0].interactable, view.windBtnList[2].interactable));
            Stubs.UI.Click(view.windBtnList[1]);
            Assert.Equal((1, false, true), (Wind.WindLevel, view.windBtnList[2].isOn, view.windBtnList[2].interactable));
            Stubs.UI.Click(RandomWind);
            // Random wind picks a multiple of 45, and the toggle at angle / 45 is lit. For
            // example, 135 lights index 3.
            Assert.Equal(0, Wind.AngleDegrees % 45);
            Assert.True(view.windToggleList[Wind.AngleDegrees / 45].isOn);

            Assert.True(FlyTo(Body, new Vector3(0, 2, 3), () => Body.position.z > 0));
            Stubs.UI.Click(view.restartBtn);
            // Restart returns the body to StartAt and clears its velocity.
            Near(StartAt, Body.position, 0.01f);
            Assert.Equal(Vector3.zero, Body.velocity);
            Stick(Pitch, 0.5f);
            Stubs.Player.Run(1f);
            Stick(Pitch, 0);
            // After the restart the drone still answers the sticks, moving more than 0.2 m
            // forward.
            Assert.True(Body.position.z > StartAt.z + 0.2f);
            Stubs.Devices.Tap(KeyCode.K); // the keyboard's restart
            Near(StartAt, Body.position, 0.05f);

            MotorSwitch(view);
            Assert.False(drone.IsMotorOn);
            Assert.Contains("已上锁/Chinese", Speaking(PracticeVoice));
            NoExceptions();
        }
    }
}
