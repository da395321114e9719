/*
 * Drives the examination scene end to end with simulated sticks, taps and clicks, and checks the
 * voice lines, labels, scores, replay records and saved flight data that each step produces. Each
 * test builds the manager for a mode, loads the scene and then reads the exam view. Tasks run in a
 * fixed order. For each one the drone must hover over the cone facing its way, then a one-second
 * countdown runs, then the task is judged until it completes, fails or runs out of time. A pass,
 * or a fail on the last attempt, opens the result screen, saves a batch and fills the screenshot
 * slots. Leaving returns to the main scene.
 */
using System.IO;
using System.Linq;
using Drone;
using Newtonsoft.Json.Linq;
using Tests.Flight;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Evreno
{
    public class ExamTests : EvrenoTest
    {
        /// <summary>
        /// Looked up in the live scene on every read, so a test must read it again after another
        /// LoadScene, as the mode test does after its second load.
        /// </summary>
        private EVRENOExaminationView View => Object.FindFirstObjectByType<EVRENOExaminationView>();

        [Fact]
        public void EachTaskStartsOverTheConeAfterItsCountdownAndAPassedExamEndsOnTheSavedResults()
        {
            var gm = Manager(EVRENOMode.Examination);
            LoadScene();
            var view = View;
            Assert.False(Practice.gameObject.activeInHierarchy); // the exam root is the one the mode picks
            // Background music is muted to -80 for the exam and, as the end of this test checks,
            // set back to -10 once the main scene is loaded.
            Assert.Equal((-80f, DroneType.General), (AudioManager.Instance.BackgroundVolume, gm.droneType));
            Near(StartAt, Body.position);
            Assert.Equal(new[] { "1.自旋", "2.八字" }, view.taskContainer.GetComponentsInChildren<TaskItem>().Select(i => i.label.text));
            // Before any task runs, three attempts are on offer and the height label reads a
            // slash, because there is no start height yet.
            Assert.Equal(("3", "自旋", "(POS)", "/"), (view.taskCountLabel.text, view.subjectLabel.text, view.flyModelLabel.text, view.heightErrorLabel.text));
            Assert.True(Spin.startTrans.gameObject.activeSelf);
            Assert.False(Eight.figureEightTrainingController.gameObject.activeSelf);
            Assert.Contains("请飞到雪糕筒上方开始考核/Chinese", Speaking(ExamVoice));

            // The motors must be unlocked before the climb; the voice line confirms it.
            MotorSwitch(view);
            Assert.Contains("已解锁/Chinese", Speaking(ExamVoice));
            Assert.True(ClimbTo(2));
            Assert.False(Spin.isStart); // 3 m short of the cone
            Assert.Equal("请飞到雪糕筒上方开始考核", Said.Last());
            Assert.True(ToCone(Spin));
            Assert.False(Spin.isRun);
            // The stopwatch checks that the countdown takes real time: the task cannot start
            // running in under about 0.9 s after the drone settles over the cone.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(RealtimeUntil(() => Spin.isRun)); // a one-second countdown
            Assert.True(clock.Elapsed.TotalSeconds > 0.9);
            Assert.Contains("自旋 开始", Said);
            Assert.Contains("自旋开始/Chinese", Speaking(ExamVoice));
            Assert.True(Exam.ReplayRecorder.IsRecording);
            float h = Body.position.y;
            // Worked example: a start at 2.0 m gives a band of 1.0 to 3.0 m on both the spin and
            // the figure eight, and the label reads 2.0(±1.0)m.
            Assert.Equal(h + 1, Spin.normalErrorlHeight.y, 1); // the height band centres on the start height, for every task
            Assert.Equal(h - 1, Eight.normalErrorlHeight.x, 1);
            Assert.Equal($"{h:0.0}(±1.0)m", view.heightErrorLabel.text);
            Stubs.Player.Step();
            // The task timer counts down: one step after the start it already reads
            // nineteen-point-something seconds.
            Assert.StartsWith("00:00:19.", view.taskTimerLabel.text);

            // Turns clockwise until the task list moves on to its second task, which is how a
            // completed spin shows.
            Assert.True(Spinning(1, () => Tasks.CurrIndex == 1));
            Assert.Contains("当前顺时针", Said);
            Assert.Contains("自旋 及格", Said);
            Assert.Contains("自旋及格/Chinese", Speaking(ExamVoice));
            var spinRecord = Exam.ReplayRecords.Single();
            // Records sample every 1/30 s.
            Assert.Equal(("自旋", 1f / 30f), (spinRecord.title, spinRecord.recordInterval));
            // Worked number: a full turn at 0.6 rad/s takes 2π / 0.6 ≈ 10.5 s, and the 9 to 13 s
            // range leaves room for speeding up and stopping.
            Assert.InRange(spinRecord.Duration, 9f, 13f); // a turn at the panel's 0.6 rad/s

            Assert.True(Stubs.Player.RunUntil(() => Eight.isStart, 1)); // the spin leaves it facing ahead over the cone
            Assert.True(Eight.figureEightTrainingController.gameObject.activeSelf);
            Assert.True(RealtimeUntil(() => Eight.isRun));
            Assert.Equal(("八字", "(0.3 - 4.0)m/s", "(< 30.0°)"), (view.subjectLabel.text, view.speedErrorLabel.text, view.angleErrorLabel.text));
            // The first loop passes one gate and ends back near the centre line, with z above
            // -0.3. The figure eight stays incomplete until the second loop, going the other way
            // round the other dot, passes the last gate.
            Assert.True(Circle(Dots[1].position, 6, true, 2, () => Eight.triggerEnterObjList.Count == 1 && Body.position.z > -0.3f));
            Assert.False(Eight.IsCompleted); // one gate still to pass
            Assert.True(Circle(Dots[0].position, 6, false, 2, () => view.failUI.activeSelf));

            // The end screen reuses failUI for a pass; only its label tells a pass from a fail.
            Assert.Equal("考核通过", view.failLabel.text);
            // The result images show the first three screenshots in the order they were taken.
            Assert.Equal(view.screenshotCapture.captureTextureList.Take(3).Cast<Texture>(), view.captureRawList.Select(r => r.texture));
            Assert.Contains("考核通过", Said);
            Assert.Contains("恭喜你 已完成所有的考核/Chinese", Speaking(ExamVoice));
            Assert.Equal(2, Exam.ReplayRecords.Count);
            var data = view.flightDataView;
            Assert.Equal(new[] { "自旋", "八字" }, data.toggles.Select(t => t.GetComponentInChildren<Text>().text));
            var spin = data.items[0];
            // The spin's five items score 20 + 20 + 0 + 0 + 20 = 60, which its row marks as a
            // pass.
            Assert.Equal(new[] { "20", "20", "0", "0", "20" }, spin.scoreItemList.Select(r => r.scoreText.text));
            Assert.Equal(new[] { "/", "/", "/" }, spin.scoreItemList.Skip(2).Select(r => r.maxErrorText.text));
            Assert.Equal(("60", "及格"), (spin.scoreText.text, spin.resultText.text));
            var eight = data.items[1];
            Assert.Equal(("100", "/"), (eight.scoreText.text, eight.scoreItemList[4].avgErrorText.text));
            Assert.InRange(float.Parse(eight.scoreItemList[1].maxErrorText.text), 0.05f, 1f); // the widest horizontal miss
            Assert.True(eight.replayBtn.gameObject.activeSelf);
            Assert.Equal((1920, 1080), (eight.captureImage.texture.width, eight.captureImage.texture.height));
            Assert.True(view.captureToggleList[2].isOn); // a capture each task, and one at the end

            // The pass is stored once as a batch and written to flight_data.json under the data
            // directory. Each item keeps its title, and its screenshot as base64 PNG, which
            // decodes back to the full 1920 × 1080.
            var batch = FlightDataStorage.GetAllBatches().Single();
            Assert.Equal((EVRENOMode.Examination, true, 2), (batch.mode, batch.isPass, batch.items.Count));
            var file = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "FlightData", "flight_data.json")));
            var saved = file["batches"][0]["items"][1];
            Assert.Equal("八字", (string)saved["title"]);
            var shot = Texture2DPngUtil.DeserializeFromPngBase64((string)saved["captureBase64"]);
            Assert.Equal((1920, 1080), (shot.width, shot.height));

            // Restart clears the result screen and replay records, switches back to the spin alone
            // and spends one of the three attempts.
            Stubs.UI.Click(view.restartBtn);
            Stubs.Player.Step();
            Assert.False(view.failUI.activeSelf);
            Assert.Equal((0, true, false), (Tasks.CurrIndex, Spin.IsOn, Eight.IsOn));
            Assert.Empty(Exam.ReplayRecords);
            Assert.Equal("2", view.taskCountLabel.text); // one attempt spent, two left

            // Leaving takes two clicks: the back button, then, after half a second of play, the
            // confirm button in the alert.
            Stubs.UI.Click(view.backBtn); // the pause menu's way out
            Stubs.Player.Run(0.5f);
            Stubs.UI.Click(view.backAlertView.backBtn);
            Assert.True(Stubs.Player.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 5));
            Assert.Equal(-10f, AudioManager.Instance.BackgroundVolume); // the exam's mute is undone on leaving
            NoExceptions();
        }

        [Fact]
        public void AFailSpendsAnAttemptWithAlertVoiceAndFlyBackPromptAndTheLastOneFailsTheExam()
        {
            Manager(EVRENOMode.Examination);
            LoadScene();
            var view = View;
            // The spin's limit is cut to 5 so that each attempt times out quickly.
            Spin.taskTimer = 5;
            TakeOff(view);
            // Each round hovers over the cone without turning until the spin times out;
            // currentTaskFail counts the attempts left, going 2, 1 and then 0.
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                Assert.True(ToCone(Spin));
                Assert.True(RealtimeUntil(() => Spin.isRun));
                Stubs.Player.Run(4.5f); // hovering, no spin: the time item keeps its points until the limit
                Assert.Equal(20f, Spin.TaskScoreManager.GetItemScore(ScoreItem.Time));
                // Past the 5 s limit the task fails and the time item drops below 10 points.
                Assert.True(Stubs.Player.RunUntil(() => Spin.isFail, 2));
                Assert.InRange(Spin.TaskScoreManager.GetItemScore(ScoreItem.Time), 0f, 9f);
                // Only the latest attempt's replay is kept.
                Assert.Single(Exam.ReplayRecords); // a retry starts the records afresh
                Assert.Equal(3 - attempt, Tasks.currentTaskFail);
                // The third fail ends the exam, so the retry steps below apply only to the first
                // two rounds.
                if (attempt == 3) break;

                Assert.Contains("自旋 不及格", Said);
                Assert.Contains("本轮考核不及格,请飞回起飞点重考/Chinese", Speaking(ExamVoice));
                int Prompts() => Said.Count(s => s == "请飞回起飞点重考");
                int prompts = Prompts();
                // Worked example: the fly-back prompt repeats every 3 s, so waiting 3.1 s adds
                // exactly one more.
                Stubs.Player.Run(3.1f);
                Assert.Equal(prompts + 1, Prompts()); // repeated every 3 s
                Assert.False(view.failUI.activeSelf);

                // After the K retry, 3.5 s go by with no new prompt, so the repeats stop with the
                // retry, and the attempts label drops to the number left.
                Stubs.Devices.Tap(KeyCode.K); // retry
                Stubs.Player.Run(3.5f);
                Assert.Equal(prompts + 1, Prompts());
                Assert.Equal((3 - attempt).ToString(), view.taskCountLabel.text);
            }

            Assert.Contains("考核次数不足 此次考核不及格/Chinese", Speaking(ExamVoice));
            Assert.True(view.failUI.activeSelf);
            Assert.Equal("考核次数不足 此次考核不及格", view.failLabel.text);
            // The final fail screen pauses play with timeScale 0; loading the main scene sets it
            // back to 1.
            Assert.Equal(0f, Time.timeScale);
            // All three result images are filled, each at the full 1920 width.
            Assert.All(view.captureRawList, r => Assert.Equal(1920, r.texture.width));
            var batch = FlightDataStorage.GetAllBatches().Single();
            Assert.Equal((EVRENOMode.Examination, false), (batch.mode, batch.isPass));
            Assert.Equal("不及格", view.flightDataView.items.Single().resultText.text); // a retry clears the attempts before it

            Stubs.UI.Click(view.exitBtn);
            Assert.True(Stubs.Player.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 5));
            Assert.Equal(1f, Time.timeScale);
            NoExceptions();
        }

        [Fact]
        public void TheModeAndSegmentSetUpTheExamAndASegmentsSpinIsJudgedOneWayThenTheOther()
        {
            // The BVLOS setting makes the drone drift with stability 0.5, fly in ALT and sit
            // behind a cover. The second load, with POS, checks that none of this carries over.
            var gm = Manager(EVRENOMode.SegmentedExamination, EVRENOExaminationMode.BVLOS, 1);
            LoadScene();
            var drone = Body.GetComponent<DroneController>();
            Assert.Equal((true, 0.5f, "(ALT)"), (drone.isDrifting, drone.stability, View.flyModelLabel.text));
            Assert.True(BvlosCover.activeSelf);

            gm.evreNoExaminationMode = EVRENOExaminationMode.POS;
            LoadScene();
            var view = View;
            drone = Body.GetComponent<DroneController>();
            Assert.Equal((false, "(POS)"), (drone.isDrifting, view.flyModelLabel.text));
            Assert.False(BvlosCover.activeSelf);
            Assert.True(SegmentOne.activeSelf);
            Assert.False(Spin.gameObject.activeInHierarchy); // the continuous tasks give way to the segment's
            Assert.Equal(new[] { "1.自旋" }, view.taskContainer.GetComponentsInChildren<TaskItem>().Select(i => i.label.text));

            TakeOff(view);
            Assert.True(ToCone(BothWays));
            Assert.True(RealtimeUntil(() => BothWays.isRun));
            // BothWays needs one clockwise and one anticlockwise turn. After the clockwise one it
            // asks for the other way and is not yet complete, and a further clockwise turn never
            // completes it.
            Assert.True(Spinning(1, () => BothWays.isCWCompleted));
            Assert.False(BothWays.IsCompleted);
            Assert.Contains("顺时针自旋完成 开始逆时针自旋", Said);
            Assert.False(Spinning(1, () => BothWays.IsCompleted, 4)); // the same way again does not count
            Assert.True(Spinning(-1, () => view.failUI.activeSelf));
            Assert.Equal("考核通过", view.failLabel.text);
            // One task gives one task screenshot plus the final one, so the third image slot stays
            // empty; with two tasks, as in the first test, all three are filled.
            Assert.Equal(new[] { true, true, false }, view.captureRawList.Select(r => r.texture != null));
            var stats = FlightDataStorage.GetModeStatistics(EVRENOMode.SegmentedExamination);
            // One exam and one pass make 1 / 1 = 100%.
            Assert.Equal((1, 1, 100f), (stats.totalCount, stats.passCount, stats.passRate));
            NoExceptions();
        }

        [Fact]
        public void APassedExamStaysPassedWhenTheLastTasksTimeRunsOutAndTheDroneLands()
        {
            Manager(EVRENOMode.SegmentedExamination, EVRENOExaminationMode.POS, 1);
            LoadScene();
            var view = View;
            TakeOff(view);
            Assert.True(ToCone(BothWays));
            Assert.True(RealtimeUntil(() => BothWays.isRun));
            Assert.True(Spinning(1, () => BothWays.isCWCompleted));
            Assert.True(Spinning(-1, () => view.failUI.activeSelf));
            // The finished task's time limit passes and the drone comes down to 0.05 m; neither
            // may turn the pass into a fail or bring a fail voice line.
            Stubs.Player.Run(BothWays.taskTimer + 5); // hovering past the finished task's limit
            Assert.True(ClimbTo(0.05f));

            Assert.Equal("考核通过", view.failLabel.text);
            Assert.False(BothWays.isFail);
            Assert.DoesNotContain(Said, s => s.Contains("不及格"));
            NoExceptions();
        }

        [Fact]
        public void TheStartWantsTheDroneOverTheConeFacingItsWayAndTurningBackIsTakenOffTheSpin()
        {
            Manager(EVRENOMode.Examination);
            LoadScene();
            TakeOff(View);
            var drone = Body.transform;
            // Turns clockwise until the heading is at least 90°, so the drone faces well away from
            // the cone's way.
            Assert.True(Spinning(1, () => FlightScene.Heading(drone) >= 90));
            var body = Body;
            // Roll is set from the z offset times 0.3 plus the z velocity times 0.4, capped at
            // ±0.5, until the drone is within 0.2 m of the cone's line and moving under 0.2 m/s.
            Assert.True(Stubs.Player.RunUntil(() => // sideways over the cone, facing east
            {
                Stick(Roll, Mathf.Clamp(body.position.z * 0.3f + body.velocity.z * 0.4f, -0.5f, 0.5f));
                return Mathf.Abs(body.position.z) < 0.2f && body.velocity.magnitude < 0.2f;
            }, 20));
            Stick(Roll, 0);
            Stubs.Player.Step(5);
            Assert.False(Spin.isStart);
            // The start rule is shown from both sides: 30° off the cone's way is not enough, and
            // 15° is.
            Assert.True(Spinning(-1, () => FlightScene.Heading(drone) <= 30));
            Assert.False(Spin.isStart);
            Assert.True(Spinning(-1, () => FlightScene.Heading(drone) <= 15));
            Stubs.Player.Step();
            Assert.True(Spin.isStart); // within 20° of the cone's way
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(RealtimeUntil(() => clock.Elapsed.TotalSeconds > 0.5));
            Assert.False(Spin.isRun);
            Stubs.Devices.Tap(KeyCode.K); // a restart halfway through the countdown counts down afresh
            // The stopwatch restarts with the tap, so the 0.9 s check below measures from it.
            clock.Restart();
            Assert.True(RealtimeUntil(() => Spin.isRun));
            Assert.True(clock.Elapsed.TotalSeconds > 0.9);

            var tool = Spin.spinningJudgeTool;
            float net = 0, clockwise = 0, last = drone.eulerAngles.y;
            // Follows yaw frame by frame with DeltaAngle, so a wrap from 359° to 1° counts as +2°
            // and not -358°. net is the signed total and clockwise the sum of the positive steps;
            // the return value says whether the task list has moved on.
            bool Track()
            {
                float d = Mathf.DeltaAngle(last, drone.eulerAngles.y);
                last = drone.eulerAngles.y;
                net += d;
                if (d > 0) clockwise += d;
                return Tasks.CurrIndex == 1;
            }
            // About 200° clockwise, then back until net is under 100°; the spin must not finish
            // along the way.
            Assert.True(Spinning(1, () => Track() || net > 200));
            Assert.True(Spinning(-1, () => Track() || net < 100));
            Assert.Equal(0, Tasks.CurrIndex);
            Assert.InRange(tool.totalRotation, 90, 115); // turning back is taken off
            // Finishing takes roughly 260° more clockwise: net ends near 100 + 260 = 360, while
            // the clockwise steps add up to about 200 + 260 = 460, above the 450 checked.
            Assert.True(Spinning(1, Track));
            Assert.InRange(net, 355, 380);
            Assert.True(clockwise > 450);
            NoExceptions();
        }

        [Fact]
        public void FigureEightBreachesShareOneAlertALineEachAndEachCostsAPointAFrameUntilTheTaskFails()
        {
            Manager(EVRENOMode.Examination);
            LoadScene();
            var view = View;
            TakeOff(view);
            Assert.True(ToCone(Spin));
            Assert.True(RealtimeUntil(() => Spin.isRun));
            Assert.True(Spinning(1, () => Tasks.CurrIndex == 1));
            Assert.True(RealtimeUntil(() => Eight.isRun));
            var scores = Eight.TaskScoreManager;

            // Half throttle until the drone is 0.1 m above the top of the figure eight's height
            // band.
            Stick(Throttle, 0.5f);
            Assert.True(Stubs.Player.RunUntil(() => Body.position.y > Eight.normalErrorlHeight.y + 0.1f, 3));
            Stick(Throttle, 0);
            Stubs.Player.Step();
            Assert.Equal("超出高度范围(过高)", view.currentErrData);
            float height = scores.GetItemScore(ScoreItem.Height);
            Stubs.Player.Step(5);
            Assert.Equal(height - 5, scores.GetItemScore(ScoreItem.Height)); // a whole point each frame, however short
            Assert.Equal(20f, scores.GetItemScore(ScoreItem.Course));
            Assert.True(Spinning(1, () => view.currentErrData != "超出高度范围(过高)", 3)); // turning off the circles' tangent
            // With both breaches at once, a single message lists the course line above the height
            // line, joined by a newline.
            Assert.Equal("超出航向范围\n超出高度范围(过高)", view.currentErrData);
            // The breaches keep costing points until the figure eight fails within 2 s, with its
            // total below 70.
            Assert.True(Stubs.Player.RunUntil(() => Eight.isFail, 2));
            Assert.True(scores.TotalScore < 70);
            Assert.Contains("八字 不及格", Said);
            NoExceptions();
        }
    }
}
