/*
 * Checks small menu helpers one at a time: the pro-only display switch, the platform layout
 * offset, the scale-in animation, the view-group initializer, the slider value display with its
 * gamepad filter, and the components that leave a scene. Each test builds its objects directly,
 * steps the stub player so their start-up code runs, and drives input through Stubs.Devices. The
 * layout test switches the platform to OpenHarmony partway through.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Menu
{
    public class SmallPartsTests : GameTest
    {
        [Fact]
        public void ProDisplayFollowsTheProState()
        {
            var gm = Manager(false);
            gm.isEvreno = true;
            var proOnly = Ui("ProBadge").AddComponent<UGUICAACProDisplayUtil>();
            // proOnly shows only while pro is active. freeOnly keeps the default and shows in the
            // opposite case.
            proOnly.showWhenPro = true;
            var freeOnly = Ui("BuyPro").AddComponent<UGUICAACProDisplayUtil>();
            var states = new List<bool>();
            proOnly.onDisplayStateChanged.AddListener(states.Add);
            // The first Step evaluates both helpers against the current, non-pro state and raises
            // the display event with false.
            Stubs.Player.Step();
            Assert.False(proOnly.gameObject.activeSelf);
            Assert.True(freeOnly.gameObject.activeSelf);
            // Activating pro flips both helpers at once, without another Step.
            gm.ActiveEvrenoPro("CODE", true);
            Assert.True(proOnly.gameObject.activeSelf);
            Assert.False(freeOnly.gameObject.activeSelf);
            Assert.Equal(new[] { false, true }, states);
        }

        [Fact]
        public void LayoutAndAnimationHelpersApplyTheirValues()
        {
            var parent = Ui("Parent");
            var offset = Ui("Badge", parent.transform).AddComponent<UGUIPlatformOffsetUtil>();
            offset.applyPivot = true;
            offset.harmonyPivot = new Vector2(1, 0);
            // On the default platform nothing is applied at start, as the zero count below shows.
            offset.harmonyOffset = new Vector3(-20, 10, 0);
            int applied = 0;
            offset.onApplied.AddListener(() => applied++);
            Stubs.Player.Step();
            var rt = (RectTransform)offset.transform;
            Assert.Equal(0, applied);
            // ApplyLayout sets anchorMin and the pivot to harmonyPivot and the position to
            // harmonyOffset.
            offset.ApplyLayout();
            Assert.Equal((new Vector2(1, 0), new Vector2(1, 0), new Vector2(-20, 10)), (rt.anchorMin, rt.pivot, rt.anchoredPosition));
            offset.positionMode = UGUIPlatformOffsetUtil.PositionApplyMode.AddToCurrent;
            // AddToCurrent adds the offset to the current position: (-20, 10) + (-20, 10) = (-40,
            // 20). Across the two calls, onApplied has fired once.
            offset.ApplyLayout(false);
            Assert.Equal(new Vector2(-40, 20), rt.anchoredPosition);
            Assert.Equal(1, applied);
            // Under OpenHarmony a newly added helper applies its layout by itself on the first
            // Step.
            Stubs.Devices.Platform(RuntimePlatform.OpenHarmony);
            var harmony = Ui("HarmonyBadge", parent.transform).AddComponent<UGUIPlatformOffsetUtil>();
            harmony.harmonyOffset = new Vector3(-20, 10, 0);
            Stubs.Player.Step();
            Assert.Equal((new Vector2(1, 0), new Vector2(-20, 10)), (((RectTransform)harmony.transform).anchorMin, ((RectTransform)harmony.transform).anchoredPosition));

            var popup = Ui("Popup");
            popup.SetActive(false);
            var anim = popup.AddComponent<ViewUIAnimation>();
            // Activation starts the scale at BeginScale. After 0.6 s, past the 0.5 s ScaleTime, it
            // has reached full size.
            anim.IsScaleAnimation = true;
            anim.ScaleTime = 0.5f;
            anim.BeginScale = Vector3.zero;
            popup.SetActive(true);
            Assert.Equal(Vector3.zero, popup.transform.localScale);
            Stubs.Player.Run(0.6f);
            Assert.Equal(Vector3.one, popup.transform.localScale);

            var group = Ui("Group");
            group.SetActive(false);
            var initializer = group.AddComponent<ViewGroupInitializerUtil>();
            var child = Ui("Child", group.transform).AddComponent<UIView>();
            var states = new List<bool>();
            child.onStateChange.AddListener(states.Add);
            // Set fills the initializer's list and canvas group while it is inactive.
            Set(initializer, "viewsToInitialize", new List<UIView> { child });
            Set(initializer, "canvasGroup", group.AddComponent<CanvasGroup>());
            group.SetActive(true);
            // Init initialises the listed child, which raises its shown state once.
            initializer.Init();
            Assert.Equal(new[] { true }, states);
            initializer.Show(true);
            // 0.4 s is enough for the fade-in to finish and the group to become interactable.
            Stubs.Player.Run(0.4f);
            Assert.True(group.GetComponent<CanvasGroup>().interactable);
            initializer.Show(false);
            Stubs.Player.Run(0.4f);
            Assert.Equal(0f, group.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void SliderHelpersShowValuesAndIgnoreGamepadMoves()
        {
            var go = Ui("Slider");
            var slider = go.AddComponent<Slider>();
            // The slider holds hours from 0 to 24.
            slider.maxValue = 24;
            var display = go.AddComponent<SliderValueDisplayUtil>();
            display.valueText = Label("Value", go.transform);
            var times = new List<string>();
            display.SliderxChangedToTimerEvent = new UnityEngine.Events.UnityEvent<string>();
            display.SliderxChangedToTimerEvent.AddListener(times.Add);
            var valid = new List<float>();
            slider.AddUGUIGamepadFilterListener(valid.Add);
            Stubs.Player.Step();

            Stubs.Devices.Press(KeyCode.Mouse0);
            Stubs.Player.Step();
            // With the mouse held the change is accepted. The label shows two decimals and the
            // event gets hours:minutes, so 13.5 becomes 13:30.
            slider.value = 13.5f;
            Assert.Equal("13.50", display.valueText.text);
            Assert.Equal("13:30", times[0]);
            Stubs.Devices.Release(KeyCode.Mouse0);
            Stubs.Player.Step();
            // Without a pointer held, the change is treated as a gamepad move: it is reverted to
            // 13.5 and the filtered listener is not called.
            slider.value = 20f;
            Assert.Equal(13.5f, slider.value);
            Assert.Equal(new[] { 13.5f }, valid);
            // Negative hours keep the sign in front: -1.5 becomes -01:30.
            Assert.Equal("-01:30", SliderValueDisplayUtil.FormatHoursToTimeString(-1.5f));
        }

        [Fact]
        public void MenuButtonAndSceneExitLeaveTheScene()
        {
            // The menu scene is registered empty, while Main builds a MenuButton when it loads.
            Stubs.Scenes.Register("SchoolSceneMenu", () => { });
            Stubs.Scenes.Register("Main", () => new GameObject("Menu").AddComponent<MenuButton>());
            var exit = new GameObject("Exit").AddComponent<SceneExit>();
            Stubs.Player.Step();
            // Escape with a SceneExit present loads SchoolSceneMenu.
            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.Equal("SchoolSceneMenu", SceneManager.GetActiveScene().name);

            var menu = new GameObject("Menu").AddComponent<MenuButton>();
            menu.SceneName = "Main";
            menu.ButtonClick();
            Stubs.Player.Step();
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.False(Stubs.Player.QuitRequested);
            // In Main, holding Escape for two frames sets QuitRequested, the flag Application.Quit
            // sets in the stubs.
            Stubs.Devices.Press(KeyCode.Escape);
            Stubs.Player.Step(2);
            Assert.True(Stubs.Player.QuitRequested);
        }
    }
}
