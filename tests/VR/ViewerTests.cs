/*
 * Tests the phone VR viewer by driving stubbed devices, the UI and the player loop, then checking
 * the rig, cameras, screen and settings after each step. Each test sets the screen or sensors
 * first, builds the viewer, and steps the player at least once before the first check so start-up
 * code has run. The tests cover switching the stereo display on and off, entering VR from the
 * account popup, fitting the lenses into the safe area, gyroscope head tracking, kept image
 * settings, and stick navigation of the settings panel. Each test ends by asserting that no
 * exceptions were logged.
 */
using System.Linq;
using Drone;
using PortableVR;
using UnityEngine;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.VR
{
    public class ViewerTests : ViewerTest
    {
        /// <summary>
        /// Switching VR on hides the drone camera and HUD, enables both eye cameras and the head,
        /// keeps the screen awake and locks it to landscape-left; switching off must undo every one
        /// of these and restore the first label.
        /// </summary>
        [Fact]
        public void TheModeButtonTurnsTheStereoDisplayOnAndOffAgainRestoresTheScreen()
        {
            Stubs.Devices.Screen(1080, 2400);
            Screen.orientation = ScreenOrientation.Portrait;
            var v = Build();
            Stubs.Player.Step();
            Assert.True(v.ModeButton.activeInHierarchy);
            Assert.Equal("开启 VR", v.ModeLabel.text);
            Assert.False(v.ShowButton.activeSelf);

            // Click returns whether the click reached the control, so the button must be live
            // while the rig is idle.
            Assert.True(Stubs.UI.Click(v.ModeButton));
            Assert.True(v.Rig.IsVRMode);
            Assert.False(v.Source.enabled);
            Assert.False(v.Hud.enabled);
            Assert.True(v.Left.enabled && v.Right.enabled);
            Assert.True(v.Head.activeSelf);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
            Assert.False(Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown);
            Assert.Equal("退出 VR", v.ModeLabel.text);
            Assert.True(v.ShowButton.activeSelf);
            // The player turns the phone; the overlay left the HUD, which is hidden in VR.
            Stubs.Devices.Screen(2400, 1080);
            Stubs.Player.Step();
            Assert.Null(v.Overlay.transform.parent);

            // A second click on the same button leaves VR, so the one button both enters and
            // exits.
            Assert.True(Stubs.UI.Click(v.ModeButton));
            Stubs.Player.Step();
            Assert.False(v.Rig.IsVRMode);
            Assert.True(v.Source.enabled);
            Assert.True(v.Hud.enabled);
            Assert.False(v.Left.enabled || v.Right.enabled);
            Assert.False(v.Head.activeSelf);
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.True(Screen.autorotateToPortrait);
            // Leaving VR also removes the lens output object that entering created under the rig.
            Assert.Null(v.Rig.transform.Find("PortableVR Output"));
            Assert.Equal("开启 VR", v.ModeLabel.text);
            NoExceptions();
        }

        [Fact]
        public void ThePopupEntersVrOnlyForAnAccountWhoseVrIsBound()
        {
            // The backend is disposed at the end of the test; the third argument to SeedAccount is
            // true for both accounts, and only the second account gets a VR binding.
            using var backend = new Backend(DataDir);
            backend.Server.SeedAccount("pilot@example.com", "secret", true);
            backend.Server.SeedAccount("vr@example.com", "secret", true);
            backend.Server.SeedVrBinding("vr@example.com");
            var v = Build(optInSwitch: false);
            var popupGo = Ui("Popups");
            // The popup is built while its parent is inactive and shown only afterwards, once the
            // rig has been handed to it.
            popupGo.SetActive(false);
            var popup = VrPopup(popupGo.transform, v.Rig);
            popupGo.SetActive(true);
            Stubs.Player.Step();
            Assert.False(v.ModeButton.activeInHierarchy); // a scene that does not opt in offers no switch

            // The same popup is reused for both accounts, so each pass also checks that the
            // previous account's result does not carry over.
            foreach (var (user, bound) in new[] { ("pilot@example.com", false), ("vr@example.com", true) })
            {
                bool signedIn = false;
                UserCenter.Instance.Login(user, "secret", () => signedIn = true, null);
                Assert.True(Stubs.Player.RunUntil(() => signedIn, 5));
                popup.Show(true);
                // Show starts a request; the checks wait until isRequesting clears, with a limit
                // of 5 passed to RunUntil.
                Assert.True(Stubs.Player.RunUntil(() => !popup.isRequesting, 5));
                Assert.Equal(bound, popup.isActivated);
                Assert.Equal(bound, popup.openPanel.activeSelf);
                // For the unbound account the open panel stays hidden, so the click on the open
                // button does not land and the rig stays out of VR.
                Assert.Equal(bound, Stubs.UI.Click(popup.openVrBtn));
                Assert.Equal(bound, v.Rig.IsVRMode);
                Assert.Equal(bound, v.Display.enabled && v.Tracking.enabled && v.Left.enabled && v.Right.enabled);
            }
            NoExceptions();
        }

        [Fact]
        public void EachFrameTheLensesFitTheEyesIntoTheSafeAreaWithTheSavedAdjustment()
        {
            Stubs.Devices.Screen(2400, 1080);
            // The safe area starts 120 px from the left of a 2400 px screen, so its left edge in
            // clip space is -1 + 2 × 120 / 2400 = -0.9.
            Stubs.Devices.SafeArea(new Rect(120, 0, 2280, 1080));
            var v = Build();
            // The physical size must be set before entering VR so the eye optics below are
            // computed from 0.15 m by 0.07 m.
            Assert.True(v.Display.SetPhysicalScreenSizeMeters(0.15f, 0.07f));
            Stubs.Player.Step();
            v.Rig.EnterVR();
            Stubs.Player.Step();

            // The rig follows the drone's camera; each eye renders half the panel through its lens.
            Assert.Equal(v.Source.transform.position, v.Rig.transform.position);
            // The left eye sits 0.03 m left of the rig; each eye target is half the 2400 px width,
            // 1200 px, at the full 1080 px height.
            Assert.Equal(new Vector3(-0.03f, 0f, 0f), v.Left.transform.localPosition);
            Assert.Equal(new Vector3(1200, 1080, 0), new Vector3(v.Left.targetTexture.width, v.Left.targetTexture.height));
            var meters = new Vector2(0.15f, 0.07f);
            // The cameras use the optics model's per-eye projections with a near plane of 0.05 and
            // a far plane of 500.
            Assert.Equal(CardboardV1Optics.CalculateEye(meters, false).Projection(0.05f, 500f), v.Left.projectionMatrix);
            Assert.Equal(CardboardV1Optics.CalculateEye(meters, true).Projection(0.05f, 500f), v.Right.projectionMatrix);

            var lenses = v.Rig.transform.Find("PortableVR Output").GetComponentsInChildren<MeshFilter>();
            var materials = lenses.Select(l => l.GetComponent<MeshRenderer>().sharedMaterial).ToArray();
            Assert.Equal(1600, lenses[0].sharedMesh.vertices.Length);
            // Each lens samples its eye's render texture through the distortion shader.
            Assert.Same(v.Left.targetTexture, materials[0].mainTexture);
            Assert.Equal("PortableVR/Distortion URP", materials[0].shader.name);
            // The notch's strip (x < -0.9 in clip space) stays black.
            Assert.All(lenses.SelectMany(l => l.sharedMesh.vertices), p => Assert.InRange(p.x, -0.9f - 1e-4f, 1f + 1e-4f));
            // Maps a lens mesh's bounds through the material's _EyeTransform, where x is a scale
            // and y and z are offsets, giving the eye image's rectangle in clip space.
            Rect Image(int i)
            {
                var t = materials[i].GetVector("_EyeTransform");
                var b = lenses[i].sharedMesh.bounds;
                return Rect.MinMaxRect(b.min.x * t.x + t.y, b.min.y * t.x + t.z, b.max.x * t.x + t.y, b.max.y * t.x + t.z);
            }
            var left = Image(0);
            var right = Image(1);
            // The two eye images may touch but never overlap, within a tolerance of 1e-4.
            Assert.True(left.xMax <= right.xMin + 1e-4f);
            // With no adjustment saved, the applied scale is 1.
            Assert.Equal(1f, v.Display.AppliedImageScale, 4);

            // Wider spacing moves each eye out by half of x times the safe width (1.9), a higher
            // image moves both up by y times its height; a scale too large is cut to what fits.
            v.Display.SetImageAdjustment(0.1f, 0.2f, 1.2f);
            Stubs.Player.Step();
            Assert.Equal(left.center.x - 0.095f, Image(0).center.x, 4);
            Assert.Equal(right.center.x + 0.095f, Image(1).center.x, 4);
            Assert.Equal(left.center.y + 0.4f, Image(0).center.y, 4);
            // The requested 1.2 is cut down to a value from 0.4 to 0.9, and every image edge below
            // stays inside the safe area.
            Assert.InRange(v.Display.AppliedImageScale, 0.4f, 0.9f);
            foreach (var image in new[] { Image(0), Image(1) })
            {
                Assert.InRange(image.xMin, -0.9f - 1e-4f, 1f);
                Assert.InRange(image.xMax, -0.9f, 1f + 1e-4f);
                Assert.InRange(image.yMin, -1f - 1e-4f, 1f);
                Assert.InRange(image.yMax, -1f, 1f + 1e-4f);
            }
            // A new screen without a notch rebuilds the eye images, reaching further left.
            Stubs.Devices.Screen(2000, 900);
            Stubs.Devices.SafeArea(null);
            Stubs.Player.Step();
            // The eye texture follows the new width: 2000 / 2 = 1000 px.
            Assert.Equal(1000, v.Left.targetTexture.width);
            // With no notch the safe area spans the whole width, so the lens mesh now reaches more
            // than 0.05 past the old left edge.
            Assert.True(lenses[0].sharedMesh.bounds.min.x < left.xMin - 0.05f);
            NoExceptions();
        }

        /// <summary>A phone upright in landscape-left, turned right about the vertical by the given degrees.</summary>
        private static Quaternion Upright(float turnRight = 0f) =>
            Quaternion.AngleAxis(-turnRight, Vector3.forward) * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(90f, Vector3.forward);

        [Fact]
        public void TheGyroscopeTurnsTheHeadFromItsStartPoseAboutTheNeck()
        {
            Stubs.Devices.Screen(2400, 1080);
            // The phone starts turned 10° right; that pose becomes forward for the head.
            Stubs.Devices.Gyroscope(Upright(10f));
            var v = Build();
            Stubs.Player.Step();
            v.Rig.EnterVR();
            // Entering VR enables the gyroscope and turns off sensor compensation; leaving VR
            // restores both.
            Assert.True(Input.gyro.enabled);
            Assert.False(Input.compensateSensors);
            Stubs.Player.Step();
            // The pose at start is forward; at rest the neck puts the eyes 8 cm ahead of the pivot.
            Assert.True(v.Tracking.HasHeadTracking);
            Assert.True(Quaternion.Angle(Quaternion.identity, v.Head.transform.localRotation) < 0.01f);
            Assert.True(Vector3.Distance(new Vector3(0f, 0f, 0.08f), v.Head.transform.localPosition) < 1e-4f);
            // The FPS reads "--" until enough time has passed to measure it.
            Assert.Equal("Head tracking active\nFPS: --", v.Status.text);

            Stubs.Devices.Gyroscope(Upright(40f));
            Stubs.Player.Step();
            // From a start of 10° to 40° is a 30° turn about the vertical axis.
            var turned = Quaternion.Euler(0f, 30f, 0f);
            Assert.True(Quaternion.Angle(turned, v.Head.transform.localRotation) < 0.01f);
            // The eyes sit 0.075 m above and 0.08 m ahead of the neck pivot, so turning rotates
            // that offset about the pivot and then subtracts the pivot height.
            Assert.True(Vector3.Distance(turned * new Vector3(0f, 0.075f, 0.08f) - new Vector3(0f, 0.075f, 0f), v.Head.transform.localPosition) < 1e-4f);
            // Looking down tilts the head forward about its right axis.
            Stubs.Devices.Gyroscope(Quaternion.AngleAxis(-20f, Vector3.right) * Upright(10f));
            Stubs.Player.Step();
            Assert.True(Quaternion.Angle(Quaternion.Euler(20f, 0f, 0f), v.Head.transform.localRotation) < 0.01f);

            // After one second at 60 frames per second the status shows 60.0 FPS and 1000 / 60 ≈
            // 16.7 ms per frame.
            Stubs.Player.Run(1f);
            Assert.Equal("Head tracking active\nFPS: 60.0 | 16.7 ms/frame", v.Status.text);
            v.Rig.ToggleVRMode();
            Assert.False(Input.gyro.enabled);
            Assert.True(Input.compensateSensors);
            Assert.Equal(Vector3.zero, v.Head.transform.localPosition);
            NoExceptions();
        }

        [Fact]
        public void TheSettingsAdjustTheImageAndAreKeptForTheNextStart()
        {
            Stubs.Devices.Screen(2400, 1080);
            var v = Build();
            Stubs.Player.Step();
            Stubs.UI.Click(v.ModeButton);
            // Entering VR leaves the settings panel hidden and turns the FPS overlay on by
            // default.
            Assert.False(v.Panel.activeSelf);
            Assert.True(v.FpsOverlay.activeSelf && v.FpsToggle.isOn);
            Stubs.Player.Run(0.6f);
            Assert.Equal("FPS: 60.0 | 16.7 ms", v.FpsLabel.text);
            Stubs.UI.Click(v.ShowButton);
            Assert.True(v.Adjust.AreSettingsVisible);
            Assert.False(v.ShowButton.activeSelf);
            Stubs.Player.Step();
            Assert.Equal(new[] { "0%", "0%", "100%" }, v.Values.Select(t => t.text));

            // Setting the spacing slider to 0.05 shows "+5%"; one height step adds 0.02 and one
            // scale step takes 0.05 off 1.0, giving "+2%" and "95%".
            v.Sliders[0].value = 0.05f;
            Stubs.UI.Click(v.IncreaseHeight);
            Stubs.UI.Click(v.DecreaseScale);
            Stubs.UI.Click(v.FpsToggle);
            Assert.Equal(new[] { "+5%", "+2%", "95%" }, v.Values.Select(t => t.text));
            Assert.Equal(0.02f, v.Sliders[1].value, 5);
            Assert.Equal(new Vector3(0.05f, 0.02f, 0.95f), v.Display.ImageAdjustment);
            Assert.False(v.FpsOverlay.activeSelf);
            Stubs.UI.Click(v.Hide);
            Assert.False(v.Panel.activeSelf);
            Assert.True(v.ShowButton.activeSelf);
            Stubs.Player.Run(1.1f);

            // The next start reads them back.
            Stubs.Player.Reset();
            Stubs.Devices.Screen(2400, 1080);
            v = Build();
            Stubs.Player.Step();
            v.Rig.EnterVR();
            Stubs.Player.Step();
            Assert.True(Stubs.UI.Click(v.ShowButton));
            Assert.Equal(new[] { "+5%", "+2%", "95%" }, v.Values.Select(t => t.text));
            Assert.False(v.FpsToggle.isOn);
            Assert.False(v.FpsOverlay.activeSelf);
            // The Reset button restores spacing 0, height 0, scale 1 and the FPS overlay.
            Stubs.UI.Click(v.Reset);
            Assert.Equal(new[] { "0%", "0%", "100%" }, v.Values.Select(t => t.text));
            Assert.Equal(1f, v.Sliders[2].value);
            Assert.True(v.FpsToggle.isOn && v.FpsOverlay.activeSelf);

            // The next start shows the reset values, so resetting is kept across starts as well.
            Stubs.Player.Reset();
            v = Build();
            Stubs.Player.Step();
            Assert.Equal(new Vector3(0f, 0f, 1f), v.Display.ImageAdjustment);
            NoExceptions();
        }

        [Fact]
        public void TheSticksMoveTheSelectionByScreenDirectionAndAdjustTheSelectedControl()
        {
            Stubs.Devices.Screen(2400, 1080);
            var v = Build();
            Stubs.Player.Step();
            Stubs.UI.Click(v.ModeButton);
            Stubs.UI.Click(v.ShowButton);
            Stubs.Player.Step();
            // Opening the settings selects the first slider both in the controller and in the
            // overlay's event system.
            Assert.Same(v.Sliders[0], v.Controller.SelectedControl);
            Assert.Same(v.Sliders[0].gameObject, v.OverlayEvents.currentSelectedGameObject);

            // Each push first sends a neutral stick so that the following move counts as a new
            // push.
            Stick(v, 0, 0, 0);
            Stick(v, 0, -1, 0);
            Assert.Same(v.Sliders[1], v.Controller.SelectedControl);
            Stick(v, 1, 0, 0);
            Assert.Same(v.IncreaseHeight, v.Controller.SelectedControl);
            var image = v.IncreaseHeight.GetComponent<UnityEngine.UI.Image>();
            // The selected button is drawn in the highlight color, and it goes back to white once
            // the selection leaves it.
            Assert.Equal(new Color(0.08f, 0.48f, 0.56f, 0.85f), image.color);
            // A button acts once per push to the right, however long it is held.
            Stick(v, 0, 0, 0);
            // Holding the push for 60 frames still adds only one height step of 0.02.
            Stick(v, 0, 0, 1, 60);
            Assert.Equal(0.02f, v.Display.ImageAdjustment.y, 5);

            // Below the button, the scale slider is nearer sideways than its "-" button; held
            // left, a slider steps at once and again after the repeat delay.
            Stick(v, 0, 0, 0);
            Stick(v, 0, -1, 0);
            Assert.Same(v.Sliders[2], v.Controller.SelectedControl);
            Assert.Equal(Color.white, image.color);
            Stick(v, 0, 0, 0);
            // Thirty frames held left gives two scale steps of 0.05, from 1.0 to 0.9.
            Stick(v, 0, 0, -1, 30);
            Assert.Equal(0.9f, v.Display.ImageAdjustment.z, 4);
            Assert.Equal("90%", v.Values[2].text);

            // Left switches the toggle off, and again left leaves it off.
            Stick(v, 0, 0, 0);
            Stick(v, 0, -1, 0);
            Assert.Same(v.FpsToggle, v.Controller.SelectedControl);
            // Both pushes left must leave the toggle off, so left sets it off rather than flipping
            // it.
            for (int push = 0; push < 2; push++)
            {
                Stick(v, 0, 0, 0);
                Stick(v, 0, 0, -1);
                Assert.False(v.FpsToggle.isOn);
            }
            Assert.False(v.FpsOverlay.activeSelf);

            Stick(v, 0, 0, 0);
            Stick(v, 0, -1, 0);
            Stick(v, 1, 0, 0);
            Assert.Same(v.Hide, v.Controller.SelectedControl);
            Stick(v, 0, 0, 0);
            // Pushing right on Hide closes the panel and clears the selection.
            Stick(v, 0, 0, 1);
            Assert.False(v.Adjust.AreSettingsVisible);
            Assert.Null(v.Controller.SelectedControl);
            NoExceptions();
        }
    }
}
