/*
 * Checks the viewer's rules on a rig from Build: which camera it takes over and which screen UI it
 * hides, how a failed entry into VR restores the screen, how image adjustments are clamped and
 * saved, how the overlay fits the safe area, how head tracking copes with turns, bad samples and
 * external poses, and when controller sticks count. Each test sets device stubs first, then steps
 * the player so the components' first frames run before VR is entered.
 */
using System;
using PortableVR;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Tests.VR
{
    public class ViewerRuleTests : ViewerTest
    {
        [Fact]
        public void TheRigBindsTheCameraInUseAndHidesTheListedScreenUiButNotTheOverlay()
        {
            Stubs.Devices.Screen(2400, 1080);
            var v = Build();
            // The mode button is off and the overlay is put on the hidden list, yet the overlay
            // must still show in VR.
            Set(v.Rig, "allowModeSwitchUI", false);
            Set(v.Rig, "screenElements", new Behaviour[] { v.Hud, v.Overlay });
            Stubs.Player.Step();
            // Outside VR without a mode button the overlay is away and the game keeps its input.
            Assert.False(v.Overlay.gameObject.activeSelf);
            Assert.True(v.GameEvents.enabled);

            // The drone spawned later brings the camera in use.
            v.Source.gameObject.tag = "Untagged";
            var drone = new GameObject("SpawnedDrone").AddComponent<Camera>();
            drone.gameObject.tag = "MainCamera";
            var data = drone.gameObject.AddComponent<UniversalAdditionalCameraData>();
            data.renderType = CameraRenderType.Overlay;
            data.renderPostProcessing = true;
            data.antialiasing = AntialiasingMode.TemporalAntiAliasing;
            v.Rig.EnterVR();
            Stubs.Player.Step();
            Assert.False(drone.enabled);
            // Each eye renders as a base camera with the drone camera's settings, TAA swapped for SMAA.
            var eye = v.Left.GetComponent<UniversalAdditionalCameraData>();
            Assert.Equal(CameraRenderType.Base, eye.renderType);
            Assert.True(eye.renderPostProcessing);
            Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, eye.antialiasing);
            Assert.Same(drone.transform, eye.volumeTrigger);
            // The camera assigned in Build stays enabled; only the camera in use is switched off.
            Assert.True(v.Source.enabled);
            Assert.False(v.Hud.enabled);
            Assert.True(v.Overlay.enabled && v.Overlay.gameObject.activeSelf);
            Assert.False(v.GameEvents.enabled);
            Assert.True(v.OverlayEvents.isActiveAndEnabled);
            // Another script turning the camera back on only lasts until the display's next frame.
            drone.enabled = true;
            Stubs.Player.Step();
            Assert.False(drone.enabled);
            // The test expects reconfiguring the display to throw while VR is running.
            Assert.Throws<InvalidOperationException>(() => v.Display.Configure(v.Source, null));

            // Leaving VR hands everything back: drone camera and HUD on, overlay away, game input
            // restored.
            v.Rig.ToggleVRMode();
            Stubs.Player.Step();
            Assert.True(drone.enabled && v.Hud.enabled);
            Assert.False(v.Overlay.gameObject.activeSelf);
            Assert.True(v.GameEvents.enabled);
            NoExceptions();
        }

        [Fact]
        public void AViewerThatCannotDrawSwitchesItselfOffAndLeavesTheScreenAsItWas()
        {
            var v = Build();
            // Without the URP distortion shader, entry is expected to log an error and turn the
            // display off.
            Set(v.Display, "urpDistortionShader", null);
            Stubs.Player.Step();
            v.Rig.EnterVR();
            Assert.Contains(Stubs.Log.All, e => e.type == LogType.Error && e.message.StartsWith("[PortableVR] Optical rendering failed"));
            Assert.False(v.Display.enabled);
            Assert.True(v.Source.enabled && v.Hud.enabled);
            Assert.False(v.Left.enabled || v.Head.activeSelf);
            // Sleep timeout and portrait autorotation are expected at their system values, as
            // before entry.
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
            Assert.True(Screen.autorotateToPortrait);

            Stubs.Log.Clear();
            // After the toggle, a missing head pivot must fail with the assignment message and
            // restore the screen the same way.
            v.Rig.ToggleVRMode();
            Set(v.Display, "headPivot", null);
            v.Rig.EnterVR();
            Assert.Contains(Stubs.Log.All, e => e.type == LogType.Error && e.message == "[PortableVR] Assign source camera, head pivot and both eyes.");
            Assert.False(v.Display.enabled);
            Assert.True(v.Source.enabled);
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        }

        [Fact]
        public void AdjustmentsAreClampedRejectedWhenNotFiniteAndSavedAfterADelayOrOnLeaving()
        {
            var v = Build(new Vector3(0f, 0.5f, 3f));
            Stubs.Player.Step();
            // The inspector default is clamped too.
            Assert.Equal(new Vector3(0f, 0.3f, 1.2f), v.Display.ImageAdjustment);
            v.Rig.EnterVR();
            Stubs.Player.Step();
            // A NaN in any part rejects the whole call, leaving all three values unchanged.
            v.Display.SetImageAdjustment(0.5f, float.NaN, 0.1f);
            Assert.Equal(new Vector3(0f, 0.3f, 1.2f), v.Display.ImageAdjustment);
            v.Display.SetImageAdjustment(0.5f, -1f, 0.1f);
            // 0.5 clamps to 0.2, -1 to -0.3 and 0.1 to the minimum scale 0.4; DecreaseScale then
            // stays at that floor.
            Assert.Equal(new Vector3(0.2f, -0.3f, 0.4f), v.Display.ImageAdjustment);
            v.Adjust.DecreaseScale();
            Assert.Equal(0.4f, v.Display.ImageAdjustment.z);

            // A change is saved about a second after it is made: not yet at 0.9 s, saved by 1.1 s.
            Stubs.Player.Run(0.9f);
            Assert.False(PlayerPrefs.HasKey("PortableVR.ImageSpacing"));
            Stubs.Player.Run(0.2f);
            Assert.Equal(0.2f, PlayerPrefs.GetFloat("PortableVR.ImageSpacing"));
            Assert.Equal(-0.3f, PlayerPrefs.GetFloat("PortableVR.ImageHeight"));
            // Spacing is already at its 0.2 maximum, so increasing it changes nothing and the
            // stored value stays.
            v.Adjust.IncreaseSpacing();
            v.Adjust.SetFrameRateVisible(false);
            Stubs.Player.Step();
            Assert.Equal(0.2f, PlayerPrefs.GetFloat("PortableVR.ImageSpacing"));
            v.Display.SetImageAdjustment(0.1f, 0f, 1f);
            // Leaving VR saves at once, without waiting for the delay, and the frame-rate setting
            // with it.
            v.Rig.ToggleVRMode();
            Assert.Equal(0.1f, PlayerPrefs.GetFloat("PortableVR.ImageSpacing"));
            Assert.Equal(0, PlayerPrefs.GetInt("PortableVR.ShowFrameRate", 1));
        }

        [Fact]
        public void TheOverlayFollowsTheSafeAreaAndShrinksThePanelToFit()
        {
            Stubs.Devices.Screen(800, 480);
            Stubs.Devices.SafeArea(new Rect(40, 0, 720, 480));
            var v = Build();
            Stubs.Player.Step();
            var safe = (RectTransform)v.Panel.transform.parent;
            // The safe area's left edge, 40 of 800, gives 0.05 and its right edge, 760, gives
            // 0.95.
            Assert.Equal(new Vector2(0.05f, 0f), safe.anchorMin);
            Assert.Equal(new Vector2(0.95f, 1f), safe.anchorMax);
            // (480 - 100) / 500 high, (720 - 40) / 600 wide: the height limits it.
            Assert.Equal(0.76f, v.Panel.transform.localScale.x, 4);
            Stubs.Devices.Screen(1920, 1080);
            Stubs.Devices.SafeArea(null);
            Stubs.Player.Step();
            Assert.Equal(Vector2.one, safe.anchorMax);
            // With the safe area cleared the whole screen is used and the panel fits unscaled.
            Assert.Equal(1f, v.Panel.transform.localScale.x);
        }

        /// <summary>A phone upright in the given landscape side, turned right about the vertical by the given degrees.</summary>
        private static Quaternion Upright(float turnRight, bool left = true) =>
            Quaternion.AngleAxis(-turnRight, Vector3.forward) * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(left ? 90f : -90f, Vector3.forward);

        /// <summary>
        /// DeltaAngle maps the 0 to 360 Euler yaw into -180 to 180, so a turn of 30 reads as 30
        /// rather than wrapping.
        /// </summary>
        private static float Yaw(Viewer v) => Mathf.DeltaAngle(0f, v.Head.transform.localEulerAngles.y);

        [Fact]
        public void TrackingSurvivesARotatedScreenAndABadSampleAndFallsBackToExternalPoses()
        {
            Stubs.Devices.Gyroscope(Upright(0f));
            var v = Build();
            Stubs.Player.Step();
            v.Rig.EnterVR();
            Stubs.Player.Step();
            Stubs.Devices.Gyroscope(Upright(30f));
            Stubs.Player.Step();
            Assert.Equal(30f, Yaw(v), 2);
            // Turned over to the other landscape side, the view does not jump, and turns on from there.
            Screen.orientation = ScreenOrientation.LandscapeRight;
            Stubs.Devices.Gyroscope(Upright(30f, false));
            Stubs.Player.Step();
            Assert.Equal(30f, Yaw(v), 2);
            Stubs.Devices.Gyroscope(Upright(50f, false));
            Stubs.Player.Step();
            Assert.Equal(50f, Yaw(v), 2);
            // A quaternion with every component zero is a bad sample: the status reports it,
            // tracking counts as lost and the yaw is held at 50.
            Stubs.Devices.Gyroscope(new Quaternion(0f, 0f, 0f, 0f));
            Stubs.Player.Step();
            Assert.Equal("Invalid gyro orientation\nFPS: --", v.Status.text);
            Assert.False(v.Tracking.HasHeadTracking);
            Assert.Equal(50f, Yaw(v), 2);
            v.Rig.ToggleVRMode();

            // Without a gyroscope the head waits for poses from outside; the first is forward.
            Stubs.Player.Reset();
            v = Build();
            Stubs.Player.Step();
            // Poses are refused before VR is entered and when they are not finite.
            Assert.False(v.Tracking.SetHeadOrientation(Quaternion.identity));
            v.Rig.EnterVR();
            Stubs.Player.Step();
            Assert.Equal("No gyro - external pose required\nFPS: --", v.Status.text);
            Assert.False(v.Tracking.SetHeadOrientation(new Quaternion(float.NaN, 0f, 0f, 1f)));
            Assert.True(v.Tracking.SetHeadOrientation(Quaternion.Euler(0f, 10f, 0f)));
            // The first pose, 10°, becomes forward, so 25° shows as a yaw of 15°.
            Assert.True(v.Tracking.SetHeadOrientation(Quaternion.Euler(0f, 25f, 0f)));
            Assert.Equal(15f, Yaw(v), 2);
            Assert.True(v.Tracking.HasHeadTracking);
            // After more than a second without a pose the status turns to waiting while the head
            // keeps 15°.
            Stubs.Player.Run(1.1f);
            Assert.StartsWith("Waiting for external pose", v.Status.text);
            Assert.Equal(15f, Yaw(v), 2);
        }

        [Fact]
        public void AStickActsOnlyAfterComingToRestAndOnlyWhileItsInputKeepsComing()
        {
            var v = Build();
            Stubs.Player.Step();
            // The mode button enters VR and the show button opens the panel with the first option
            // selected.
            Stubs.UI.Click(v.ModeButton);
            Stubs.UI.Click(v.ShowButton);
            // Held down as the panel opens: nothing moves until the stick has been at rest.
            Stick(v, 0, -1, 0, 3);
            Assert.Same(v.Sliders[0], v.Controller.SelectedControl);
            Stick(v, 0, 0, 0);
            // The input stops: after a quarter second the stick counts as released and must rest again.
            Stubs.Player.Run(0.3f);
            Stick(v, 0, -1, 0, 3);
            Assert.Same(v.Sliders[0], v.Controller.SelectedControl);
            Stick(v, 0, 0, 0);
            // One frame at rest, then a push, moves one step down to the height slider.
            Stick(v, 0, -1, 0);
            Assert.Same(v.Sliders[1], v.Controller.SelectedControl);

            // The adjusting stick's last sample goes stale after a quarter second.
            v.Controller.SetAdjustAxis(0f);
            Stubs.Player.Step();
            // A single full-right sample: over a second it moves height by one 0.05 step, from 0
            // to 0.05, and then goes stale instead of repeating.
            v.Controller.SetAdjustAxis(1f);
            Stubs.Player.Run(1f);
            Assert.Equal(0.05f, v.Display.ImageAdjustment.y, 5);
        }
    }
}
