/*
 * Checks that a CollectionView builds cells only for rows in view and recycles them as it scrolls.
 * Build sets up a canvas, a 300x200 list with a ScrollRect and content, and 100x50 cells with 10
 * px of vertical spacing. It registers one prefab under "cell" and wires delegates that give every
 * section the same count and dequeue that prefab for every item. The test then reloads, scrolls,
 * and checks cell positions and how the offset is clamped.
 */
using System.Collections.Generic;
using System.Linq;
using JALSALOR.UIKit.Collection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Library
{
    public class CollectionViewTests : GameTest
    {
        private CollectionView Build(int cells)
        {
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();
            var root = Ui("List", canvas.transform);
            var rt = (RectTransform)root.transform;
            rt.sizeDelta = new Vector2(300, 200);
            var scroll = root.AddComponent<ScrollRect>();
            var content = Ui("Content", root.transform);
            scroll.content = (RectTransform)content.transform;
            var view = root.AddComponent<CollectionView>();
            view.cellWidth = 100;
            view.cellHeight = 50;
            view.cellHorizontalSpace = 0;
            view.cellVerticalSpace = 10;
            // Init runs before the prefab is registered and the delegates are set, so layout only
            // happens at the ReloadData call in the test.
            view.Init();
            var prefab = Stubs.Assets.NewPrefab("Cell");
            prefab.AddComponent<RectTransform>();
            view.RegisterPrefabForReuse("cell", prefab.AddComponent<CollectionViewCell>());
            view.numberOfCellsInSectionDelegate = (v, s) => cells;
            view.cellForItemDelegate = (v, s, i) => v.DequeueReusable("cell");
            return view;
        }

        [Fact]
        public void CreatesOnlyVisibleCellsAndReusesThemOnScroll()
        {
            var view = Build(30);
            view.ReloadData();
            // 3 cells a row, 60 px a row: 10 rows, 590 px of content; a 200 px view shows rows 0..3.
            Assert.Equal(590, view.GetContentHeight(), 3);
            var created = view.GetComponentsInChildren<CollectionViewCell>(true);
            // Twelve is four rows of three. Rows start at y 0, 60, 120 and 180, and 180 is still
            // inside the 200 px view, so row 3 is built as well.
            Assert.Equal(12, created.Length);
            Assert.NotNull(view.GetCell(0, 11));
            Assert.Null(view.GetCell(0, 12));

            view.SetScrollOffset(300);
            Assert.Equal(300, view.ScrollOffset.y, 3);
            Assert.Null(view.GetCell(0, 0));
            Assert.NotNull(view.GetCell(0, 15));
            // Rows 5..8 are shown with the cells of rows 0..3 reused: nothing new was created.
            Assert.Equal(created.Length, view.GetComponentsInChildren<CollectionViewCell>(true).Length);
            var cell = view.GetCell(0, 16);
            // Item 16 is row 5, column 1. Its x is 1 × 100 = 100 and its y is 5 × 60 = 300
            // downward, so the anchored y is -300.
            Assert.Equal(new Vector2(100, -300), ((RectTransform)cell.transform).anchoredPosition);

            view.SetScrollOffset(10000);
            // The offset clamps at content height minus view height, 590 − 200 = 390. The offset
            // reported for the last item, 29, is that same clamped value.
            Assert.Equal(390, view.ScrollOffset.y, 3);
            Assert.Equal(390, view.GetCellOffset(0, 29), 3);
        }
    }
}
