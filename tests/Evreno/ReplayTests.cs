/*
 * Tests recording and replay in a segmented exam of one position item with one attempt. The drone
 * reaches the cone and spins one way, then the other, until the attempt fails, and one record of
 * about 30 frames per second of unscaled time is kept. The attempt's replay button then drives the
 * body through the recorded rotations with physics and motors off. At gives the interpolated pose
 * used to check play, pause, seeking with the slider, play to the end, restart and leaving the
 * replay.
 */
using System.Linq;
using Drone;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Evreno
{
    public class ReplayTests : EvrenoTest
    {
        /// <summary>The recorded pose at a time, between the two frames around it.</summary>
        private static Quaternion At(ReplayRecord record, float time)
        {
            // f is the time in frame steps. With a 1/30 s interval, 1 s gives f = 30, so frames 30
            // and 31 are blended by 0.
            float f = time / record.recordInterval;
            // Both indices are clamped, so any time past the last frame holds the final pose.
            int i = Mathf.Min(Mathf.FloorToInt(f), record.frames.Count - 1);
            int j = Mathf.Min(i + 1, record.frames.Count - 1);
            return Quaternion.Slerp(record.frames[i].rotation, record.frames[j].rotation, f - i);
        }

        /// <summary>
        /// Poses count as equal within 1 degree.
        /// </summary>
        private static void Same(Quaternion expected, Quaternion actual) =>
            Assert.True(Quaternion.Angle(expected, actual) < 1f, $"{actual.eulerAngles} is not {expected.eulerAngles}");

        [Fact]
        public void AnAttemptsFlightIsRecordedAt30AFrameAndPlaysBackPausesSeeksAndResumesWithTheMotorsOff()
        {
            Manager(EVRENOMode.SegmentedExamination, EVRENOExaminationMode.POS, 1);
            LoadScene();
            var view = Object.FindFirstObjectByType<EVRENOExaminationView>();
            TakeOff(view);
            Assert.True(ToCone(BothWays));
            Assert.True(RealtimeUntil(() => BothWays.isRun));
            float started = Time.unscaledTime;
            Assert.True(Spinning(1, () => BothWays.isCWCompleted));
            Assert.True(Spinning(-1, () => view.failUI.activeSelf));
            var record = Exam.ReplayRecords.Single();
            // The frame count is the elapsed unscaled time times 30, within two frames.
            Assert.InRange(record.frames.Count, (Time.unscaledTime - started) * 30 - 2, (Time.unscaledTime - started) * 30 + 2);
            var end = record.frames.Last().rotation;

            var replay = view.replayView;
            var drone = Body.GetComponent<DroneController>();
            Stubs.UI.Click(view.flightDataView.items[0].replayBtn);
            Assert.True(replay.gameObject.activeSelf);
            Assert.False(view.IsShow);
            // During replay the body is kinematic and the motors are off, so physics does not
            // fight the recorded poses.
            Assert.Equal((true, false), (Body.isKinematic, drone.IsMotorOn));
            Same(record.frames[0].rotation, Body.rotation);
            Stubs.Player.Run(1f);
            Same(At(record, 1f), Body.rotation);
            // The slider value is the played fraction of the duration, so after 1 s it times the
            // duration is about 1.
            Assert.InRange(replay.progressSlider.value * record.Duration, 0.95f, 1.01f); // the bar follows the play time

            Stubs.UI.Click(replay.playToggle); // pause
            var paused = Body.rotation;
            Stubs.Player.Run(0.5f);
            Same(paused, Body.rotation);
            Stubs.UI.Drag(replay.progressSlider.gameObject, new Vector2(50, 0)); // press mid-bar, drag to three quarters
            // The drag sets the slider to three quarters, and the pose jumps to the matching time.
            Assert.Equal(0.75f, replay.progressSlider.value, 2);
            Same(At(record, 0.75f * record.Duration), Body.rotation);
            Stubs.Player.Run(0.5f);
            Same(At(record, 0.75f * record.Duration), Body.rotation); // still paused after the drag

            Stubs.UI.Click(replay.playToggle);
            // Waits at most one duration for playback to finish.
            Assert.True(Stubs.Player.RunUntil(() => !replay.playToggle.isOn, record.Duration)); // played to the end, the switch goes back
            Same(end, Body.rotation);
            Assert.Equal(1f, replay.progressSlider.value, 2);
            Stubs.UI.Click(replay.playToggle); // from the start again
            Stubs.Player.Step();
            // Pressing play at the end restarts from 0, so one step leaves the slider under a
            // tenth.
            Assert.True(replay.progressSlider.value < 0.1f);

            Stubs.UI.Click(replay.backBtn);
            Assert.False(replay.gameObject.activeSelf);
            Assert.True(view.IsShow);
            // Leaving the replay restores the physics and the motor as they were before it
            // started.
            Assert.Equal((false, true), (Body.isKinematic, drone.IsMotorOn));
            NoExceptions();
        }
    }
}
