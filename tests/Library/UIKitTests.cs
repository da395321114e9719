/*
 * Exercises the UIKit layer on its own. It covers a UIView's show and hide state and its moves
 * among siblings, and UIManager placing views loaded from a registered prefab into background,
 * main and foreground windows. It also covers UINavigationController's warnings for a duplicate
 * push and an empty pop, and LineUI's layout of its parts around the label. Components whose
 * fields are filled through Set stay inactive until those fields are in place, so their start-up
 * code finds them. Warnings are checked by their message text in Stubs.Log.All.
 */
using System.Collections.Generic;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Library
{
    /// <summary>
    /// A bare UIView subclass. Load&lt;TestPanel&gt; without a name finds the prefab registered
    /// under the type's name.
    /// </summary>
    public class TestPanel : UIView { }

    public class UIKitTests : GameTest
    {
        [Fact]
        public void UIViewShowsHidesAndReordersAmongSiblings()
        {
            var parent = Ui("Parent");
            var a = Ui("A", parent.transform).AddComponent<UIView>();
            var b = Ui("B", parent.transform).AddComponent<UIView>();
            var c = Ui("C", parent.transform).AddComponent<UIView>();
            var states = new List<bool>();
            a.onStateChange.AddListener(states.Add);

            // Init leaves the view shown and raises onStateChange with true, the first recorded
            // state.
            a.Init();
            Assert.True(a.IsShow);
            bool finished = false;
            a.Show(false, () => finished = true);
            // A second hide changes nothing and raises no further event, so states holds just true
            // and then false.
            a.Show(false);
            Assert.False(a.IsShow);
            Assert.False(a.gameObject.activeSelf);
            Assert.True(finished);
            Assert.Equal(new[] { true, false }, states);

            // With no argument the view moves to the last sibling, so A,B,C becomes B,C,A.
            a.SendAbove();
            Assert.Equal(2, a.transform.GetSiblingIndex());
            // SendBelow(c) places A just before C, giving B,A,C.
            a.SendBelow(c.transform);
            Assert.Equal(new[] { "B", "A", "C" }, new[] { parent.transform.GetChild(0).name, parent.transform.GetChild(1).name, parent.transform.GetChild(2).name });
            // SendAbove(c) places B just after C, giving A,C,B, so B sits at index 2.
            b.SendAbove(c.transform);
            Assert.Equal(2, b.transform.GetSiblingIndex());
        }

        /// <summary>
        /// Adds the Canvas, CanvasGroup and CanvasScaler that the asserts later read through
        /// canvas, canvasGroup and canvasScaler, plus a GraphicRaycaster.
        /// </summary>
        private static UIWindow Window(string name, Transform parent)
        {
            var go = Ui(name, parent);
            go.AddComponent<Canvas>();
            go.AddComponent<CanvasGroup>();
            go.AddComponent<CanvasScaler>();
            go.AddComponent<GraphicRaycaster>();
            return go.AddComponent<UIWindow>();
        }

        [Fact]
        public void UIManagerLoadsViewsIntoLayeredWindows()
        {
            var root = new GameObject("UIManager");
            // The manager stays inactive until Set has filled its three window fields.
            root.SetActive(false);
            var manager = root.AddComponent<UIManager>();
            manager.referenceResolution = new Vector2(1280, 720);
            var bg = Window("Bg", root.transform);
            var main = Window("Main", root.transform);
            var fg = Window("Fg", root.transform);
            Set(manager, "bgWindow", bg);
            Set(manager, "mainWindow", main);
            Set(manager, "fgWindow", fg);
            root.SetActive(true);

            var prefab = Stubs.Assets.NewPrefab("TestPanel");
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<TestPanel>();
            Stubs.Assets.Register("TestPanel", prefab);

            // The loaded view is placed under the foreground window and keeps the plain prefab
            // name, with no (Clone) suffix.
            var view = UIManager.Load<TestPanel>(UIWindow.Level.Foreground);
            Assert.Equal(fg.transform, view.transform.parent);
            Assert.Equal("TestPanel", view.name);
            // Without a level, the view goes under the main window.
            Assert.Equal(main.transform, UIManager.Load<TestPanel>().transform.parent);
            // The windows end up with sorting orders -1000, 0 and 1000. The foreground scaler
            // takes the manager's reference resolution and matches fully on height (1).
            Assert.Equal(new[] { -1000, 0, 1000 }, new[] { bg.canvas.sortingOrder, main.canvas.sortingOrder, fg.canvas.sortingOrder });
            Assert.Equal(new Vector2(1280, 720), fg.canvasScaler.referenceResolution);
            Assert.Equal(1f, fg.canvasScaler.matchWidthOrHeight);
            // A name with no registered prefab gives null rather than throwing.
            Assert.Null(UIManager.Load<TestPanel>("Missing", main.transform));

            var states = new List<bool>();
            fg.onStateChange.AddListener(states.Add);
            fg.Show();
            Assert.True(fg.IsShow);
            // Hiding a window fades its CanvasGroup to alpha 0 and stops it blocking raycasts.
            fg.Show(false);
            Assert.Equal(0f, fg.canvasGroup.alpha);
            Assert.False(fg.canvasGroup.blocksRaycasts);
            Assert.Equal(new[] { true, false }, states);
        }

        [Fact]
        public void NavigationControllerRefusesDuplicatesAndEmptyPops()
        {
            var nav = new UINavigationController();
            var vc = new UIViewController();
            nav.Push(vc);
            // Pushing a controller that is already in the stack logs the duplicate warning.
            nav.Push(vc);
            Assert.Contains(Stubs.Log.All, e => e.message == "该控制器已经在栈里!");
            nav.Pop();
            nav.Push(vc);
            nav.Pop();
            Assert.DoesNotContain(Stubs.Log.All, e => e.message == "控制器的栈已经空了!");
            // Only this Pop, made when the stack is already empty, logs the empty-stack warning.
            // The pops before it each had an entry to remove.
            nav.Pop();
            Assert.Contains(Stubs.Log.All, e => e.message == "控制器的栈已经空了!");
        }

        [Fact]
        public void LineUILaysOutItsLabelAndTurnsVertical()
        {
            var go = Ui("Line");
            go.SetActive(false);
            var line = go.AddComponent<LineUI>();
            // Every part is a RectTransform child, and Set fills the part fields by their names.
            RectTransform Part(string n) => (RectTransform)Ui(n, go.transform).transform;
            line.textTransform = Part("Text");
            line.content = line.textTransform.gameObject.AddComponent<Text>();
            line.textOutline = line.textTransform.gameObject.AddComponent<Outline>();
            foreach (var f in new[] { "lineTransform", "middleTransform", "leftEndTransform", "rightEndTransform", "leftLineV", "leftLineH",
                         "leftOutlineH", "leftOutlineV", "rightLineV", "rightLineH", "rightOutlineH", "rightOutlineV" })
                Set(line, f, Part(f));
            var img = line.leftLineH.gameObject.AddComponent<Image>();
            line.lineImages = new List<Image> { img };
            line.outlineImages = new List<Image>();
            go.SetActive(true);

            // After Init each property setter lays the line out again at once, so the asserts read
            // sizes straight after each assignment.
            line.Init();
            line.lineWidth = 4;
            line.textSpace = 1;
            line.textPivot = 0.25f;
            Assert.Equal(0.75f, line.leftLineH.sizeDelta.x, 4);
            Assert.Equal(2.25f, line.rightLineH.sizeDelta.x, 4);
            Assert.Equal(-0.75f, line.middleTransform.anchoredPosition.x, 4);
            line.lineColor = Color.green;
            Assert.Equal(Color.green, img.color);
            line.fontSize = 14;
            Assert.Equal(14, line.content.fontSize);

            // Vertical turns the middle part by 90 degrees. Switching back resets it to 0 and
            // leaves the whole line unrotated.
            line.type = LineUI.Type.Vertical;
            Assert.Equal(90f, line.middleTransform.localEulerAngles.z, 3);
            line.type = LineUI.Type.Horizontal;
            Assert.Equal(0f, line.middleTransform.localEulerAngles.z, 3);
            Assert.Equal(0f, line.lineTransform.localEulerAngles.z, 3);
        }
    }
}
