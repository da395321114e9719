/*
 * Drives the flight-data library view and the exam-statistics view over three batches written to
 * the data folder before each test. The library test builds its view, row template and detail view
 * while inactive and then activates them. It checks the rows listed for Examination mode, the
 * scores and pass labels in one batch's detail, and that deleting a row removes the batch from
 * FlightDataStorage as well as from the list. The statistics test opens the statistics view
 * through the mode hub's function entry and checks the per-mode counts before and after another
 * batch is saved.
 */
using System.Collections.Generic;
using System.Linq;
using Drone;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Evreno.FlightDataTests;
using static Tests.Menu.Menu;

namespace Tests.Evreno
{
    public class LibraryTests : EvrenoTest
    {
        /// <summary>
        /// Every stored batch is tagged with this machine's device identifier.
        /// </summary>
        private static readonly string Here = DeviceInfoUtility.DeviceUniqueIdentifier;

        /// <summary>
        /// Three batches on consecutive days. Two are in Examination mode: May 1, with two attempts
        /// where the first carries a blue screenshot, and May 3. The third is a
        /// SegmentedExamination batch on May 2. Only the May 3 batch is stored with true.
        /// </summary>
        private void StoreThree() => Stored(DataDir,
            Batch("2024-05-01 10:00:00", EVRENOMode.Examination, false, Here, Attempt("自旋", 12, Picture(Color.blue)), Attempt("八字", 11.99f)),
            Batch("2024-05-02 10:00:00", EVRENOMode.SegmentedExamination, false, Here, Attempt("自旋", 5)),
            Batch("2024-05-03 10:00:00", EVRENOMode.Examination, true, Here, Attempt("八字", 20)));

        [Fact]
        public void TheLibraryListsTheModesBatchesNewestFirstOpensOneWithThePassMarkAt60AndDeletesOne()
        {
            Tests.Menu.Menu.Manager(false);
            StoreThree();
            var canvas = Canvas();
            var root = Ui("Library", canvas.transform);
            // The view stays inactive while its fields are filled, so its start-up code, which
            // runs on activation, already sees content, itemPrefab and detailView.
            root.SetActive(false);
            var library = root.AddComponent<UIFlightDataLibraryView>();
            library.selectMode = EVRENOMode.Examination;
            library.content = Ui("Content", root.transform).transform;
            var row = Ui("Row");
            // Kept inactive because it only serves as the template handed to itemPrefab.
            row.SetActive(false);
            row.AddComponent<Image>();
            row.AddComponent<Button>();
            var item = row.AddComponent<UIFlightDataLibraryItem>();
            item.timeText = Label("Time", row.transform);
            item.deleteButton = Btn("Delete", row.transform);
            library.itemPrefab = Asset(row).GetComponent<UIFlightDataLibraryItem>();
            library.detailView = DataView(canvas.transform);
            library.detailView.gameObject.SetActive(false);
            canvas.SetActive(true);
            root.SetActive(true);

            var rows = library.content.GetComponentsInChildren<UIFlightDataLibraryItem>();
            // Only the two Examination batches are listed, newest first. The SegmentedExamination
            // batch of May 2 is left out by selectMode.
            Assert.Equal(new[] { "2024-05-03 10:00:00", "2024-05-01 10:00:00" }, rows.Select(r => r.timeText.text));
            // rows[1] is the May 1 batch, the one with two attempts.
            Stubs.UI.Click(rows[1]);
            var detail = library.detailView;
            Assert.True(detail.gameObject.activeSelf);
            Assert.Equal(new[] { "自旋", "八字" }, detail.toggles.Select(t => t.GetComponentInChildren<Text>().text));
            // Only the first attempt's panel is shown until another toggle is chosen.
            Assert.Equal((true, false), (detail.items[0].gameObject.activeSelf, detail.items[1].gameObject.activeSelf));
            // The scores fit five points per unit. 12 gives 60, which reaches the pass mark, while
            // 11.99 is cut to 11 and gives 55, a fail.
            Assert.Equal(("60", "及格"), (detail.items[0].scoreText.text, detail.items[0].resultText.text));
            Assert.Equal(("55", "不及格"), (detail.items[1].scoreText.text, detail.items[1].resultText.text)); // 11.99 counts as 11
            Assert.Equal(new[] { "0.0", "0.5", "1.0", "1.5", "/" }, detail.items[0].scoreItemList.Select(r => r.maxErrorText.text));
            Assert.Equal(Color.blue, ((Texture2D)detail.items[0].captureImage.texture).GetPixel(1, 1)); // the screenshot from its PNG text
            Assert.False(detail.items[0].replayBtn.gameObject.activeSelf); // flights are not stored with the batch
            Stubs.UI.Click(detail.toggles[1]);
            Assert.True(detail.items[1].gameObject.activeSelf);

            // rows[0] is the May 3 batch. The Step lets the deleted row leave the hierarchy before
            // the list is read again.
            Stubs.UI.Click(rows[0].deleteButton);
            Stubs.Player.Step();
            Assert.Equal(new[] { "2024-05-01 10:00:00" }, library.content.GetComponentsInChildren<UIFlightDataLibraryItem>().Select(r => r.timeText.text));
            // Reloading from storage shows that the deletion reached the stored data and not just
            // the view. The May 2 segmented batch appears here because GetAllBatches is not
            // filtered by mode.
            FlightDataStorage.RefreshCache();
            Assert.Equal(new[] { "2024-05-02 10:00:00", "2024-05-01 10:00:00" }, FlightDataStorage.GetAllBatches().Select(b => b.batchTime));
            NoExceptions();
        }

        [Fact]
        public void TheStatisticsViewCountsEachExamModesTotalPassesFailsAndRate()
        {
            Tests.Menu.Menu.Manager(false);
            StoreThree();
            var canvas = Canvas();
            var hubGo = Ui("EVRENOModeView", canvas.transform);
            var hub = hubGo.AddComponent<EVRENOModeView>();
            hub.bgImage = hubGo.AddComponent<Image>();
            hub.contentTrans = Rect("Content", hubGo.transform);
            hub.canvasGroup = hubGo.AddComponent<CanvasGroup>();
            var entry = Ui("Statistics", hub.contentTrans).AddComponent<EVRENOFunctionItem>();
            entry.button = Btn("Button", entry.transform);

            var statsGo = Ui("History", canvas.transform);
            var stats = statsGo.AddComponent<EVRENOExamHistoryView>();
            stats.menuTrans = Rect("Menu", statsGo.transform);
            stats.canvasGroup = statsGo.AddComponent<CanvasGroup>();
            stats.container = Ui("Container", stats.menuTrans).transform;
            var row = Ui("Row");
            row.SetActive(false);
            // The labels are assigned in the order mode, total, rate, pass, fail, while Rows reads
            // them back as mode, total, pass, fail, rate.
            var item = row.AddComponent<EVRENOExamHistoryItem>();
            (item.modeLabel, item.totalText, item.passRateText, item.passText, item.failText) =
                (Label("Mode", row.transform), Label("Total", row.transform), Label("Rate", row.transform), Label("Pass", row.transform), Label("Fail", row.transform));
            stats.itemPrefab = Asset(row).GetComponent<EVRENOExamHistoryItem>();
            // The hub's only function entry links the Statistics button to the statistics view, so
            // clicking it opens that view.
            hub.functionList = new List<EVRENOModeView.EVRENOFunctionData> { new EVRENOModeView.EVRENOFunctionData { item = entry, targetView = stats } };
            canvas.SetActive(true);
            Stubs.Player.Step(); // the hub starts its views

            (string, string, string, string, string)[] Rows() => stats.container.GetComponentsInChildren<EVRENOExamHistoryItem>()
                .Select(r => (r.modeLabel.text, r.totalText.text, r.passText.text, r.failText.text, r.passRateText.text)).ToArray();
            // The expected counts match the flag each batch was stored with. Segmented has one
            // batch stored with false, giving 0 passes, 1 fail and 0.0%. Examination has May 1
            // (false) and May 3 (true), giving 1 pass, 1 fail and 50.0%.
            Assert.Equal(new[] { ("分段考核", "1", "0", "1", "0.0%"), ("连贯考核", "2", "1", "1", "50.0%") }, Rows());

            // One more Examination batch stored with true. The view shows it only after it is
            // opened again through the hub.
            FlightDataStorage.SaveBatch(new List<UIFlightDataView.ItemData> { Attempt("八字", 20) }, EVRENOMode.Examination, true);
            hub.Show(true);
            Stubs.UI.Click(entry.button);
            Stubs.Player.Step();
            Assert.True(stats.IsShow);
            // 2 passes out of 3 is 66.666…%, shown with one decimal as 66.7%.
            Assert.Equal(("连贯考核", "3", "2", "1", "66.7%"), Rows().Last());
            bool hidden = false;
            // Hiding completes over later frames, so the callback is awaited with RunUntil for at
            // most one second.
            stats.Show(false, () => hidden = true);
            Assert.True(Stubs.Player.RunUntil(() => hidden, 1));
            NoExceptions();
        }
    }
}
