/*
 * Checks the thermal HUD and the demo drone on the scene from BuildHud: telemetry texts, ranging
 * and mini-map markers, the infrared pass, zoom, camera tilt presets, compass and level,
 * recognition frames, and flight states. Input comes from Stubs.Devices and Stubs.UI, and
 * Stubs.Player advances time. Expected values come from the scene's geometry: the drone starts 0.2
 * m above ground whose top is at 0, and the target's near face is 9.5 m north.
 */
using System.Globalization;
using DroneUI.ThermalVision;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ThermalHud
{
    public class ThermalHudTests : HudTest
    {
        [Fact]
        public void TelemetryFollowsTheDemoFlight()
        {
            var h = BuildHud();
            Assert.True(h.Controller.IsInitialized);
            // The height above ground equals the drone's y of 0.2, because the ground top is at 0.
            Assert.Equal("AGL 0.2m", h.Text("Direction/AboveGroundLevelText"));

            Stubs.Devices.Tap(KeyCode.Q);
            Stubs.Player.Run(0.5f);
            // Half a second after Q, the drone is climbing at 1.8 m/s.
            Assert.Equal("V/S 1.8m/s", h.Text("Direction/VerticalSpeedText"));
            Stubs.Player.RunUntil(() => h.Drone.State == SimpleDroneController.FlightState.Flying, 3f);
            Stubs.Player.Step();
            // Takeoff ends at y 2.7, and MSL is that plus 18 m: 2.7 + 18 = 20.7.
            Assert.Equal("AGL 2.7m", h.Text("Direction/AboveGroundLevelText"));
            Assert.Equal("MSL 20.7m", h.Text("MeanSeaLevelText"));
            Assert.Equal("V/S 0.0m/s", h.Text("Direction/VerticalSpeedText"));

            Stubs.Devices.Press(KeyCode.D);
            Stubs.Player.Run(1f);
            // After holding D for 1 s the speed has reached its 4 m/s limit. After release it is
            // back to 0 within 1 s.
            Assert.Equal("H/S 4.0m/s", h.Text("Direction/HorizontalSpeedText"));
            Stubs.Devices.Release(KeyCode.D);
            Stubs.Player.Run(1f);
            Assert.Equal("H/S 0.0m/s", h.Text("Direction/HorizontalSpeedText"));
            float east = h.Drone.transform.position.x;
            // The drone moved only east, so the distance text is its x, shown with one decimal in
            // invariant culture.
            Assert.Equal("D " + east.ToString("0.0", CultureInfo.InvariantCulture) + "m", h.Text("Direction/DistanceText"));
            // 111320 m a degree of latitude; a degree of longitude shrinks by cos(24.8216°).
            double lon = 121.00999d + east / (111320d * System.Math.Cos(24.8216d * System.Math.PI / 180d));
            Assert.Equal("飞机 24.82160N " + lon.ToString("0.00000", CultureInfo.InvariantCulture) + "E", h.Text("DroneGPSText"));
            NoExceptions();
        }

        private static void Hold(KeyCode key, float seconds)
        {
            Stubs.Devices.Press(key);
            Stubs.Player.Run(seconds);
            Stubs.Devices.Release(key);
        }

        /// <summary>Turns the drone (and its camera) with the right mouse button held.</summary>
        private static void Yaw(float degrees)
        {
            Stubs.Devices.Press(KeyCode.Mouse1);
            // 0.25° of yaw per pixel, so a 90° turn is a 360 px mouse move.
            Stubs.Devices.MoveMouse(Input.mousePosition + new Vector3(degrees / 0.25f, 0, 0));
            Stubs.Player.Step();
            // The button is held for one frame with the moved mouse, then released and one more
            // frame is run.
            Stubs.Devices.Release(KeyCode.Mouse1);
            Stubs.Player.Step();
        }

        [Fact]
        public void RangingMeasuresTheTargetAtTheCentreAndMarksItOnTheMiniMap()
        {
            var h = BuildHud();
            Stubs.Player.Step();
            Assert.Equal("RNG --", h.Text("MeasurementPanel/RNGText"));
            Assert.False(h.TargetMarker.gameObject.activeSelf);

            Stubs.UI.Click(h.Get<Toggle>("TopMenuPanel/MeasurementToggle"));
            // Two frames pass after switching ranging on before the readings are checked.
            Stubs.Player.Step(2);
            Assert.True(h.Find("MeasurementPanel").gameObject.activeSelf);
            Assert.True(h.Find("Aim").gameObject.activeSelf);
            // The person's near face is 9.5 m ahead of the camera, 0.2 m above the world origin.
            Assert.Equal("RNG 9.5m", h.Text("MeasurementPanel/RNGText"));
            // The hit point is at y 0.2, plus the 18 m offset gives 18.2.
            Assert.Equal("MSL 18.2m", h.Text("MeasurementPanel/MSLText"));
            // Latitude adds the 9.5 m north as degrees at 111320 m per degree.
            Assert.Equal((24.8216d + 9.5d / 111320d).ToString("0.00000", CultureInfo.InvariantCulture) + "N", h.Text("MeasurementPanel/LatitudeText"));
            Assert.Equal("121.00999E", h.Text("MeasurementPanel/LongitudeText"));
            // The aim fill is full while the centre ray hits something.
            Assert.Equal(1f, h.Get<Image>("Aim/ProgressImage").fillAmount);
            Assert.True(h.TargetMarker.gameObject.activeSelf);
            // 200 px spans 36 m of the 18 m view radius.
            Assert.Equal(0f, h.TargetMarker.rectTransform.anchoredPosition.x, 3);
            // 9.5 / 36 × 200 ≈ 52.78 px north of the map centre, with x at 0 because the target is
            // straight ahead.
            Assert.Equal(9.5f / 36f * 200f, h.TargetMarker.rectTransform.anchoredPosition.y, 3);

            // Turned east the centre ray runs over the ground into the open.
            Yaw(90f);
            Assert.Equal("RNG --", h.Text("MeasurementPanel/RNGText"));
            Assert.Equal("--", h.Text("MeasurementPanel/LatitudeText"));
            Assert.Equal(0f, h.Get<Image>("Aim/ProgressImage").fillAmount);
            Assert.False(h.TargetMarker.gameObject.activeSelf);

            // Far targets are pinned to the map's edge, inside by half the marker.
            Yaw(-90f);
            h.Target.transform.position = new Vector3(0, 0.2f, 60);
            Stubs.Player.Step();
            // The target moved to z 60, so its near face is 60 − 0.5 = 59.5 m away.
            Assert.Equal("RNG 59.5m", h.Text("MeasurementPanel/RNGText"));
            Assert.Equal(90f, h.TargetMarker.rectTransform.anchoredPosition.y, 3);

            Stubs.UI.Click(h.Get<Toggle>("TopMenuPanel/MeasurementToggle"));
            Stubs.Player.Step();
            Assert.False(h.Find("Aim").gameObject.activeSelf);
            // Switching ranging off hides the aim and resets the text to the empty reading.
            Assert.Equal("RNG --", h.Text("MeasurementPanel/RNGText"));
            NoExceptions();
        }

        [Fact]
        public void InfraredToggleRunsTheThermalPassWithTheHudPalette()
        {
            var h = BuildHud();
            var feature = ScriptableObject.CreateInstance<ThermalVisionRendererFeature>();
            // The feature gets its material from the Hidden/ThermalVision shader, set into the
            // private field.
            var material = new Material(Shader.Find("Hidden/ThermalVision"));
            Set(feature, "thermalMaterial", material);
            Assert.False(ThermalVisionRendererFeature.RuntimeEnabled);
            // Render returns the passes queued for a camera, and there are none while
            // RuntimeEnabled is off.
            Assert.Empty(Stubs.RenderPipeline.Render(h.Camera, feature));

            // The palette is set before the toggle, because switching on copies it into the
            // material as _MaxColor and _ColdGain.
            Set(h.Controller, "thermalMaxColor", Color.magenta);
            Set(h.Controller, "thermalColdGain", 0.2f);
            var infrared = h.Get<Toggle>("LeftMenuPanel/InfraredToggle");
            Stubs.UI.Click(infrared);
            Assert.True(ThermalVisionRendererFeature.RuntimeEnabled);
            Assert.Single(Stubs.RenderPipeline.Render(h.Camera, feature));
            Assert.Equal(Color.magenta, material.GetColor("_MaxColor"));
            Assert.Equal(0.2f, material.GetFloat("_ColdGain"));
            // The mini-map camera is marked excluded and keeps its plain image.
            Assert.NotNull(h.Controller.MiniMapCamera);
            Assert.Empty(Stubs.RenderPipeline.Render(h.Controller.MiniMapCamera, feature));

            Stubs.UI.Click(infrared);
            Assert.False(ThermalVisionRendererFeature.RuntimeEnabled);
            // Switching infrared off again clears the global flag, and the main camera gets no
            // pass.
            Assert.Empty(Stubs.RenderPipeline.Render(h.Camera, feature));

            // The demo toggle starts off and drives the same switch with its label.
            var demo = Ui("ThermalDemo");
            // The demo object is built inactive, so Configure runs before the component's enable
            // callbacks. Its toggle is set on first to show that enabling forces it off.
            demo.SetActive(false);
            var toggle = Ui("Toggle", demo.transform).AddComponent<Toggle>();
            toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
            toggle.isOn = true;
            var label = Ui("State", demo.transform).AddComponent<Text>();
            demo.AddComponent<ThermalVisionDemoToggle>().Configure(toggle, label);
            demo.SetActive(true);
            Assert.False(toggle.isOn);
            Assert.Equal("OFF", label.text);
            Stubs.UI.Click(toggle);
            Assert.Equal("ON", label.text);
            Assert.Single(Stubs.RenderPipeline.Render(h.Camera, feature));
            // Destroy takes effect at the end of the frame, so a step is needed before the flag is
            // seen cleared.
            Object.Destroy(demo);
            Stubs.Player.Step();
            Assert.False(ThermalVisionRendererFeature.RuntimeEnabled);
            NoExceptions();
        }

        [Fact]
        public void ZoomEasesTheFieldOfViewByWheelButtonsAndHold()
        {
            var h = BuildHud();
            // The camera starts at a 60° field of view.
            Assert.Equal(60f, h.Camera.fieldOfView);
            Stubs.Devices.Scroll(new Vector2(0, 1));
            Stubs.Player.Step();
            // One wheel notch lowers the target by 5°. The camera eases toward it, so after one
            // frame it is between 55 and 60.
            Assert.Equal(55f, h.Controller.TargetFieldOfView);
            Assert.True(h.Camera.fieldOfView < 60f && h.Camera.fieldOfView > 55f);
            Stubs.Player.Run(0.5f);
            Assert.Equal(55f, h.Camera.fieldOfView, 2);
            Assert.Equal("1.1X\n变焦", h.Text("Zoom/ZoomText"));

            // The zoom button opens the +/- panel; a tap steps once, holding repeats after the delay.
            var panel = h.Find("ZoomButtonPanel").gameObject;
            Assert.False(panel.activeSelf);
            Stubs.UI.Click(h.Get<Button>("Zoom"));
            Assert.True(panel.activeSelf);
            var zoomIn = h.Get<Button>("ZoomButtonPanel/ZoomInButton");
            Stubs.UI.Click(zoomIn);
            // A click on zoom-in is one 5° step, from 55 to 50.
            Assert.Equal(50f, h.Controller.TargetFieldOfView);
            var at = Stubs.UI.ScreenPoint(zoomIn.gameObject);
            Stubs.Devices.Touches(new Touch { fingerId = 3, position = at, phase = TouchPhase.Began });
            Stubs.Player.Step();
            Stubs.Devices.Touches(new Touch { fingerId = 3, position = at, phase = TouchPhase.Stationary });
            Stubs.Player.Run(0.4f);
            // Holding for 0.4 s after the first frame adds no step. By 0.7 s it has repeated twice
            // to 40, and by 1.7 s the target is 15.
            Assert.Equal(50f, h.Controller.TargetFieldOfView);
            Stubs.Player.Run(0.3f);
            Assert.Equal(40f, h.Controller.TargetFieldOfView);
            Stubs.Player.Run(1f);
            Assert.Equal(15f, h.Controller.TargetFieldOfView);
            Stubs.Devices.Touches(new Touch { fingerId = 3, position = at, phase = TouchPhase.Ended });
            // The Ended phase is delivered for one frame, then touches are cleared.
            Stubs.Player.Step();
            Stubs.Devices.Touches();
            Stubs.UI.Click(h.Get<Button>("ZoomButtonPanel/ZoomOutButton"));
            Assert.Equal(20f, h.Controller.TargetFieldOfView);
            Stubs.Devices.Scroll(new Vector2(0, -20));
            Stubs.Player.Run(0.5f);
            // Twenty notches out would add 100° to 20, but the view settles at 60, so 60 is the
            // upper limit.
            Assert.Equal(60f, h.Camera.fieldOfView, 1);
            Assert.Equal("1.0X\n变焦", h.Text("Zoom/ZoomText"));

            // The zoom toggle turns it all off and closes the panel.
            Stubs.UI.Click(h.Get<Toggle>("LeftMenuPanel/ZoomToggle"));
            Assert.False(panel.activeSelf);
            Stubs.Devices.Scroll(new Vector2(0, 1));
            Stubs.Player.Step();
            Stubs.UI.Click(h.Get<Button>("Zoom"));
            Assert.False(panel.activeSelf);
            // With the zoom toggle off, the wheel and the Zoom button change nothing and the
            // target stays at 60.
            Assert.Equal(60f, h.Controller.TargetFieldOfView);
            NoExceptions();
        }

        [Fact]
        public void CameraTiltPresetsAndArrowKeysPitchTheDroneCamera()
        {
            var h = BuildHud();
            Stubs.Player.Step();
            // The label starts at 0.0° before any preset is chosen.
            Assert.Equal("0.0°", h.Text("CameraAngleButton/CameraAngleText"));
            var panel = h.Find("CameraAngleButtonPanel").gameObject;
            Stubs.UI.Click(h.Get<Button>("CameraAngleButton"));
            Assert.True(panel.activeSelf);
            Stubs.UI.Click(h.Get<Button>("CameraAngleButtonPanel/CameraAngle90Button"));
            // Choosing a preset closes the panel. The pitch eases to 90° within 1 s and the label
            // shows it negated, as −90.0°.
            Assert.False(panel.activeSelf);
            Stubs.Player.Run(1f);
            Assert.Equal(90f, h.Drone.CameraPitchDegrees, 2);
            Assert.Equal("-90.0°", h.Text("CameraAngleButton/CameraAngleText"));
            // The chosen preset's text gets the highlight colour and the others stay white.
            Assert.Equal(new Color(0.10f, 0.82f, 1f, 1f), h.Get<Text>("CameraAngleButtonPanel/CameraAngle90Button/CameraAngleText").color);
            Assert.Equal(Color.white, h.Get<Text>("CameraAngleButtonPanel/CameraAngle0Button/CameraAngleText").color);

            // Up steps to the next smaller preset and stays at 0; down steps to the next larger one.
            foreach (var (key, shown) in new[] { (KeyCode.UpArrow, "-45.0°"), (KeyCode.UpArrow, "0.0°"), (KeyCode.UpArrow, "0.0°"), (KeyCode.DownArrow, "-45.0°") })
            {
                Stubs.Devices.Tap(key);
                Stubs.Player.Run(1f);
                Assert.Equal(shown, h.Text("CameraAngleButton/CameraAngleText"));
            }
            NoExceptions();
        }

        [Fact]
        public void CompassLevelAndMiniMapFollowTheDrone()
        {
            var h = BuildHud();
            Stubs.UI.Click(h.Get<Toggle>("TopMenuPanel/CompassToggle"));
            Assert.True(h.Find("CompassPanel").gameObject.activeSelf);
            Stubs.Player.Step();
            Assert.Equal("北 0", h.Text("CompassPanel/N"));
            // Facing north, the left tick shows 5° left of 0, wrapped to 355.
            Assert.Equal("355°", h.Text("CompassPanel/LeftAngleText"));

            Yaw(90f);
            Stubs.Player.Run(1f);
            Assert.Equal("东 90", h.Text("CompassPanel/N"));
            Assert.Equal("90°", h.Text("CompassPanel/Text"));
            Assert.Equal("95°", h.Text("CompassPanel/RightAngleText"));
            // The map background and the drone marker both turn by the 90° heading.
            Assert.Equal(90f, h.Find("Direction/Map/BGImage").localEulerAngles.z, 1);
            Assert.Equal(90f, h.DroneMarker.rectTransform.localEulerAngles.z, 1);

            // The level mask turns against the roll.
            Stubs.Devices.Press(KeyCode.Z);
            Stubs.Player.Run(1f);
            // Holding Z rolls to 25°, and the mask shows −25 wrapped, as 335.
            Assert.Equal(25f, h.Drone.RollDegrees, 2);
            Assert.Equal(360f - 25f, h.Find("Direction/Map/LevelMaskImage").localEulerAngles.z, 1);
            Stubs.Devices.Release(KeyCode.Z);

            // The mini-map camera looks straight down from 40 m above the drone, onto the map's texture.
            Stubs.Devices.Tap(KeyCode.Q);
            Stubs.Player.Run(2f);
            var map = h.Controller.MiniMapCamera;
            Assert.Same(h.MiniMap.texture, map.targetTexture);
            Assert.True(map.orthographic);
            // Unity's Vector3 == compares approximately, so tiny float drift still passes.
            Assert.True(map.transform.position == h.Drone.transform.position + new Vector3(0, 40, 0));
            Assert.True(map.transform.forward == Vector3.down);
            // The far clip is 80 m plus the drone's 2.7 m height after takeoff.
            Assert.Equal(80f + 2.7f, map.farClipPlane, 3);
            NoExceptions();
        }

        [Fact]
        public void RecognitionFramesVisibleTargetsAndNotHiddenOnes()
        {
            var h = BuildHud();
            Stubs.Player.Step();
            // The frame object does not exist until recognition is switched on.
            Assert.Null(h.Find("RecognitionOverlay/RecognitionFrame - Person"));
            Stubs.UI.Click(h.Get<Toggle>("TopMenuPanel/RecognizeToggle"));
            Stubs.Player.Step();
            var frame = (RectTransform)h.Find("RecognitionOverlay/RecognitionFrame - Person");
            Assert.True(frame.gameObject.activeSelf);
            // The person's near face, 1 m by 2 m at 9.5 m, seen at 60° on 1920x1080, plus 6 px each side.
            float pixelsPerMetre = 540f / (9.5f * Mathf.Tan(30f * Mathf.Deg2Rad));
            Assert.Equal(pixelsPerMetre + 12f, frame.sizeDelta.x, 1);
            // 540 / (9.5 × tan 30°) ≈ 98.45 px per metre, so the frame is ≈ 110.45 px wide and ≈
            // 208.9 px tall.
            Assert.Equal(2f * pixelsPerMetre + 12f, frame.sizeDelta.y, 1);
            // Centred ahead of the camera, so centred on the screen.
            Assert.Equal(0f, frame.anchoredPosition.x, 2);
            Assert.Equal(0f, frame.anchoredPosition.y, 2);

            var wall = Box("Wall", new Vector3(0, 0.2f, 5), new Vector3(10, 10, 0.5f));
            Stubs.Player.Step();
            // A wall between camera and target at z 5 hides the frame on the next frame.
            Assert.False(frame.gameObject.activeSelf);
            Object.Destroy(wall);
            // Destroy takes effect at the end of the frame, so two steps pass before the frame
            // shows again.
            Stubs.Player.Step(2);
            Assert.True(frame.gameObject.activeSelf);

            Stubs.UI.Click(h.Get<Toggle>("TopMenuPanel/RecognizeToggle"));
            Stubs.Player.Step();
            // Switching recognition off hides the frame.
            Assert.False(frame.gameObject.activeSelf);
            NoExceptions();
        }

        [Fact]
        public void DemoDroneTakesOffFliesClimbsLooksRollsAndLands()
        {
            var h = BuildHud();
            var drone = h.Drone.transform;
            Hold(KeyCode.W, 0.5f);
            // W does nothing before takeoff.
            Assert.Equal(0f, drone.position.z);

            Stubs.Devices.Tap(KeyCode.Q);
            // Q changes the state at once, and Flying follows within 2 s at y 2.7.
            Assert.Equal(SimpleDroneController.FlightState.TakingOff, h.Drone.State);
            Stubs.Player.Run(2f);
            Assert.Equal(SimpleDroneController.FlightState.Flying, h.Drone.State);
            Assert.Equal(2.7f, drone.position.y, 4);

            Hold(KeyCode.W, 1f);
            Stubs.Player.Run(1f);
            // 0.4 s to reach 4 m/s and 0.4 s to stop: 0.8 + 0.6×4 + 0.8 m.
            Assert.Equal(4f, drone.position.z, 1);
            Hold(KeyCode.Space, 1f);
            // Space for 1 s climbs at 1.8 m/s: 2.7 + 1.8 = 4.5.
            Assert.Equal(4.5f, drone.position.y, 1);
            Hold(KeyCode.LeftControl, 0.5f);
            // Left Control for 0.5 s descends 0.9 m: 4.5 − 0.9 = 3.6.
            Assert.Equal(3.6f, drone.position.y, 1);

            // Right mouse looks around: the drone turns east and A now strafes north.
            Yaw(90f);
            Assert.Equal(90f, drone.eulerAngles.y, 2);
            Hold(KeyCode.A, 1f);
            Stubs.Player.Run(1f);
            // The same 1 s press and 1 s coast as W covers another 4 m, now north: z goes from 4
            // to 8 while x stays 0.
            Assert.Equal(8f, drone.position.z, 1);
            Assert.Equal(0f, drone.position.x, 2);
            Stubs.Devices.Press(KeyCode.C);
            Stubs.Player.Run(1f);
            // C rolls the other way from Z, to −25°, and the roll returns to 0 within 1 s of
            // release.
            Assert.Equal(-25f, h.Drone.RollDegrees, 2);
            Stubs.Devices.Release(KeyCode.C);
            Stubs.Player.Run(1f);
            Assert.Equal(0f, h.Drone.RollDegrees);

            Stubs.Devices.Tap(KeyCode.E);
            Assert.Equal(SimpleDroneController.FlightState.Landing, h.Drone.State);
            Stubs.Devices.Press(KeyCode.D);
            Stubs.Player.Run(3f);
            Assert.Equal(SimpleDroneController.FlightState.Landed, h.Drone.State);
            Assert.Equal(0.2f, drone.position.y, 4);
            // During landing, holding D does not move the drone sideways, and it settles back at y
            // 0.2.
            Assert.Equal(0f, drone.position.x, 2);
            NoExceptions();
        }
    }
}
