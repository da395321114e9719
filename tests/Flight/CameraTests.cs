/*
 * Checks the drone camera rig: which of the three virtual cameras is live as the view key cycles,
 * where the fixed camera sits and how the slider moves it, and how the arrow keys tilt the
 * first-person camera and save that tilt to the selected drone's config. The rig is wired while
 * inactive and only then enabled, so its startup sees every reference in place.
 */
using System.Collections.Generic;
using Cinemachine;
using Drone;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Flight
{
    public class CameraTests : FlightTest
    {
        /// <summary>
        /// Builds a virtual camera with its body and aim stages on a child named cm, where
        /// GetCinemachineComponent looks for them, so that the rig can set the follow offset and
        /// the tracked offset.
        /// </summary>
        private static CinemachineVirtualCamera VirtualCamera(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var cam = go.AddComponent<CinemachineVirtualCamera>();
            var stages = new GameObject("cm");
            stages.transform.SetParent(go.transform, false);
            stages.AddComponent<CinemachineTransposer>();
            stages.AddComponent<CinemachineComposer>();
            return cam;
        }

        [Fact]
        public void ViewsCycleWithOneCameraLiveAndTheFpvTiltIsSaved()
        {
            var ops = new List<Operation>();
            // Every operation the game manager announces is recorded, so that the ChangeView count
            // can be checked later.
            GameManager.onOperationAction += ops.Add;
            FlightScene.AttachPad();
            FlightScene.SaveBindings();
            FlightScene.DeviceInput();
            // The fixed camera is placed from this marker: at x 0 and 1 m behind its z of -5, at a
            // height of 1.8 m until the slider moves it.
            var start = new GameObject("Start") { tag = "StartPosition" };
            start.transform.position = new Vector3(0, 0, -5);
            var drone = FlightScene.FpvDrone(new Vector3(0, 1, 0), withInput: false);
            var fpv = new GameObject("FPVCam").transform;
            fpv.SetParent(drone.transform, false);
            fpv.localPosition = new Vector3(0, 0.05f, 0.1f);
            var tpv = new GameObject("TPVCam").transform;
            tpv.SetParent(drone.transform, false);
            tpv.localPosition = new Vector3(0, 2, -4);
            drone.SetActive(true);

            // Kept inactive until all fields and the slider listener are set.
            var rig = new GameObject("CameraRig");
            rig.SetActive(false);
            var cameras = rig.AddComponent<DroneCamera>();
            cameras.mainCamera = new GameObject("Main").AddComponent<Camera>();
            cameras.fpvCamera = VirtualCamera(rig.transform, "FPV");
            cameras.tpvCamera = VirtualCamera(rig.transform, "TPV");
            cameras.fixedCamera = VirtualCamera(rig.transform, "Fixed");
            var input = rig.AddComponent<CameraInputController>();
            var heightSlider = new GameObject("Height").AddComponent<Slider>();
            heightSlider.maxValue = 5f;
            heightSlider.onValueChanged.AddListener(cameras.SetPlayerFixedHeight);
            rig.SetActive(true);
            Stubs.Player.Step(2);

            bool[] Live() => new[] { cameras.fpvCamera.gameObject.activeSelf, cameras.tpvCamera.gameObject.activeSelf, cameras.fixedCamera.gameObject.activeSelf };
            Assert.Equal(DroneCameraMode.ThirdPerson, cameras.cameraMode); // the view switch is centred
            Assert.Equal(new[] { false, true, false }, Live());
            Assert.Same(drone.transform, cameras.tpvCamera.Follow);
            // The third-person offsets come from the TPVCam anchor's local position, with a look
            // point 1 m above the drone.
            Assert.Equal(new Vector3(0, 2, -4), cameras.tpvCamera.GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset);
            Assert.Equal(new Vector3(0, 1, 0), cameras.tpvCamera.GetCinemachineComponent<CinemachineComposer>().m_TrackedObjectOffset);
            Assert.Equal(90f, cameras.fpvCamera.m_Lens.FieldOfView); // the drone config's FOV and tilt
            Assert.Equal(-30f, cameras.CmaOffset);

            // Q steps through the views in this order: third person, fixed, first person, then
            // back to third person.
            Stubs.Devices.Tap(KeyCode.Q);
            Assert.Equal(new[] { false, false, true }, Live());
            Assert.Equal(new Vector3(0, 1.8f, -6), cameras.fixedCamera.transform.position);
            // The slider moves the fixed camera's height at once, without waiting for a frame.
            heightSlider.value = 3f;
            Assert.Equal(new Vector3(0, 3f, -6), cameras.fixedCamera.transform.position);
            Stubs.Player.Step(2);
            Assert.True(Vector3.Angle(cameras.fixedCamera.transform.forward, drone.transform.position - cameras.fixedCamera.transform.position) < 20f);

            Stubs.Devices.Tap(KeyCode.Q);
            Assert.Equal(new[] { true, false, false }, Live());
            Assert.Equal(3, ops.FindAll(o => o == Operation.ChangeView).Count); // at start and on each change

            // Yawing the drone by 90° shows that the first-person camera keeps the drone's yaw and
            // adds the tilt as pitch.
            drone.transform.rotation = Quaternion.Euler(0, 90, 0);
            Stubs.Devices.Press(KeyCode.UpArrow); // a tap tilts the camera up one degree
            Stubs.Player.Run(0.1f);
            Stubs.Devices.Release(KeyCode.UpArrow);
            Stubs.Player.Run(0.1f);
            Assert.Equal(-31f, cameras.CmaOffset);
            Assert.True(Quaternion.Angle(Quaternion.Euler(-31, 90, 0), cameras.fpvCamera.transform.rotation) < 0.1f);
            Stubs.Devices.Press(KeyCode.DownArrow); // held, it tilts every step after 0.3 s
            Stubs.Player.Run(0.5f);
            Stubs.Devices.Release(KeyCode.DownArrow);
            Stubs.Player.Run(0.1f);
            // After 0.5 s held, the offset has risen from -31 by between 6 and 13 degrees.
            Assert.InRange(cameras.CmaOffset, -25f, -18f);
            // The tilt is written back to the selected drone's config.
            Assert.Equal(cameras.CmaOffset, ConfigsManager.LoadSelectDroneConfig().cmaOffset);

            Stubs.Devices.Tap(KeyCode.Q);
            Assert.Equal(new[] { false, true, false }, Live());
            Stubs.Devices.Tap(KeyCode.Q);
            Assert.Equal(new Vector3(0, 3f, -6), cameras.fixedCamera.transform.position); // back to the fixed view at the chosen height
            NoExceptions();
        }
    }
}
