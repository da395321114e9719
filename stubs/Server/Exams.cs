// Stand-in for the game's backend: theory exam attempts kept by machine code (batch sync, paged history, one attempt's detail, statistics).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class BackendServer
    {
        /// <summary>The most attempts one sync request may carry.</summary>
        public const int ExamSyncBatchLimit = 20;

        private readonly Dictionary<string, List<JObject>> _examAttempts = new Dictionary<string, List<JObject>>();

        /// <summary>The attempts stored for a machine code, newest first (the test's own look).</summary>
        public IReadOnlyList<JObject> ExamAttempts(string machineCode)
        {
            lock (_gate) return AttemptsOf(machineCode).ToList();
        }

        private IEnumerable<JObject> AttemptsOf(string machineCode) =>
            _examAttempts.TryGetValue(machineCode ?? "", out var list)
                ? list.OrderByDescending(a => (string)a["completedTime"], StringComparer.Ordinal)
                : Enumerable.Empty<JObject>();

        private static string MachineCode(Call c)
        {
            var code = c.Text("machineCode");
            if (string.IsNullOrWhiteSpace(code)) throw new Refusal(400, "机器码不能为空");
            return code.Trim();
        }

        private void AddExamRoutes()
        {
            Route("POST evreno/exam-attempts/sync", c =>
            {
                var machine = MachineCode(c);
                var attempts = c.Body?["attempts"] as JArray ?? new JArray();
                if (attempts.Count > ExamSyncBatchLimit) throw new Refusal(400, "单次同步最多 " + ExamSyncBatchLimit + " 场考核");
                if (!_examAttempts.TryGetValue(machine, out var list)) _examAttempts[machine] = list = new List<JObject>();
                var acknowledged = new List<string>();
                foreach (var attempt in attempts.OfType<JObject>())
                {
                    var id = (string)attempt["attemptId"];
                    if (string.IsNullOrWhiteSpace(id)) continue;
                    list.RemoveAll(a => (string)a["attemptId"] == id);
                    list.Add((JObject)attempt.DeepClone());
                    acknowledged.Add(id);
                }
                return new { acknowledgedAttemptIds = acknowledged };
            });
            Route("GET evreno/exam-attempts", c =>
            {
                var all = AttemptsOf(MachineCode(c)).ToList();
                int size = Math.Max(1, c.Int("pageSize")), page = Math.Max(1, c.Int("pageNum"));
                var rows = all.Skip((page - 1) * size).Take(size).Select(a =>
                {
                    var row = (JObject)a.DeepClone();
                    row.Remove("questions");
                    return row;
                });
                return new { total = all.Count, rows = rows.ToList() };
            });
            Route("GET evreno/exam-attempts/*", c =>
            {
                var id = Uri.UnescapeDataString(c.Rest);
                return AttemptsOf(MachineCode(c)).FirstOrDefault(a => (string)a["attemptId"] == id)
                       ?? throw new Refusal(404, "考核记录不存在");
            });
            Route("GET evreno/exam-statistics", c =>
            {
                var all = AttemptsOf(MachineCode(c)).ToList();
                int passed = all.Count(a => (bool?)a["passed"] == true);
                return new
                {
                    completedCount = all.Count, passedCount = passed, failedCount = all.Count - passed,
                    passRate = all.Count == 0 ? 0f : 100f * passed / all.Count
                };
            });
        }
    }
}
