/*
 * Drives the exam history flow through the UI stubs. An exam is opened, one question is answered
 * and the exam is handed in; the coordinator then keeps the attempt in a JSON file under DataDir
 * and syncs it with the test backend. HandInExam and OpenHistory replay the click sequences the
 * tests share, and Rows reads the history list as it is rendered. The tests cover saving and
 * syncing, the empty-list text on a new device, merging and reviewing downloaded attempts, batched
 * retries against a port with no listener with statistics falling back to local records, and an
 * unreadable history file that is left untouched.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DroneUI.QuestionBank;
using DroneUI.QuestionBank.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.QuestionBank
{
    public class HistoryTests : BankTest
    {
        /// <summary>
        /// The rows are looked up on every access, so after the list is rebuilt the array must be
        /// read again rather than kept.
        /// </summary>
        private EvrenoExamHistoryListItem[] Rows => HistoryItems.GetComponentsInChildren<EvrenoExamHistoryListItem>();

        /// <summary>
        /// Starts the exam and lets one frame pass so the first question shows. It answers that
        /// question and runs half a second before handing in, so only one question is answered,
        /// which matches the saved answeredCount of 1.
        /// </summary>
        private void HandInExam()
        {
            Stubs.UI.Click(ExamStart);
            Stubs.Player.Step();
            Answer(true);
            Stubs.Player.Run(0.5f);
            Stubs.UI.Click(HandIn);
        }

        private void OpenHistory()
        {
            // Expects the result page to be showing. It backs out of it, reopens the exam entry
            // and then the history panel, stepping a frame after each open so the panel can build
            // its content.
            Stubs.UI.Click(ResultBack);
            Stubs.UI.Click(ExamEntryButton);
            Stubs.Player.Step();
            Stubs.UI.Click(ExamHistory);
            Stubs.Player.Step();
        }

        [Fact]
        public void AFinishedExamIsSavedAtomicallyAndSynced()
        {
            OpenExam();
            HandInExam();
            // The menu closed and opened again mid-sync starts the sync anew.
            Assert.True(Coordinator.IsSyncing);
            Menu.SetActive(false);
            Menu.SetActive(true);
            // Waits, with a limit of 5, for the single local attempt to reach Synced after the
            // sync was started again.
            Assert.True(Stubs.Player.RunUntil(() => Coordinator.LocalAttempts.Count == 1 && Coordinator.LocalAttempts[0].syncState == EvrenoExamSyncState.Synced, 5));
            var file = Path.Combine(DataDir, "evreno-exam-history.json");
            // Only the final file may match the prefix, so a temporary or backup file left beside
            // it by the save fails this check.
            Assert.Equal(new[] { file }, Directory.GetFiles(DataDir, "evreno-exam-history*"));
            var saved = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(1, (int)saved["schemaVersion"]);
            var attempt = (JObject)saved["attempts"][0];
            // The saved attempt keeps all 40 questions though only one was answered, along with
            // the 80 percent pass mark.
            Assert.Equal(("EVR-TEST-0001", Machine, 40, 1, (int)EvrenoExamSyncState.Synced, 80),
                ((string)attempt["activeCode"], (string)attempt["machineCode"], ((JArray)attempt["questions"]).Count, (int)attempt["answeredCount"], (int)attempt["syncState"], (int)attempt["passingScorePercent"]));
            // Single fails if restarting the sync uploaded the attempt twice.
            var remote = Backend.Server.ExamAttempts(Machine).Single();
            Assert.Equal(((string)attempt["attemptId"], 80), ((string)remote["attemptId"], (int)remote["passingScorePercent"]));
            Assert.Equal(40, ((JArray)remote["questions"]).Count);

            OpenHistory();
            Assert.True(HistoryPanel.activeSelf);
            Assert.False(ExamEntry.activeSelf);
            Assert.Single(Rows);
            // The Device label shows the device name, while the stored deviceType holds the
            // platform name.
            Assert.Equal(Drone.DeviceInfoUtility.DeviceName, Rows[0].GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.name == "Device").text);
            Assert.Equal(Drone.DeviceInfoUtility.PlatformName, Coordinator.LocalAttempts[0].deviceType);
            // One failed attempt gives 1 taken, 0 passed, 1 failed and a 0.00% rate. The false
            // fallback flag checked next shows these figures did not come from the local records.
            Assert.True(Stubs.Player.RunUntil(() => !Coordinator.IsSyncing && HistoryStatistics.text == "累计 1 场  通过 0 场  未通过 1 场  通过率 0.00%", 5));
            Assert.False(Coordinator.LastStatisticsUsedLocalFallback);
            // Closing history returns to the exam entry, not to the result page.
            Stubs.UI.Click(HistoryClose);
            Assert.False(HistoryPanel.activeSelf);
            Assert.True(ExamEntry.activeSelf);
            NoExceptions();
        }

        [Fact]
        public void ANewDevicesHistoryShowsTheSyncThenTheEmptyListText()
        {
            OpenExam();
            Stubs.UI.Click(ExamHistory);
            // While the first sync runs, the status label shows the syncing text in white. Once
            // the sync ends and a frame passes, the same label shows the empty-list text.
            Assert.Equal(("正在同步考核历史...", true, Color.white), (HistoryStatus.text, HistoryStatus.gameObject.activeSelf, HistoryStatus.color));
            Assert.True(Stubs.Player.RunUntil(() => !Coordinator.IsSyncing, 5));
            Stubs.Player.Step();
            Assert.Equal(("暂无考核历史", true), (HistoryStatus.text, HistoryStatus.gameObject.activeSelf));
        }

        [Fact]
        public void RemoteAttemptsDownloadMergeAndOpenForReview()
        {
            // The server holds one attempt whose activeCode differs from the client's, with answer
            // B for q001 and answer A for q002.
            ServerHas(new JObject
            {
                ["attemptId"] = "remote-1", ["activeCode"] = "OTHER", ["machineCode"] = Machine, ["deviceName"] = "教室电脑",
                ["completedTime"] = "2025-01-01 08:00:00", ["totalCount"] = 2, ["answeredCount"] = 2, ["correctCount"] = 1,
                ["scorePercent"] = 50, ["passed"] = false,
                ["questions"] = new JArray(
                    new JObject { ["ordinal"] = 1, ["questionId"] = "q001", ["selectedOptionIds"] = new JArray("B") },
                    new JObject { ["ordinal"] = 2, ["questionId"] = "q002", ["selectedOptionIds"] = new JArray("A") })
            });

            OpenExam();
            Assert.True(Stubs.Player.RunUntil(() => Coordinator.LocalAttempts.Count == 1, 5));
            var merged = Coordinator.LocalAttempts[0];
            // Merging keeps the remote attemptId but takes this client's activeCode, and marks the
            // attempt Synced because it already exists on the server.
            Assert.Equal(("remote-1", "EVR-TEST-0001", EvrenoExamSyncState.Synced), (merged.attemptId, merged.activeCode, merged.syncState));
            HandInExam();
            // A server count of 2 shows the new attempt was uploaded without uploading the merged
            // one again.
            Assert.True(Stubs.Player.RunUntil(() => Backend.Server.ExamAttempts(Machine).Count == 2 && !Coordinator.IsSyncing, 5));

            OpenHistory();
            Assert.Equal(2, Rows.Length);
            // The downloaded attempt is the second row, below the attempt just handed in.
            Assert.Equal("教室电脑", Rows[1].GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.name == "Device").text);
            // Opening a history row shows the result page for review, without the restart button.
            Stubs.UI.Click(Rows[1].GetComponent<UnityEngine.UI.Button>());
            Assert.False(HistoryPanel.activeSelf);
            Assert.True(ResultPage.activeSelf);
            Assert.False(Restart.gameObject.activeSelf);
            Assert.Contains("得分 50%", ResultText.text);
            var items = ResultItems.GetComponentsInChildren<AssessmentResultQuestionItem>();
            // B counts as correct for q001 and A as wrong for q002, matching the 50 percent score
            // stored in the server record.
            Assert.Equal(new[] { "正确", "错误" }, items.Select(i => i.StatusText));
            Stubs.UI.Click(items[1].Button);
            Assert.True(Practice.activeSelf);
            Assert.Equal(("2 / 2", "本题回答错误"), (Progress.text, Feedback.text));
            // Review marks C as the right option and the chosen A as wrong.
            Assert.Equal("C", OptionViews.Single(o => o.State == DroneQuestionOptionState.Correct).OptionId);
            Assert.Equal("A", OptionViews.Single(o => o.State == DroneQuestionOptionState.Incorrect).OptionId);
            Stubs.UI.Click(ReviewPrevious);
            Assert.Equal(("1 / 2", "本题回答正确"), (Progress.text, Feedback.text));
            Stubs.UI.Click(ReviewBack);
            Assert.True(ResultPage.activeSelf);
            // Backing out of a reviewed history attempt returns to the history panel, which after
            // a frame still lists both rows.
            Stubs.UI.Click(ResultBack);
            Assert.True(HistoryPanel.activeSelf);
            Assert.False(ResultPage.activeSelf);
            Stubs.Player.Step();
            Assert.Equal(2, Rows.Length);
            NoExceptions();
        }

        [Fact]
        public void PendingAttemptsRetryUploadInBatchesAndStatisticsFallBackToLocal()
        {
            // Binding port 0 yields a free port, which is then released. Requests to it find no
            // listener until the Backend below binds the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Drone.RequestConfig.ServerUrl = "http://127.0.0.1:" + port + "/";
            OpenExam();
            // With a batch size of 2, the three pending attempts need more than one upload batch.
            Set(Coordinator, "syncBatchSize", 2);
            for (int i = 0; i < 3; i++)
            {
                // Restart is clicked on the result page between rounds, so each round hands in a
                // separate attempt.
                if (i > 0) Stubs.UI.Click(Restart);
                HandInExam();
                Assert.True(Stubs.Player.RunUntil(() => !Coordinator.IsSyncing, 10));
            }
            Assert.Equal(3, Coordinator.LocalAttempts.Count);
            Assert.All(Coordinator.LocalAttempts, a => Assert.Equal(EvrenoExamSyncState.Pending, a.syncState));
            Assert.Contains(Coordinator.LocalAttempts, a => a.lastSyncError.Length > 0);
            // Each of the three failed syncs logs reaching its second of two retries.
            Assert.True(Stubs.Log.All.Count(e => e.message.Contains("准备重试：当前重试=2/2")) >= 3);

            OpenHistory();
            Assert.Equal(3, Rows.Length);
            // With nothing listening, the refresh fails and statistics are built from the three
            // local attempts. The status text names the failure and ends by saying local records
            // were used.
            Assert.True(Stubs.Player.RunUntil(() => Coordinator.LastStatisticsUsedLocalFallback, 15));
            Assert.True(HistoryStatus.gameObject.activeSelf);
            Assert.StartsWith("同步考核历史失败：", HistoryStatus.text);
            Assert.EndsWith("；已使用本地记录", HistoryStatus.text);
            Assert.True(Coordinator.LastStatisticsUsedLocalFallback);
            Assert.Equal("累计 3 场  通过 0 场  未通过 3 场  通过率 0.00%", HistoryStatistics.text);

            // A backend on the probed port makes the configured server URL answer.
            using (var up = new Backend(DataDir, port))
            {
                Stubs.UI.Click(HistoryRefresh);
                // The refresh uploads all three pending attempts, which with a batch size of 2
                // means a batch of two followed by a batch of one.
                Assert.True(Stubs.Player.RunUntil(() => Coordinator.LocalAttempts.All(a => a.syncState == EvrenoExamSyncState.Synced) && !Coordinator.IsSyncing, 10));
                Assert.Equal(3, up.Server.ExamAttempts(Machine).Count);
                Assert.True(Stubs.Player.RunUntil(() => !Coordinator.LastStatisticsUsedLocalFallback, 5));
                // After a successful refresh the status label is hidden again.
                Assert.False(HistoryStatus.gameObject.activeSelf);
            }
            NoExceptions();
        }

        [Fact]
        public void AnUnreadableHistoryIsKeptAndTheSaveSaysSo()
        {
            var file = Path.Combine(DataDir, "evreno-exam-history.json");
            // Truncated JSON makes the history file unparseable.
            File.WriteAllText(file, "{\"schemaVersion\":1,\"attempts\":[{");
            OpenExam();
            HandInExam();
            Assert.True(ResultPage.activeSelf);
            Assert.Equal("读取CAAC考核历史失败", Status.text);
            Assert.True(Status.gameObject.activeInHierarchy);
            // The new attempt is not written over the unreadable file, whose content stays exactly
            // as written, and the read error appears both in the status label and in LastError.
            Assert.Equal("{\"schemaVersion\":1,\"attempts\":[{", File.ReadAllText(file));
            Assert.Equal("读取CAAC考核历史失败", Coordinator.LastError);
        }
    }
}
