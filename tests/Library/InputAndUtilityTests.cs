/*
 * Drives input components and static helpers by setting device state through Stubs.Devices and
 * stepping frames. Covered are a free camera moved by keys and turned by right-button drags, touch
 * pan and pinch callbacks, and trigger enter and exit reports. It also covers utilities for
 * version codes, paths, hashing, file copying, string and number formatting, spherical
 * coordinates, transform queries and UI colours. Each test builds its own objects, so the expected
 * values follow from the elapsed frame time and the input deltas it sets.
 */
using System.Collections.Generic;
using System.IO;
using JALSALOR.Foundation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Library
{
    public class InputAndUtilityTests : GameTest
    {
        [Fact]
        public void FreeCameraMovesWithKeysAndTurnsWithTheRightMouseButton()
        {
            var cam = new GameObject("Camera").AddComponent<FreeCameraController>();
            Stubs.Player.Step();
            Stubs.Devices.Press(KeyCode.W);
            Stubs.Player.Run(1f);
            Stubs.Devices.Release(KeyCode.W);
            Stubs.Player.Run(1f);
            // Holding W for one second moves z by 1. After release, the second second adds
            // nothing, so movement stops with the key.
            Assert.Equal(1f, cam.transform.position.z, 1);

            Stubs.Devices.Press(KeyCode.Mouse1);
            Stubs.Player.Step();
            Stubs.Devices.MoveMouse(new Vector2(30, 0));
            Stubs.Player.Step();
            Stubs.Devices.Release(KeyCode.Mouse1);
            Stubs.Player.Run(2f);
            // A 30 px horizontal move with the right button held gives a 30° yaw. The two seconds
            // after release check that the angle does not drift.
            Assert.Equal(30f, cam.transform.localEulerAngles.y, 1);
        }

        [Fact]
        public void GesturesReportPanAndPinch()
        {
            var gesture = new GameObject("Gesture").AddComponent<GestureOperator>();
            var pans = new List<Vector2>();
            var scales = new List<float>();
            gesture.panGestureAction = pans.Add;
            gesture.scaleGestureAction = scales.Add;
            // One moving touch reports its delta as a pan. For two fingers, scale is 0 on the
            // frame they begin and 20 when their distance grows from 100 to 120. Lifting every
            // touch reports nothing more.
            Stubs.Devices.Touches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(3, 4) });
            Stubs.Player.Step();
            Stubs.Devices.Touches(new Touch { phase = TouchPhase.Began, position = new Vector2(0, 0) }, new Touch { phase = TouchPhase.Began, position = new Vector2(100, 0) });
            Stubs.Player.Step();
            Stubs.Devices.Touches(new Touch { phase = TouchPhase.Moved, position = new Vector2(-10, 0) }, new Touch { phase = TouchPhase.Moved, position = new Vector2(110, 0) });
            Stubs.Player.Step();
            Stubs.Devices.Touches();
            Stubs.Player.Step();
            Assert.Equal(new[] { new Vector2(3, 4) }, pans);
            Assert.Equal(new[] { 0f, 20f }, scales);
        }

        [Fact]
        public void TriggerDetectorReportsWhatEntersAndLeaves()
        {
            var zone = new GameObject("Zone");
            zone.AddComponent<BoxCollider>().isTrigger = true;
            var detector = zone.AddComponent<TriggerDetector>();
            var log = new List<string>();
            detector.onTriggerEnter = g => log.Add("enter " + g.name);
            detector.onTriggerExit = g => log.Add("exit " + g.name);
            var drone = new GameObject("Drone");
            // With gravity off, the drone moves 3 units/s from x = -3. After 1 s its centre is at
            // 0, inside the unit box, so enter fires. After 1.5 s more it is at 4.5, clear of the
            // box, so exit fires.
            drone.transform.position = new Vector3(-3, 0, 0);
            drone.AddComponent<SphereCollider>();
            var body = drone.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.velocity = new Vector3(3, 0, 0);
            Stubs.Player.Run(1f);
            Assert.Equal(new[] { "enter Drone" }, log);
            Stubs.Player.Run(1.5f);
            Assert.Equal(new[] { "enter Drone", "exit Drone" }, log);
        }

        [Fact]
        public void UtilitiesKeepTheirRules()
        {
            Stubs.Devices.Version("1.2.3");
            // "1.2.3" gives 1 × 100000 + 2 × 1000 + 3 = 102003. A two-part version is expected to
            // give 1000 instead of that formula applied to 1 and 2.
            Assert.Equal(102003, AppUtil.GetVersionCode());
            Stubs.Devices.Version("1.2");
            Assert.Equal(1000, AppUtil.GetVersionCode());
            Assert.Equal(Application.streamingAssetsPath + "/x.json", AppUtil.GetPath("x.json"));

            // MD5 returns uppercase hex, and the cache file for a key is its hash placed in
            // persistentDataPath.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", IOUtil.MD5("abc"));
            Assert.Equal(Path.Combine(Application.persistentDataPath, IOUtil.MD5("k")), IOUtil.GetCacheFile("k"));
            var src = Path.Combine(DataDir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "a");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(src, "sub", "b.meta"), "m");
            // Copies the tree recursively, skipping names the filter accepts, so b.meta is left
            // out.
            IOUtil.DirectoryCopy(src, Path.Combine(DataDir, "dst"), true, n => n.EndsWith(".meta"));
            Assert.True(File.Exists(Path.Combine(DataDir, "dst", "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(DataDir, "dst", "sub", "b.meta")));

            // Keeps 3 leading and 2 trailing characters around "...". A string no longer than 3 +
            // 2, such as "abcde", comes back unchanged.
            Assert.Equal("abc...ij", "abcdefghij".ClampWithEllipsis(3, 2));
            Assert.Equal("abcde", "abcde".ClampWithEllipsis(3, 2));
            // 125 s becomes 02:05. Percentages round, so 0.456 gives 46%, and values above 1 clamp
            // to 100%.
            Assert.Equal("02:05", 125.SecondsToTime());
            Assert.Equal("46%", 0.456f.ToPercent());
            Assert.Equal("100%", 1.7f.ToPercent());
            Assert.Equal(new Vector3(3, 0, 0), new List<Vector3> { new Vector3(2, 0, 0), new Vector3(4, 0, 0) }.Average());
            // A missing key returns default(int) rather than throwing.
            Assert.Equal(0, new Dictionary<string, int>().GetValue("none"));

            // For (-1, 0, -1), phi is atan2(-1, -1) = -0.75π, moved into 0..2π as 1.25π. theta is
            // π/2 because y is 0.
            var s = new Vector3(-1, 0, -1).ToSpherical();
            Assert.Equal(Mathf.PI * 1.25f, s.phi, 4);
            Assert.Equal(Mathf.PI * 0.5f, s.theta, 4);
            var v = new Vector3(0.3f, -2f, 1.1f);
            Assert.True((v.ToSpherical().ToCartesian() - v).magnitude < 1e-4f);

            var root = new GameObject("Root");
            var mid = new GameObject("Mid");
            mid.transform.SetParent(root.transform);
            var leaf = new GameObject("Leaf");
            leaf.transform.SetParent(mid.transform);
            leaf.transform.localPosition = new Vector3(2, 0, 0);
            leaf.AddComponent<MeshRenderer>();
            // Finds a grandchild by name, so the search goes below direct children.
            Assert.Same(leaf.transform, root.transform.GetChild("Leaf"));
            Assert.Equal("Root/Mid/Leaf", leaf.transform.GetNodePathInHierarchy());
            root.transform.position = new Vector3(10, 0, 0);
            // Bounds are expected in root space and to include the root's origin. min x is 0,
            // while the leaf's unit cube at local x = 2 reaches 2.5. Center is expected at world x
            // 12, where the leaf sits.
            var bounds = root.transform.Bounds();
            Assert.Equal(new Vector3(2.5f, 0.5f, 0.5f), bounds.max);
            Assert.Equal(new Vector3(0, -0.5f, -0.5f), bounds.min);
            Assert.Equal(new Vector3(12, 0, 0), root.transform.Center());
            root.transform.DestroyChild();
            // The frame step lets the destruction take effect before children are counted.
            Stubs.Player.Step();
            Assert.Equal(0, root.transform.childCount);

            var group = new GameObject("Group").AddComponent<CanvasGroup>();
            group.Show(false);
            Assert.Equal((0f, false, false), (group.alpha, group.interactable, group.blocksRaycasts));
            var image = Ui("Image").AddComponent<Image>();
            // Alpha 0x80 is 128, giving 128/255. SetAlpha then changes only alpha and keeps the
            // red.
            image.SetColor("#FF000080");
            Assert.Equal(128 / 255f, image.color.a, 3);
            image.SetAlpha(0.25f);
            Assert.Equal(new Color(1, 0, 0, 0.25f), image.color);
        }

        [Fact]
        public void EventSystemPicksTheTopGraphicUnderAPoint()
        {
            var es = new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            var back = Ui("Back", canvas.transform).AddComponent<Image>();
            ((RectTransform)back.transform).sizeDelta = new Vector2(400, 400);
            var front = Ui("Front", canvas.transform).AddComponent<Image>();
            ((RectTransform)front.transform).sizeDelta = new Vector2(100, 100);
            Stubs.Player.Step();
            // Taking (960, 540) as the centre, the 100 px front image drawn over back is hit. 1100
            // is 140 px right, outside front's 50 px half-size but inside back's 200, and (10, 10)
            // hits neither.
            Assert.Equal(front.gameObject, es.GetFirstPickGameObject(new Vector2(960, 540)));
            Assert.Equal(back.gameObject, es.GetFirstPickGameObject(new Vector2(1100, 540)));
            Assert.Null(es.GetFirstPickGameObject(new Vector2(10, 10)));
        }
    }
}
