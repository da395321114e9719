/*
 * Builds HUD parts on a canvas by hand and checks each one against the values it is fed. The pause
 * test checks the pause manager's counted requests against rigidbodies and event relays. The HUD
 * object stays inactive until every reference is set. Stepping the player lets the chart, FPS
 * counter and texture scroll update, and the UI stub drags the on-screen stick.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.Foundation;
using UnityEngine;
using UnityEngine.UI;
using XCharts.Runtime;
using Xunit;

namespace Tests.Flight
{
    public class HudAndPauseTests : FlightTest
    {
        [Fact]
        public void HudPartsFollowWhatTheyAreFed()
        {
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();
            var hud = Ui("Hud", canvas.transform);
            // Kept inactive while the references below are filled, then activated all at once.
            hud.SetActive(false);
            var line = hud.AddComponent<HorizontalLine>();
            line.content = Ui("Content", hud.transform).GetComponent<RectTransform>();
            line.canvasGroup = hud.AddComponent<CanvasGroup>();
            var fps = hud.AddComponent<FPSUtil>();
            fps.label = Ui("Fps", hud.transform).AddComponent<Text>();
            var stickGo = Ui("Stick", hud.transform);
            var stick = stickGo.AddComponent<Joystick>();
            stick.joystick = stickGo.AddComponent<Image>();
            stick.joystick.rectTransform.sizeDelta = new Vector2(200, 200);
            stick.joystickHandle = Ui("Handle", stickGo.transform).AddComponent<Image>();
            var xs = new List<float>();
            stick.onTouchX += xs.Add;
            var chart = hud.AddComponent<LineChart>();
            // Three series for the curve utility to fill.
            for (int i = 0; i < 3; i++) chart.AddSerie<Line>("rate " + i);
            var curves = hud.AddComponent<DroneInputLineChartUtils>();
            curves.lineChart = chart;
            var scroll = hud.AddComponent<UVScroll>();
            scroll.material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            scroll.speed = new Vector2(0.5f, 0);
            hud.SetActive(true);

            var drone = new GameObject("Drone").transform;
            drone.rotation = Quaternion.Euler(-10, 0, 30); // nose up 10°, rolled 30°
            line.UpdateRollAngle(drone.eulerAngles.z);
            line.UpdatePitchAngle(drone.eulerAngles.x, drone.up);
            // The content rotates with the drone's 30° roll.
            Assert.InRange(line.content.eulerAngles.z, 29.9f, 30.1f);
            // Here eulerAngles.x reads 350 for this nose-up pose, and the content ends up about
            // 33.3 below centre.
            Assert.InRange(line.content.anchoredPosition.y, -33.4f, -33.2f);
            drone.rotation = Quaternion.Euler(-10, 0, 180); // upside down the line moves the other way
            line.UpdatePitchAngle(drone.eulerAngles.x, drone.up);
            Assert.True(line.content.anchoredPosition.y > 0);
            line.Hide();
            // Hide sets the canvas group's alpha to zero.
            Assert.Equal(0f, line.canvasGroup.alpha);

            Stubs.Player.Step();
            Assert.Equal(201, chart.GetSerie(0).data.Count); // -100..100
            Assert.Equal(33090.0, chart.GetSerie(0).data[110].data[1], 3); // 10·9 + 10²·330
            // Setting entry 0 of input_P_E_List to (1, 0) makes the value at 10 equal 10·1 + 10²·0
            // = 10 once the chart refreshes within a quarter second.
            curves.input_P_E_List[0] = new Vector2(1, 0);
            Stubs.Player.Run(0.25f);
            Assert.Equal(10.0, chart.GetSerie(0).data[110].data[1], 3);

            Stubs.UI.Drag(stickGo, new Vector2(40, 0));
            Assert.Contains(0.5f, xs); // 40 of an 80 radius
            Assert.Equal(0f, xs[xs.Count - 1]); // released: back to the centre
            // With autoZero off the output keeps the last drag, so a 200-unit drag upward shows
            // the clamped vector and the handle stops at the 80 radius.
            stick.autoZero = false;
            Stubs.UI.Drag(stickGo, new Vector2(0, 200));
            Assert.Equal(new Vector2(0, 1), stick.OutputVector); // clamped to the unit circle
            Assert.Equal(new Vector2(0, 80), stick.joystickHandle.rectTransform.anchoredPosition);

            Stubs.Player.Run(1.1f);
            // Just over a second of steps lets FPSUtil write its count, expected to be 59 or 60.
            Assert.InRange(int.Parse(fps.label.text), 59, 60);
            // At 0.5 per second, the roughly 1.35 s stepped so far (one frame, 0.25 s, 1.1 s) puts
            // the x offset near 0.68.
            Assert.InRange(scroll.material.GetTextureOffset(Shader.PropertyToID("_BaseMap")).x, 0.6f, 0.7f);
            // 3725.5 s is 1 h, 2 min and 5.5 s.
            Assert.Equal("01:02:05.500", TimeUtil.ConvertTime(3725.5f));
            NoExceptions();
        }

        [Fact]
        public void PauseFreezesTheBodiesAndIsRelayed()
        {
            var manager = MonoSingleton<TimeScaleManager>.Instance;
            var free = new GameObject("Free");
            // Each object is built inactive and activated only once its components are added.
            free.SetActive(false);
            var freeBody = free.AddComponent<Rigidbody>();
            free.AddComponent<RigidbodyPauseUtil>();
            var parked = new GameObject("Parked");
            parked.SetActive(false);
            // This body is kinematic before any pause, so resuming must leave it kinematic rather
            // than clearing the flag.
            parked.AddComponent<Rigidbody>().isKinematic = true;
            parked.AddComponent<RigidbodyPauseUtil>();
            var relay = new GameObject("Relay");
            relay.SetActive(false);
            var events = relay.AddComponent<TimeScaleEventRelayUtil>();
            var paused = new List<bool>();
            var resumed = new List<bool>();
            events.OnPauseStateChanged.AddListener(paused.Add);
            events.OnPauseStateChangedReverse.AddListener(resumed.Add);
            free.SetActive(true);
            parked.SetActive(true);
            relay.SetActive(true);

            // Two named requests stack; time stops and the free body turns kinematic.
            manager.RequestPause("menu");
            manager.RequestPause("alert");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(freeBody.isKinematic);
            manager.ReleasePause();
            Assert.True(freeBody.isKinematic); // one request still holds
            manager.ReleasePause();
            Assert.False(freeBody.isKinematic);
            Assert.True(parked.GetComponent<Rigidbody>().isKinematic); // back to what it was
            Assert.Equal(1f, Time.timeScale);
            // The relays fire once per actual pause change, not once per request: the first gets
            // true then false, and the reversed one gets the negations.
            Assert.Equal(new[] { true, false }, paused);
            Assert.Equal(new[] { false, true }, resumed);

            // After the relay is destroyed and a frame passes, a new pause must add nothing to its
            // list.
            Object.Destroy(relay);
            Stubs.Player.Step();
            manager.RequestPause();
            Assert.Equal(2, paused.Count);
            // Ends the pause this test left open on the singleton manager.
            manager.ForceResumeAll();
            NoExceptions();
        }
    }
}
