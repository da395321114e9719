/*
 * Lays out a four-column MultiTableView whose column 0 and its header are fixed, then drags it in
 * each direction. The checks are that fixed parts stay pinned and cells scrolled out of view are
 * dropped. The scroll rect is fetched with GetComponent right after the table is added, and its
 * content is set before Init. The prefab and all delegates are set before ReloadData.
 */
using JALSALOR.UIKit;
using JALSALOR.UIKit.MultiTableView;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Library
{
    public class TableViewTests : GameTest
    {
        [Fact]
        public void MultiTableViewPinsFixedColumnAndHeaderAndCullsOnScroll()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();
            var root = Ui("Table", canvas.transform);
            ((RectTransform)root.transform).sizeDelta = new Vector2(150, 100);
            var table = root.AddComponent<MultiTableView>();
            // Not added here, so adding MultiTableView is expected to bring a
            // SingleDirectionScrollRect with it.
            var scroll = root.GetComponent<SingleDirectionScrollRect>();
            scroll.content = (RectTransform)Ui("Content", root.transform).transform;
            table.Init();

            var prefab = Stubs.Assets.NewPrefab("Cell");
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<MultiTableViewCell>();
            table.RegisterPrefabForReuse("cell", prefab);
            table.columnWidth = 100;
            table.columnHeaderHeight = 30;
            table.rowHeight = 20;
            table.numberOfColumnsDelegate = t => 4;
            table.fixedForColumnDelegate = (t, c) => c == 0;
            table.fixedForColumnHeaderDelegate = (t, c) => c == 0;
            table.numberOfSectionsInColumnDelegate = (t, c) => 1;
            table.numberOfRowsInSectionDelegate = (t, c, s) => 10;
            table.headerForColumnDelegate = (t, c) => t.DequeueReusable("cell");
            table.cellForRowDelegate = (t, c, s, r) => t.DequeueReusable("cell");
            table.ReloadData();

            // Width is 4 × 100 = 400 and height is 30 + 10 × 20 = 230. In the 150x100 view,
            // columns 0 and 1 show, and rows 0..3 start at 30, 50, 70 and 90. Row 4 at 110 and
            // column 2 at 200 fall outside.
            Assert.Equal(new Vector2(400, 230), scroll.content.rect.size);
            Assert.NotNull(table.GetCell(1, 0, 3));
            Assert.Null(table.GetCell(1, 0, 4));
            Assert.Null(table.GetCell(2, 0, 0));

            // A mostly horizontal drag moves the content along x only.
            Stubs.UI.Drag(root, new Vector2(-120, -10));
            Stubs.Player.Step();
            // After a -120 x shift, column 1 spans -20..80 and lies under the pinned column 0, so
            // it is dropped. Column 2 now spans 80..180 and is shown.
            Assert.Equal(new Vector2(-120, 0), table.scrollOffset);
            // Both flags are set again after the drag, so the direction lock holds only for that
            // drag.
            Assert.True(scroll.horizontal && scroll.vertical);
            var fixedCell = (RectTransform)table.GetCell(0, 0, 0).transform;
            // The fixed cell's x of 120 cancels the content shift, keeping the cell at the left
            // edge.
            Assert.Equal(120, fixedCell.anchoredPosition.x, 3);
            Assert.Null(table.GetCell(1, 0, 0));
            Assert.NotNull(table.GetCell(2, 0, 0));

            // A mostly vertical drag moves it along y only; the fixed column header stays on top.
            Stubs.UI.Drag(root, new Vector2(5, 60));
            Stubs.Player.Step();
            Assert.Equal(new Vector2(-120, 60), table.scrollOffset);
            // A y of -60 cancels the 60 px vertical scroll. Column 2's header is not fixed, so it
            // scrolls out of view.
            Assert.Equal(-60, ((RectTransform)table.GetColumnHeader(0).transform).anchoredPosition.y, 3);
            Assert.Null(table.GetColumnHeader(2));
            Assert.Null(table.GetCell(2, 0, 0));
            Assert.NotNull(table.GetCell(2, 0, 5));
        }
    }
}
