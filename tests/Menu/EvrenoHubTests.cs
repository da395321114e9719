/*
 * Builds an EVRENOModeView by hand with one free and one pro function item, then checks how the
 * pro item is gated on two game manager flags. Fields and the list are wired while the view is
 * inactive, and it is activated, stepped and shown only afterwards. UpdateFunctionList is called
 * after each flag change to apply the gate again.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Menu
{
    public class EvrenoHubTests : GameTest
    {
        [Fact]
        public void ProItemsStayLockedUntilTheProAndEvrenoFlagsAreBothOn()
        {
            var gm = Manager(false);
            gm.isEvreno = true;
            var root = Ui("EVRENOModeView");
            root.SetActive(false);
            var hub = root.AddComponent<EVRENOModeView>();
            hub.bgImage = Ui("Bg", root.transform).AddComponent<Image>();
            hub.contentTrans = (RectTransform)Ui("Content", root.transform).transform;
            hub.canvasGroup = root.AddComponent<CanvasGroup>();
            hub.proLockPopup = Ui("ProLock", root.transform);
            hub.proLockPopup.SetActive(false);
            // Gives each item the canvas group, button, pro icon and name label the view reads.
            // The nameKey is expected back as the label text.
            EVRENOFunctionItem Item(string key, bool pro)
            {
                var go = Ui(key, root.transform);
                var item = go.AddComponent<EVRENOFunctionItem>();
                item.nameKey = key;
                item.isPro = pro;
                item.canvasGroup = go.AddComponent<CanvasGroup>();
                item.button = Btn("Button", go.transform);
                item.proIcon = Ui("Pro", go.transform);
                item.nameText = Label("Name", go.transform);
                return item;
            }
            var exam = Ui("ExamView", root.transform).AddComponent<UIView>();
            exam.gameObject.SetActive(false);
            int raised = 0;
            var examEvent = new UnityEvent();
            examEvent.AddListener(() => raised++);
            hub.functionList = new List<EVRENOModeView.EVRENOFunctionData>
            {
                new EVRENOModeView.EVRENOFunctionData { item = Item("理论考试", false), targetEvent = examEvent },
                new EVRENOModeView.EVRENOFunctionData { item = Item("飞行考核", true), targetView = exam }
            };
            root.SetActive(true);
            Stubs.Player.Step();
            hub.Show(true);
            var free = hub.functionList[0].item;
            var pro = hub.functionList[1].item;
            Assert.Equal("飞行考核", pro.nameText.text);
            Assert.True(pro.proIcon.activeSelf);
            Assert.False(free.proIcon.activeSelf);
            // The locked pro item is dimmed to alpha 0.2, while the free item stays at 1.
            Assert.Equal(0.2f, pro.canvasGroup.alpha, 3);
            Assert.Equal(1f, free.canvasGroup.alpha, 3);
            // A locked pro item opens proLockPopup instead of its target view. The free item below
            // raises its UnityEvent.
            Stubs.UI.Click(pro.button);
            Assert.True(hub.proLockPopup.activeSelf);
            Assert.False(exam.IsShow);
            Stubs.UI.Click(free.button);
            Assert.Equal(1, raised);

            // Activating pro unlocks the item. Clicking it then shows its target view and hides
            // the hub.
            gm.ActiveEvrenoPro("CODE-1", true);
            hub.UpdateFunctionList();
            Assert.Equal(1f, pro.canvasGroup.alpha, 3);
            Stubs.UI.Click(pro.button);
            Assert.True(exam.IsShow);
            Assert.False(hub.IsShow);

            // Pro alone is not enough: turning isEvreno off locks the item again.
            gm.isEvreno = false;
            hub.UpdateFunctionList();
            Assert.Equal(0.2f, pro.canvasGroup.alpha, 3);
        }
    }
}
