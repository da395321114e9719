/*
 * The versus scene's scoreboard panel is checked, with its layout, fonts, frame mesh, Chinese
 * labels, and two-digit score and clock formatting. The third-person camera that follows the
 * player's drone is checked in the same scene. Each test types a match duration and clicks
 * start-match in the setup UI, then advances frames. The camera's offset depends on the role
 * chosen in the setup slots, and the camera is unbound and disabled when the result screen shows.
 */
using System.Linq;
using DroneSoccerAI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Soccer
{
    public class ScoreboardCameraTests : SoccerTest
    {
        [Fact]
        public void TheScoreboardShowsTwoDigitScoresAndTheClockOnItsFramedPanel()
        {
            var s = Build();
            Stubs.Player.Step();
            // A duration of 75 seconds should be shown as 01:15 on the clock.
            Stubs.Toolkit.Type(s.Setup.DurationInput, "75");
            Assert.True(Click(s, "start-match"));
            Stubs.Player.Step();
            Assert.Equal("00", s.BlueScoreText.text);
            Assert.Equal("00", s.RedScoreText.text);
            Assert.Equal("01:15", s.TimeText.text);

            var panel = (RectTransform)s.Scoreboard.transform;
            Assert.Equal(new Vector2(0, -18), panel.anchoredPosition);
            Assert.Equal(new Vector2(760, 112), panel.rect.size);
            // The panel's own Image is disabled; the framed look comes from the HudFrame child
            // graphic.
            Assert.False(panel.GetComponent<Image>().enabled);
            var frame = panel.GetChild(0);
            Assert.Equal("HudFrame", frame.name);
            // The frame graphic's type is found by name through reflection, and its non-public
            // OnPopulateMesh is invoked directly to count the vertices it builds.
            var graphic = (MaskableGraphic)frame.GetComponent(System.Type.GetType("DroneSoccerAI.DroneSoccerHudFrameGraphic, Assembly-CSharp"));
            var mesh = new VertexHelper();
            graphic.GetType().GetMethod("OnPopulateMesh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(graphic, new object[] { mesh });
            Assert.Equal(1 + 8 + 16, mesh.currentVertCount); // the cut-corner body and its border ring
            Assert.Equal(new[] { "蓝方", "剩余时间", "红方" }, new[] { "BlueTeamLabel", "TimeCaption", "RedTeamLabel" }.Select(n => panel.Find(n).GetComponent<Text>().text));
            var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            Assert.All(new[] { s.BlueScoreText, s.TimeText, s.RedScoreText }, t =>
            {
                Assert.Same(font, t.font);
                Assert.Equal(new Vector2(1.5f, -1.5f), t.GetComponent<Outline>().effectDistance);
            });
            Assert.Equal(54, s.BlueScoreText.fontSize);

            // The player, blue's strike, flies through red's goal.
            var player = s.Versus.PlayerAgent;
            Assert.True(Stubs.Player.RunUntil(() => s.BlueAttack.Phase == DroneSoccerMatchPhase.Playing, 2f));
            // The player starts as blue's strike, so one flight through red's goal gives blue its
            // first point.
            Fly(player, new Vector3(0, 2, 4), new Vector3(0, 2, 8));
            Assert.Equal(1, s.Versus.BlueScore);
            Stubs.Player.Step();
            Assert.Equal("01", s.BlueScoreText.text);
            Stubs.Player.Run(10f);
            Assert.InRange(s.Versus.RemainingSeconds, 63f, 64f);
            Assert.Equal("01:04", s.TimeText.text); // whole seconds rounded up
            Assert.Equal("07", DroneSoccerScoreboardUI.FormatScore(7));
            // 3724.2 seconds is 62 minutes and 4.2 seconds; the seconds round up to 05, and the
            // minutes are not split into hours.
            Assert.Equal("62:05", DroneSoccerScoreboardUI.FormatSeconds(3724.2f));
            NoExceptions();
        }

        [Fact]
        public void TheCameraFollowsTheBoundDroneFromBehindItsAttack()
        {
            var s = Build();
            Stubs.Player.Step();
            // A four-second match ends quickly enough for the result screen to appear within the
            // test.
            Stubs.Toolkit.Type(s.Setup.DurationInput, "4");
            Assert.True(Click(s, "start-match"));
            var player = s.Versus.PlayerAgent;
            var camera = Camera.main.GetComponent<DroneSoccerThirdPersonCamera>();
            Assert.Same(player.transform, camera.Target);
            Assert.Equal(new Vector3(0, 1.5f, -2.8f), camera.WorldPositionOffset); // blue attacks +z
            // When it binds, the camera starts exactly at the target's position plus the offset,
            // without easing.
            Assert.Equal(player.transform.position + camera.WorldPositionOffset, camera.transform.position);

            var body = player.GetComponent<Rigidbody>();
            body.position = player.transform.position = new Vector3(2, 3, 0);
            body.velocity = Vector3.zero;
            Stubs.Player.Run(0.05f);
            // After a sudden move the camera lags behind, then closes to within 0.2 in the next
            // second.
            Assert.True(Vector3.Distance(camera.transform.position, player.transform.position + camera.WorldPositionOffset) > 1f); // it eases after
            Stubs.Player.Run(1f);
            Assert.InRange(Vector3.Distance(camera.transform.position, player.transform.position + camera.WorldPositionOffset), 0f, 0.2f);
            // The camera looks at a point 0.6 above the drone, within two degrees.
            var focus = player.transform.position + Vector3.up * 0.6f - camera.transform.position;
            Assert.InRange(Vector3.Angle(camera.transform.forward, focus), 0f, 2f);

            Assert.True(Stubs.Player.RunUntil(() => s.Setup.IsResultVisible, 5f));
            Assert.Null(camera.Target);
            Assert.False(camera.enabled);

            // A defender is watched from farther back and higher.
            Assert.True(Stubs.Toolkit.Click(UnityEngine.UIElements.UQueryExtensions.Q<UnityEngine.UIElements.Button>(s.Setup.Document.rootVisualElement, "result-back-button")));
            // slot-1 selects the defender role for the next match.
            Assert.True(Click(s, "slot-1"));
            Assert.True(Click(s, "start-match"));
            Assert.Same(s.Versus.PlayerAgent.transform, camera.Target);
            Assert.True(camera.enabled);
            Assert.Equal(new Vector3(0, 2.2f, -4.2f), camera.WorldPositionOffset);
            // The defender starts at its guard point, pushed back from the guard distance by
            // DefenderGuardDepthMultiplier, and the camera snaps to that point plus the wider
            // offset.
            var guard = s.BlueGoal.position - s.BlueGoal.forward * (s.Config.guardDistance * s.Config.DefenderGuardDepthMultiplier);
            Assert.Equal(guard, s.Versus.PlayerAgent.transform.position);
            Assert.Equal(guard + camera.WorldPositionOffset, camera.transform.position);
            NoExceptions();
        }
    }
}
