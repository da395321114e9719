/*
 * Plays full versus matches from the setup screen in a built soccer scene. The first test checks
 * the generated lineup, the team markings, and that the player flies the chosen slot by gamepad
 * while the camera follows. The second runs the clock through a pause to the end and reads the
 * result table. The third checks restart and the reset key. TeamColor reads the colour stored in a
 * renderer's property block, and the Agents extension joins the six role lists, blue before red.
 */
using System.Collections.Generic;
using System.Linq;
using Drone;
using DroneSoccerAI;
using LeafDronePhysics;
using Tests.Flight;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Toolkit = Stubs.Toolkit;

namespace Tests.Soccer
{
    public class VersusTests : SoccerTest
    {
        /// <summary>
        /// Reads the stored values of the stub property block through the base Get helper and
        /// returns _BaseColor, or null when the block holds none.
        /// </summary>
        private static Color? TeamColor(Renderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return Get<Dictionary<string, object>>(block, "values").TryGetValue("_BaseColor", out var c) ? (Color?)c : null;
        }

        [Fact]
        public void TheLineupIsGeneratedAndThePlayerFliesTheirSlotThroughTheCamera()
        {
            // A pad and saved bindings give the player drone input; the pad's control 1 is moved
            // below as throttle.
            var pad = FlightScene.AttachPad();
            FlightScene.SaveBindings();
            var s = Build();
            Stubs.Player.Step();
            Click(s, "lineup-five");
            Click(s, "team-red");
            Click(s, "slot-2");
            Assert.True(Click(s, "start-match"));

            // Five a side makes 10 drones, all under TeamsRoot; one of them is human, which leaves
            // 9 under AI.
            Assert.Equal(10, s.Versus.TotalAgentCount);
            Assert.Equal(10, s.TeamsRoot.childCount);
            Assert.Equal(9, s.Versus.AIControlledAgentCount);
            var player = s.Versus.PlayerAgent;
            // On red, slot-2 is the second red center, index 1 of RedCenters.
            Assert.Equal("Red Center 2", player.gameObject.name);
            Assert.Same(player, s.Versus.RedCenters[1]);
            Assert.True(player.IsHumanControlled);
            // The human drone has no navigation; its input controller is enabled and its flight
            // physics is armed.
            Assert.Null(player.Navigation);
            Assert.True(player.GetComponent<DroneInputController>().enabled);
            Assert.True(player.GetComponent<YeDronePhysics>().armed);
            Assert.Equal(0f, Vector3.Angle(player.transform.forward, Vector3.back), 1); // toward blue's goal
            var camera = Camera.main.GetComponent<DroneSoccerThirdPersonCamera>();
            Assert.Same(player.transform, camera.Target);

            var ai = s.TeamsRoot.GetComponentsInChildren<DroneSoccerAgent>().Where(a => a != player).ToArray();
            Assert.Equal(9, ai.Length);
            Assert.All(ai, a => Assert.True(a.Navigation != null && !a.IsHumanControlled));
            Assert.Equal(new[] { "Blue Strike 1", "Blue Center 1", "Blue Center 2", "Blue Defender 1", "Blue Defender 2" },
                s.Versus.BlueStrikes.Concat(s.Versus.BlueCenters).Concat(s.Versus.BlueDefenders).Select(a => a.gameObject.name));
            foreach (var a in ai)
            {
                var blue = a.Team == DroneSoccerTeam.Blue;
                // Only the shell gets a team colour in its property block, the back keeps none,
                // and the ribbon is active only on strikers.
                Assert.Equal(blue ? new Color(0.08f, 0.28f, 1f, 1f) : new Color(0.9f, 0.08f, 0.06f, 1f), TeamColor(a.transform.Find("Shell").GetComponent<Renderer>()));
                Assert.Null(TeamColor(a.transform.Find("Back").GetComponent<Renderer>()));
                Assert.Equal(a.Role == DroneSoccerRole.Strike, a.transform.Find("Back/ribbon").gameObject.activeSelf);
            }

            // After half a second, throttle is held for 1.5 s to lift the player above 1.5 m.
            Stubs.Player.Run(0.5f);
            Stubs.Devices.MoveControl(pad, 1, 1f); // throttle up
            Stubs.Player.Run(1.5f);
            Assert.True(player.transform.position.y > 1.5f, "climbed to " + player.transform.position.y);
            Assert.Equal(DroneSoccerAgentStateId.PlayerControlled, player.State);
            Stubs.Devices.MoveControl(pad, 1, 0f);
            // After throttle is released, the camera gets 2 s to settle within 0.2 of the player's
            // position plus its offset.
            Stubs.Player.Run(2f);
            Assert.InRange(Vector3.Distance(camera.transform.position, player.transform.position + camera.WorldPositionOffset), 0f, 0.2f);
            NoExceptions();
        }

        [Fact]
        public void TheClockRunsDownHoldsWhilePausedAndEndsWithTheResultTable()
        {
            var s = Build();
            Stubs.Player.Step();
            // With 20 s typed, 5 s of play leaves about 15 s.
            Toolkit.Type(s.Setup.DurationInput, "20");
            Assert.True(Click(s, "start-match"));
            Stubs.Player.Run(5f);
            Assert.InRange(s.Versus.RemainingSeconds, 14.9f, 15.1f);

            // While paused, neither 2 s of frames nor a direct Tick of 3 s lowers the clock; after
            // release, 5 s more takes it to about 10 s.
            TimeScaleManager.Instance.RequestPause();
            Stubs.Player.Run(2f);
            s.Versus.Tick(3f);
            Assert.InRange(s.Versus.RemainingSeconds, 14.9f, 15.1f);
            TimeScaleManager.Instance.ReleasePause();
            Stubs.Player.Run(5f);
            Assert.InRange(s.Versus.RemainingSeconds, 9.9f, 10.1f);

            // About 10 s remain, so the match must finish within the 11 s limit and the clock
            // stops at 0.
            Assert.True(Stubs.Player.RunUntil(() => s.Versus.IsMatchFinished, 11f));
            Assert.Equal(0f, s.Versus.RemainingSeconds);
            Assert.Equal(DroneSoccerMatchPhase.Disabled, s.Versus.BlueAttackMatch.Phase);
            Assert.Equal(DroneSoccerMatchPhase.Disabled, s.Versus.RedAttackMatch.Phase);
            Stubs.Player.Step();
            var root = s.Setup.Document.rootVisualElement;
            Assert.True(s.Setup.IsResultVisible);
            Assert.True(Toolkit.IsShown(root.Q("result-panel")));
            Assert.False(Toolkit.IsShown(root.Q("setup-shell")));
            // The generated count drops to 0 at once, but TeamsRoot empties only after another
            // step, since Unity destroys objects at the end of the frame.
            Assert.False(s.ScoreboardRoot.activeSelf);
            Assert.Equal(0, s.Versus.GeneratedAgentCount);
            Stubs.Player.Step();
            Assert.Equal(0, s.TeamsRoot.childCount);

            // The idle player leaves the red strike to score.
            int red = s.Versus.RedScore;
            // Blue's idle player lets the red strike score, so red leads and blue stays at 0.
            Assert.True(red > 0 && s.Versus.BlueScore == 0, "red scored " + red);
            string Text(string name) => root.Q<Label>(name).text;
            Assert.Equal("红方获胜", Text("result-outcome"));
            // The final score reads blue : red, with both numbers padded to two digits.
            Assert.Equal("00 : " + red.ToString("00"), Text("result-final-score"));
            Assert.Equal(red.ToString("00"), Text("result-red-goals"));
            Assert.Equal("总进球  " + red.ToString("00"), Text("result-total-goals"));
            Assert.Equal("防守成功数  00 : 00", Text("result-defense-stops"));
            string Row(VisualElement row) => string.Join("|", Toolkit.Children(row).Select(c => ((Label)c).text));
            // Blue rows put the label first and red rows put it last; blue's first row is the
            // player.
            Assert.Equal(new[] { "玩家 · 前锋|00|00", "AI · 清道夫|00|00", "AI · 守门员|00|00" }, Toolkit.Children(root.Q("result-blue-rows")).Select(Row));
            Assert.Equal(new[] { $"{red:00}|{red:00}|AI · 前锋", "00|00|AI · 清道夫", "00|00|AI · 守门员" }, Toolkit.Children(root.Q("result-red-rows")).Select(Row));

            // Back returns to the setup screen, and one more second of play shows no match
            // starting on its own.
            Assert.True(Toolkit.Click(root.Q<Button>("result-back-button")));
            Assert.True(s.Setup.IsSetupVisible && !s.Setup.IsResultVisible);
            Assert.True(Toolkit.IsShown(root.Q("setup-shell")));
            Stubs.Player.Run(1f);
            Assert.True(s.Setup.IsSetupVisible);
            NoExceptions();
        }

        [Fact]
        public void ARestartStartsTheMatchAgainAndTheResetKeyPutsThePlayerBack()
        {
            FlightScene.AttachPad();
            FlightScene.SaveBindings();
            var s = Build();
            Stubs.Player.Step();
            GameManager.onRestart?.Invoke(); // no match yet: the setup screen stays
            Assert.False(s.Versus.IsMatchRunning);
            Assert.True(s.Setup.IsSetupVisible);
            Assert.True(Click(s, "start-match"));
            Stubs.Player.Run(3f);

            var player = s.Versus.PlayerAgent;
            var body = player.GetComponent<Rigidbody>();
            // The player is moved, turned and given speed so the reset key has something to undo.
            body.position = player.transform.position = new Vector3(3, 4, 5);
            player.transform.rotation = body.rotation = Quaternion.Euler(30, 90, 0);
            body.velocity = new Vector3(2, 1, 0);
            Stubs.Devices.Tap(KeyCode.R);
            Assert.Equal(new Vector3(0, 0.35f, -2), player.transform.position); // on the ground below its spawn
            // The reset also levels the drone and nearly stops it.
            Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, player.transform.rotation), 1);
            Assert.True(body.velocity.magnitude < 0.5f);

            // The agents and the clock are captured before the restart so the test can check that
            // both are replaced.
            var before = s.Versus.Agents().ToArray();
            float remaining = s.Versus.RemainingSeconds;
            GameManager.onRestart?.Invoke();
            Assert.True(s.Versus.IsMatchRunning);
            Assert.Equal(s.Config.roundDuration, s.Versus.RemainingSeconds);
            Assert.True(remaining < s.Config.roundDuration);
            Assert.Equal(0, s.Versus.BlueScore + s.Versus.RedScore);
            // The default three-a-side lineup gives 6 new drones, including a new player.
            Assert.Equal(6, s.Versus.GeneratedAgentCount);
            Assert.NotSame(player, s.Versus.PlayerAgent);
            Stubs.Player.Step();
            // The old drones compare equal to null after a frame, because Unity's equality treats
            // destroyed objects as null.
            Assert.All(before, a => Assert.True(a == null));
            Assert.False(s.Setup.IsSetupVisible);
            Assert.True(s.ScoreboardRoot.activeSelf);
            Assert.Same(s.Versus.PlayerAgent.transform, Camera.main.GetComponent<DroneSoccerThirdPersonCamera>().Target);
            NoExceptions();
        }
    }

    internal static class VersusExtensions
    {
        /// <summary>
        /// Blue strikes, centers and defenders come first, then red in the same role order.
        /// </summary>
        public static IEnumerable<DroneSoccerAgent> Agents(this DroneSoccerVersusController versus) =>
            versus.BlueStrikes.Concat(versus.BlueCenters).Concat(versus.BlueDefenders)
                .Concat(versus.RedStrikes).Concat(versus.RedCenters).Concat(versus.RedDefenders);
    }
}
