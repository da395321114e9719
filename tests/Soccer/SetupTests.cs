/*
 * Drives the match setup screen of a built soccer scene through button clicks and typed input,
 * then checks what the screen shows. The first test reads the choices on a fresh start and changes
 * every one of them. It checks the labels derived from those choices and that a settings key now
 * exists in PlayerPrefs, then rebuilds after a player reset to see the choices restored. The
 * second test walks the duration field through invalid and valid entries and checks that only a
 * valid one starts the match, hides the setup and shows the scoreboard clock. Each test steps the
 * player once after Build before it reads the UI.
 */
using DroneSoccerAI;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Toolkit = Stubs.Toolkit;

namespace Tests.Soccer
{
    public class SetupTests : SoccerTest
    {
        /// <summary>
        /// Every query starts at the setup component's document root, so Setup must be non-null,
        /// which holds only for scenes built with withSetup true, Build's default.
        /// </summary>
        private static VisualElement Root(SoccerScene s) => s.Setup.Document.rootVisualElement;

        /// <summary>
        /// A button counts as chosen when it carries the is-selected class; Q finds it by element
        /// name under the root.
        /// </summary>
        private static bool Selected(SoccerScene s, string button) => Toolkit.HasClass(Root(s).Q(button), "is-selected");

        [Fact]
        public void EachChoiceIsSavedAndRestoredOnTheNextStart()
        {
            var s = Build();
            Stubs.Player.Step();
            Assert.True(Toolkit.IsShown(Root(s).Q("setup-shell")));
            Assert.False(Toolkit.IsShown(Root(s).Q("result-panel")));
            // SoccerScene builds the scoreboard root inactive, and nothing here has started a
            // match yet.
            Assert.False(s.ScoreboardRoot.activeSelf);
            // Nothing saved yet: the config asset's choices (easy, 3 v 3, 25 s, a custom length).
            Assert.True(Selected(s, "difficulty-easy") && Selected(s, "lineup-three") && Selected(s, "duration-custom"));
            Assert.Equal("25", s.Setup.DurationInput.value);
            // The position count follows the lineup: 3 here, and 5 once lineup-five is clicked
            // below.
            Assert.Equal(3, s.Setup.PlayerPositionCount);

            Assert.True(Click(s, "difficulty-hard"));
            Assert.True(Click(s, "team-red"));
            Assert.True(Click(s, "lineup-five"));
            Assert.True(Click(s, "duration-three"));
            Assert.Equal(5, s.Setup.PlayerPositionCount);
            Assert.Equal("自由人", Root(s).Q<Button>("slot-2").text);
            // On red with five positions, slot-4 is the slot that the rebuilt scene later reports
            // as the red defender with index 1.
            Assert.True(Click(s, "slot-4"));
            // The three-minute preset writes 180 seconds into the field and hides the custom
            // duration control, as the next assertion checks.
            Assert.Equal("180", s.Setup.DurationInput.value);
            Assert.True(Toolkit.HasClass(Root(s).Q("duration-control"), "is-hidden"));
            Assert.True(Toolkit.HasClass(Root(s).Q("setup-shell"), "team-red"));
            Assert.Equal("困难 · 5 对 5 · 红方 / 守门员", Root(s).Q<Label>("selection-summary").text);
            Assert.Equal("镇守本方球门，阻挡对方前锋攻入球门环。", Root(s).Q<Label>("role-description").text);
            // The choices are stored under the storage's default key as soon as they change,
            // before any match has started.
            Assert.True(PlayerPrefs.HasKey(DroneSoccerMatchSettingsStorage.DefaultKey));

            // A narrow window makes the screen compact.
            Stubs.Devices.Screen(600, 1200);
            Stubs.Player.Step();
            Assert.True(Toolkit.HasClass(Root(s).Q("match-setup-screen"), "is-compact"));

            // PlayerPrefs survive this reset, which is why the next Build restores the choices;
            // the compact class does not come back, so screen size is not part of what is
            // restored.
            Stubs.Player.Reset();
            s = Build();
            Stubs.Player.Step();
            Assert.True(Selected(s, "difficulty-hard") && Selected(s, "team-red") && Selected(s, "lineup-five"));
            Assert.True(Selected(s, "duration-three") && Selected(s, "slot-4"));
            Assert.False(Selected(s, "difficulty-easy") || Selected(s, "slot-0") || Selected(s, "duration-custom"));
            Assert.Equal("180", s.Setup.DurationInput.value);
            // The restored slot is the red defender with index 1, which is what slot-4 maps to on
            // red with five positions.
            Assert.Equal(new DroneSoccerPlayerSlot(DroneSoccerTeam.Red, DroneSoccerRole.Defender, 1), s.Setup.SelectedPlayerSlot);
            Assert.False(Toolkit.HasClass(Root(s).Q("match-setup-screen"), "is-compact"));
            NoExceptions();
        }

        [Fact]
        public void ABadDurationShowsItsErrorAndStartShowsTheScoreboard()
        {
            // Expected message for any duration outside 1 to 9999 whole seconds.
            const string Error = "比赛时长必须是 1～9999 的整数秒";
            var s = Build();
            Stubs.Player.Step();
            var field = s.Setup.DurationInput;
            var error = Root(s).Q<Label>("validation-error");

            Assert.True(Click(s, "duration-one"));
            Assert.True(Click(s, "duration-custom"));
            Assert.Equal("25", field.value); // the custom entry keeps what was typed for it
            // Choosing the custom duration moves keyboard focus into the field.
            Assert.Same(field, Toolkit.Focused);
            // 0 is one below the lower bound, so the error is set and its label gets is-visible.
            Assert.True(Toolkit.Type(field, "0"));
            Assert.Equal(Error, s.Setup.ErrorMessage);
            Assert.True(Toolkit.HasClass(error, "is-visible"));
            // Non-digit characters are dropped, so "ab" leaves an empty field, which is still
            // invalid.
            Assert.True(Toolkit.Type(field, "ab"));
            Assert.Equal("", field.value);
            Assert.Equal(Error, s.Setup.ErrorMessage);
            // 10000 is one past the upper bound of 9999.
            Assert.True(Toolkit.Type(field, "10000"));
            Assert.Equal(Error, s.Setup.ErrorMessage);
            // The click itself succeeds, but with an invalid duration nothing starts: setup stays
            // visible and the scoreboard stays hidden.
            Assert.True(Click(s, "start-match"));
            Assert.True(s.Setup.IsSetupVisible);
            Assert.False(s.Versus.IsMatchRunning);
            Assert.False(s.ScoreboardRoot.activeSelf);

            // Only the digits are kept, so "9x0" becomes 90, which is in range and clears the
            // error.
            Assert.True(Toolkit.Type(field, "9x0"));
            Assert.Equal("90", field.value);
            Assert.Equal("", s.Setup.ErrorMessage);
            Assert.False(Toolkit.HasClass(error, "is-visible"));
            int started = 0;
            // A fresh event with one counting listener makes started equal the number of starts
            // that got through.
            s.Setup.StartMatchEvent = new UnityEngine.Events.UnityEvent();
            s.Setup.StartMatchEvent.AddListener(() => started++);
            Assert.True(Click(s, "start-match"));
            Assert.Equal(1, started);
            Assert.False(s.Setup.IsSetupVisible);
            Assert.False(Toolkit.IsShown(Root(s).Q("setup-shell")));
            // Once the setup is hidden, the start button no longer takes clicks, so a second start
            // cannot fire.
            Assert.False(Click(s, "start-match"));
            Assert.True(s.Versus.IsMatchRunning);
            // The accepted duration is written into the config asset's roundDuration.
            Assert.Equal(90f, s.Config.roundDuration);
            Assert.True(s.ScoreboardRoot.activeSelf);
            // A sorting order of 32000 or more draws this canvas above canvases with a lower
            // order.
            Assert.True(s.ScoreboardRoot.GetComponent<Canvas>().sortingOrder >= 32000);
            Stubs.Player.Step();
            // After one frame the 90 seconds show as minutes and seconds, 01:30.
            Assert.Equal("01:30", s.TimeText.text);
            NoExceptions();
        }
    }
}
