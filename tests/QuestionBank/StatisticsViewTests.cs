/*
 * Seeds the server with three attempts for this machine, the second of them failed, then builds a
 * theory history view by hand. Opened offline, the view shows zeros and reports the local
 * fallback. Shown again online, it fetches the figures: 3 attempts, 2 passed, 1 failed, and 2 / 3
 * rounded to one decimal gives 66.7%.
 */
using System.Linq;
using Drone;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.QuestionBank
{
    public class StatisticsViewTests : BankTest
    {
        [Fact]
        public void TheoryHistoryViewShowsTheQueriedFiguresLocalWhenOffline()
        {
            ServerHas(Enumerable.Range(1, 3).Select(i => new JObject
            {
                ["attemptId"] = "a" + i, ["machineCode"] = Machine, ["completedTime"] = $"2025-01-0{i} 08:00:00",
                ["passed"] = i != 2, ["questions"] = new JArray(new JObject { ["ordinal"] = 1, ["questionId"] = "q001" })
            }).ToArray());
            Build();
            Activate();

            var go = Ui("TheoryExamHistoryView");
            // The object stays inactive until every field is assigned, so the view's enable logic
            // finds its texts and group in place.
            go.SetActive(false);
            var view = go.AddComponent<TheoryExamHistoryView>();
            view.totalText = Ui("Total", go.transform).AddComponent<Text>();
            view.passRateText = Ui("PassRate", go.transform).AddComponent<Text>();
            view.passText = Ui("Passed", go.transform).AddComponent<Text>();
            view.failText = Ui("Failed", go.transform).AddComponent<Text>();
            view.canvasGroup = go.AddComponent<CanvasGroup>();
            view.menuTrans = (RectTransform)go.transform;
            // Reachability is set before activation so the first load already takes the offline
            // path.
            Application.internetReachability = NetworkReachability.NotReachable;
            go.SetActive(true);
            Assert.Equal(("0", "0.0%", "0", "0"), (view.totalText.text, view.passRateText.text, view.passText.text, view.failText.text));
            Assert.True(Example.LastStatisticsUsedLocalFallback);
            Assert.Equal("当前未联网，已使用本地考核汇总", Example.LastError);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            view.Show(true);
            Assert.True(Stubs.Player.RunUntil(() => view.totalText.text == "3", 5));
            Assert.Equal(("66.7%", "2", "1"), (view.passRateText.text, view.passText.text, view.failText.text));
            Assert.False(Example.LastStatisticsUsedLocalFallback);
            // After the online query the three server attempts also sit in the coordinator's local
            // attempt list.
            Assert.Equal(3, Coordinator.LocalAttempts.Count);
            NoExceptions();
        }
    }
}
