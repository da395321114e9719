/*
 * Tests for the flight-record store, working through the JSON file it keeps under FlightData in
 * the test's data directory. Picture, Attempt, Batch and Json build the objects and their
 * serialized form, and Stored writes them to disk before the store reads them. FileBatches parses
 * the file again on each call, so the assertions see what was persisted rather than the store's
 * cache. The first test covers saving, screenshot encoding, newest-first listing, per-mode
 * statistics and deletion by batch time. The second covers the server sync, which merges and
 * uploads only once a Pro code known to the backend is active.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drone;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Evreno
{
    /// <summary>Flight data as earlier sessions left it: batches of attempts in FlightData/flight_data.json.</summary>
    public class FlightDataTests : EvrenoTest
    {
        /// <summary>
        /// Fills every pixel with one colour, so any pixel read after a PNG round trip, such as (3,
        /// 3) of the default 8x8, must still be that colour.
        /// </summary>
        public static Texture2D Picture(Color colour, int size = 8)
        {
            var t = new Texture2D(size, size);
            t.SetPixels(Enumerable.Repeat(colour, size * size).ToArray());
            return t;
        }

        /// <summary>An attempt with five scored items (Height, Horizontal, Course, Speed, Time), Time without errors.</summary>
        public static UIFlightDataView.ItemData Attempt(string title, float each, Texture2D capture = null) => new UIFlightDataView.ItemData
        {
            title = title,
            captureBase64 = Texture2DPngUtil.SerializeToPngBase64(capture) ?? "",
            timestamp = title,
            itemsData = Enumerable.Range(0, 5).Select(i => new ScoreItemUIData { score = each, maxError = i < 4 ? 0.5f * i : null, avgError = i < 4 ? 0.25f * i : null }).ToList()
        };

        /// <summary>
        /// The params array is copied into a new list, so the batch never shares the caller's
        /// array.
        /// </summary>
        public static FlightDataStorage.RecordBatch Batch(string time, EVRENOMode mode, bool pass, string device, params UIFlightDataView.ItemData[] items) =>
            new FlightDataStorage.RecordBatch { batchTime = time, mode = mode, isPass = pass, deviceCode = device, items = items.ToList() };

        /// <summary>
        /// The batches keep their given order inside the wrapper, whose "batches" key is the one
        /// FileBatches reads back.
        /// </summary>
        public static string Json(params FlightDataStorage.RecordBatch[] batches) =>
            JsonConvert.SerializeObject(new FlightDataStorage.Wrapper { batches = batches.ToList() });

        public static void Stored(string dataDir, params FlightDataStorage.RecordBatch[] batches)
        {
            // CreateDirectory does nothing if the folder already exists, so Stored can overwrite
            // the file on a repeat call.
            Directory.CreateDirectory(Path.Combine(dataDir, "FlightData"));
            File.WriteAllText(Path.Combine(dataDir, "FlightData", "flight_data.json"), Json(batches));
        }

        private JArray FileBatches() => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "FlightData", "flight_data.json")))["batches"];

        /// <summary>
        /// Batches stamped with this device code are the ones the sync treats as this machine's
        /// own.
        /// </summary>
        private static readonly string Here = DeviceInfoUtility.DeviceUniqueIdentifier;

        [Fact]
        public void BatchesAreSavedUnderPersistentDataWithTheirScreenshotsCountedByModeAndDeletedByTime()
        {
            Tests.Menu.Menu.Manager(false);
            Stored(DataDir,
                Batch("2024-05-01 10:00:00", EVRENOMode.Examination, true, Here, Attempt("八字", 20)),
                Batch("2024-05-02 10:00:00", EVRENOMode.SegmentedExamination, false, Here, Attempt("自旋", 10)));
            // An empty attempt list writes no batch, so the file still holds only the two seeded
            // ones.
            FlightDataStorage.SaveBatch(new List<UIFlightDataView.ItemData>(), EVRENOMode.Examination); // nothing to save
            Assert.Equal(2, FileBatches().Count);

            var attempt = Attempt("自旋", 12);
            // The texture is set and the text cleared, so SaveBatch must encode the screenshot
            // itself for the red pixel to come back on decoding.
            attempt.capture = Picture(Color.red);
            attempt.captureBase64 = null;
            FlightDataStorage.SaveBatch(new List<UIFlightDataView.ItemData> { attempt }, EVRENOMode.Examination, false);
            // SaveBatch picks the new batch's time itself, so the new batch is found as the only
            // one matching neither seeded time.
            var saved = FileBatches().Single(b => (string)b["batchTime"] != "2024-05-01 10:00:00" && (string)b["batchTime"] != "2024-05-02 10:00:00");
            // The mode is stored as its integer, which is 1 for Examination.
            Assert.Equal((Here, false, 1), ((string)saved["deviceCode"], (bool)saved["isPass"], (int)saved["mode"]));
            var shot = Texture2DPngUtil.DeserializeFromPngBase64((string)saved["items"][0]["captureBase64"]);
            Assert.Equal(Color.red, shot.GetPixel(3, 3));

            FlightDataStorage.RefreshCache();
            // After reloading from the file the list runs newest first: the just-saved batch, then
            // the two seeded batches in reverse order of time.
            Assert.Equal(new[] { (string)saved["batchTime"], "2024-05-02 10:00:00", "2024-05-01 10:00:00" }, FlightDataStorage.GetAllBatches().Select(b => b.batchTime));
            var exam = FlightDataStorage.GetModeStatistics(EVRENOMode.Examination);
            // Examination holds the seeded pass and the new fail: 2 in all, 1 pass, 1 fail, so a
            // 50 percent rate. The segmented batch is not counted.
            Assert.Equal((2, 1, 1, 50f), (exam.totalCount, exam.passCount, exam.failCount, exam.passRate));
            var practice = FlightDataStorage.GetModeStatistics(EVRENOMode.Training);
            // A mode with no batches reports a zero rate instead of dividing by a zero count.
            Assert.Equal((0, 0f), (practice.totalCount, practice.passRate));

            // Deletion matches on batch time, so the first call removes one batch and the second
            // finds none. The file drops from three batches to two and the Examination total from
            // 2 to 1.
            Assert.True(FlightDataStorage.DeleteBatch("2024-05-01 10:00:00"));
            Assert.False(FlightDataStorage.DeleteBatch("2024-05-01 10:00:00"));
            Assert.Equal(2, FileBatches().Count);
            Assert.Equal(1, FlightDataStorage.GetModeStatistics(EVRENOMode.Examination).totalCount);
            NoExceptions();
        }

        [Fact]
        public void WithProAndItsCodeTheSyncMergesTheServersBatchesKeepsLocalOnesAndUploadsWithoutScreenshots()
        {
            using var backend = new Backend(DataDir);
            var gm = Tests.Menu.Menu.Manager(false);
            // The local batch fails and has a screenshot. The server holds a passing copy with the
            // same time and device, plus an older batch from another device.
            var mine = Batch("2024-05-01 10:00:00", EVRENOMode.Examination, false, Here, Attempt("八字", 10, Picture(Color.blue)));
            Stored(DataDir, mine);
            var onServer = Json(Batch("2024-04-01 09:00:00", EVRENOMode.Examination, true, "PAD-2", Attempt("八字", 20)),
                Batch("2024-05-01 10:00:00", EVRENOMode.Examination, true, Here, Attempt("八字", 20)));
            backend.Server.SeedEvrenoUser("CODE-1", onServer);

            // The short run gives any sync coroutine time to act. Without Pro, only the one local
            // batch is listed and the server data stays as seeded.
            FlightDataStorage.SyncFromServer(); // not Pro: local only
            Stubs.Player.Run(0.5f);
            Assert.Single(FlightDataStorage.GetAllBatches());
            Assert.Equal(onServer, backend.Server.AssessmentData("CODE-1"));

            // The fetch for an unknown code fails with a logged warning, and nothing is merged.
            gm.ActiveEvrenoPro("NOPE", true); // a code the server does not know
            FlightDataStorage.SyncFromServer();
            Stubs.Player.Run(0.5f);
            Assert.Single(FlightDataStorage.GetAllBatches());
            Assert.Contains(Stubs.Log.Of(LogType.Warning), e => e.message.StartsWith("获取服务器飞行数据失败"));

            gm.ActiveEvrenoPro("CODE-1", true);
            FlightDataStorage.SyncFromServer();
            // The upload changes the server's data first. The wait then continues until every
            // listed batch is marked as uploaded.
            Assert.True(Stubs.Player.RunUntil(() => backend.Server.AssessmentData("CODE-1") != onServer, 5));
            Assert.True(Stubs.Player.RunUntil(() => FlightDataStorage.GetAllBatches().All(b => b.isUpload), 5));
            var merged = FlightDataStorage.GetAllBatches();
            // The merged list is newest first, and the server batch with the same time is dropped
            // in favour of the local one.
            Assert.Equal(new[] { "2024-05-01 10:00:00", "2024-04-01 09:00:00" }, merged.Select(b => b.batchTime));
            Assert.False(merged[0].isPass); // this machine's copy wins over the server's
            var uploaded = (JArray)JObject.Parse(backend.Server.AssessmentData("CODE-1"))["batches"];
            Assert.Equal(2, uploaded.Count);
            // Every uploaded item has an empty screenshot string.
            Assert.All(uploaded.SelectMany(b => b["items"]), i => Assert.Equal("", (string)i["captureBase64"]));
            Assert.NotEmpty((string)FileBatches()[0]["items"][0]["captureBase64"]); // the screenshot stays on this machine

            // With Pro active, a fresh save is uploaded as well, bringing the server to three
            // batches.
            FlightDataStorage.SaveBatch(new List<UIFlightDataView.ItemData> { Attempt("自旋", 20) }, EVRENOMode.SegmentedExamination, true);
            Assert.True(Stubs.Player.RunUntil(() => JObject.Parse(backend.Server.AssessmentData("CODE-1"))["batches"].Count() == 3, 5));
            NoExceptions();
        }
    }
}
