/*
 * Drives the training scene through its wind buttons, the hidden settings panel and the voice
 * prompts, and checks the results on the drone and the UI. Each test starts the manager in
 * training mode and loads the scene before touching the view, since View searches the loaded
 * objects and finds nothing before that. The wind test samples the drone once per step and counts
 * draws through the angle-changed event. The panel test types values, applies them and reloads to
 * see them carry into practice and exam. The voice test reads what the prompt player is speaking
 * after motor switches and after direct PlayAudio calls.
 */
using System.Collections.Generic;
using System.Linq;
using Drone;
using UnityEngine;
using Xunit;

namespace Tests.Evreno
{
    public class WindSettingVoiceTests : EvrenoTest
    {
        /// <summary>
        /// Searched for again on every read, so tests keep it in a local once the scene is loaded;
        /// FindFirstObjectByType returns null when no such view exists yet.
        /// </summary>
        private EVRENOTrainingView View => Object.FindFirstObjectByType<EVRENOTrainingView>();

        [Fact]
        public void TheWindLevelDrawsASpeedInItsRangeEachFrameAndRandomDirectionsComeIn45DegreeSteps()
        {
            Manager(EVRENOMode.Training);
            LoadScene();
            var view = View;
            var drone = Body.GetComponent<DroneController>();
            // Takes off before a wind level is chosen, so the drone is airborne when its drift is
            // measured below.
            TakeOff(view);
            // Picks the third wind button (index 2); the asserts below expect its speeds to lie
            // between 3 and 4.
            Stubs.UI.Click(view.windBtnList[2]);
            var speeds = new List<float>();
            // Thirty single steps give thirty samples; more than ten distinct values shows the
            // speed is redrawn as steps pass rather than fixed once.
            for (int i = 0; i < 30; i++)
            {
                Stubs.Player.Step();
                speeds.Add(drone.windSpeed);
            }
            Assert.All(speeds, s => Assert.InRange(s, 3f, 4f));
            Assert.True(speeds.Distinct().Count() > 10);
            Assert.Equal(Vector3.right, drone.windAddDir); // 0°: along +x
            // With the wind along +x, one second of hovering must carry the body more than 0.03
            // along x.
            float x = Body.position.x;
            Stubs.Player.Run(1f);
            Assert.True(Body.position.x > x + 0.03f, "the hovering drone drifts downwind");

            var drawn = new List<int>();
            // Every drawn step is appended, so the list length counts the draws and its last entry
            // is the current step index.
            Wind.OnWindAngleChanged.AddListener(drawn.Add);
            Stubs.UI.Click(RandomWind);
            Stubs.Player.Step(); // the switch draws one, and the 10 s round starts with another
            Assert.Equal(2, drawn.Count);
            // The drawn value is a step index, not degrees: step 3, for example, gives 135 degrees
            // and turns on toggle 3.
            int step = drawn.Last();
            Assert.Equal(step * 45, Wind.AngleDegrees);
            Assert.True(view.windToggleList[step].isOn);
            // One more step lets the drone pick up the new angle before its direction is compared.
            Stubs.Player.Step();
            // The direction lies in the XZ plane as (cos, 0, sin) of the angle; step 2 is 90
            // degrees and gives (0, 0, 1).
            float rad = step * 45 * Mathf.Deg2Rad;
            Near(new Vector3(Mathf.Cos(rad), 0, Mathf.Sin(rad)), drone.windAddDir, 0.001f);
            // At 9.5 s the 10 s round has not ended, so there is no third draw yet; one more
            // second passes the mark and draws exactly once.
            Stubs.Player.Run(9.5f);
            Assert.Equal(2, drawn.Count);
            Stubs.Player.Run(1f);
            Assert.Equal(3, drawn.Count);
            // The second click turns random wind off, and 11 s is longer than one round, so a
            // timer still running would have drawn again.
            Stubs.UI.Click(RandomWind);
            Stubs.Player.Run(11f);
            Assert.Equal(3, drawn.Count); // switched off: no more
            NoExceptions();
        }

        [Fact]
        public void TheHiddenPanelOpensWithLeftShiftUAndItsValuesApplyToTheDroneAndCarryToTheExamsTasks()
        {
            Manager(EVRENOMode.Training);
            LoadScene();
            var drone = Body.GetComponent<DroneController>();
            // Two steps let the scene's start-up fill the panel fields and the drone values before
            // they are read.
            Stubs.Player.Step(2);
            Assert.False(Setting.Panel.activeSelf);
            Assert.Equal(("2.5", "6.5"), (Setting.Width.text, Setting.MoveSpeed.text));
            // These are the fresh-load drone values; the tuple after Apply is compared against
            // them.
            Assert.Equal((0.03f, 6.5f, 0.6f, 0.2f), (drone.acceleration, drone.forwardSpeed, drone.turnSensitivty, drone.driftingMinSpeed));

            // The panel needs LeftShift held while U is tapped, and the shift is released only
            // after the step that reads the tap.
            Stubs.Devices.Tap(KeyCode.U);
            Stubs.Player.Step();
            Assert.False(Setting.Panel.activeSelf); // U alone does nothing
            Stubs.Devices.Press(KeyCode.LeftShift);
            Stubs.Devices.Tap(KeyCode.U);
            Stubs.Player.Step();
            Stubs.Devices.Release(KeyCode.LeftShift);
            Assert.True(Setting.Panel.activeSelf);

            Stubs.UI.Click(Setting.WindSpeedTog); // a fixed wind speed: the level no longer draws one
            Assert.False(Wind.isSpeed);
            // One move-speed entry drives forward, rise and sideways speed alike: typing 5 sets
            // all three to 5 after Apply.
            Stubs.UI.Type(Setting.MoveSpeed, "5");
            Stubs.UI.Type(Setting.TurnSensitivty, "1.2");
            Stubs.UI.Type(Setting.WindSpeed, "1.5");
            Stubs.UI.Type(Setting.Width, "3");
            Stubs.UI.Type(Setting.Angle, "40");
            Stubs.UI.Click(Setting.Panel.transform.Find("Apply").gameObject);
            // Three steps pass after Apply before the drone is read, so the applied values have
            // reached it.
            Stubs.Player.Step(3);
            Assert.Equal((5f, 5f, 5f, 1.2f, 1.5f), (drone.forwardSpeed, drone.riseSpeed, drone.leftSpeed, drone.turnSensitivty, drone.windSpeed));
            // SMoveSpeed is read from the type itself, so it is static and outlives the scene
            // reload below.
            Assert.Equal(5f, EVRENOSetting.SMoveSpeed);

            LoadScene(); // the values stay for the next practice
            Stubs.Player.Step(2);
            Assert.Equal(("5", "1.2"), (Setting.MoveSpeed.text, Setting.TurnSensitivty.text));
            Assert.Equal(5f, Body.GetComponent<DroneController>().forwardSpeed);

            GameManager.Instance.evreNoMode = EVRENOMode.Examination; // and in the exam, every task takes the limits
            LoadScene();
            Stubs.Player.Step(2);
            // The typed Width of 3 becomes the horizontal error limit of all three tasks, and the
            // Angle of 40 becomes the figure-eight angle limit.
            Assert.Equal((3f, 3f, 3f, 40f), (Spin.normalErrorHorizontal, BothWays.normalErrorHorizontal, Eight.normalErrorHorizontal, Eight.normalErrorAngle));
            Assert.Equal(5f, Body.GetComponent<DroneController>().forwardSpeed);
            NoExceptions();
        }

        [Fact]
        public void PromptsPlayTheClipOfTheCurrentLanguageOnAFreeSourceAndAnUnknownKeyPlaysNothing()
        {
            Manager(EVRENOMode.Training);
            LoadScene();
            var view = View;
            // The first switch is spoken in the starting language; each expected entry reads as
            // clip key, slash, language.
            MotorSwitch(view);
            Assert.Equal(new[] { "已解锁/Chinese" }, Speaking(PracticeVoice));
            // A language change affects only clips played after it; the clip already playing keeps
            // its language.
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
            MotorSwitch(view); // while the first still plays: a second source
            Assert.Equal(new[] { "已解锁/Chinese", "已上锁/English" }, Speaking(PracticeVoice));
            Assert.Equal(2, PracticeVoice.audioSources.Count);
            // Sources that ignore listener pause keep playing while the AudioListener is paused.
            Assert.True(PracticeVoice.audioSources.All(s => s.ignoreListenerPause));
            // After 1.1 s both sources are free again, so the next prompt reuses one and the
            // source count stays at 2.
            Stubs.Player.Run(1.1f);
            MotorSwitch(view); // both free again: the first is reused
            Assert.Equal(new[] { "已解锁/English" }, Speaking(PracticeVoice));
            Assert.Equal(2, PracticeVoice.audioSources.Count);

            Stubs.Player.Run(1.1f);
            // An unknown key logs a warning and plays nothing; the following call with a known key
            // and the extra argument 2 also leaves nothing speaking.
            PracticeVoice.PlayAudio("没有这段");
            PracticeVoice.PlayAudio("已解锁", 2);
            Assert.Empty(Speaking(PracticeVoice));
            Assert.Contains("找不到音频索引: 没有这段", Stubs.Log.Of(LogType.Warning).Select(e => e.message));
            NoExceptions();
        }
    }
}
