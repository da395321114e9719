/*
 * Tests the shared foundation helpers by stepping frames through Stubs.Player. Covered areas are
 * singletons across scene loads, JSON conversion and copying, loading static config fields from a
 * JSON file, and a keyed notification hub. Also covered are a URL-keyed texture loader, the
 * back-key action list, undo and redo, click wrappers with a cooldown, and coroutine helpers. The
 * small classes at the top are fixtures: singleton subclasses with and without scene persistence,
 * a config whose static fields take JSON values, and serializable and non-serializable types for
 * the copy helpers. Static values a test changes are reset before it ends, because they outlive
 * the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JALSALOR.Foundation;
using Newtonsoft.Json.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Library
{
    /// <summary>
    /// Overrides IsDontDestroyOnLoad to survive scene loads. SceneSingleton below keeps the default
    /// and is expected to be destroyed with its scene.
    /// </summary>
    public class KeptSingleton : MonoSingleton<KeptSingleton>
    {
        protected override bool IsDontDestroyOnLoad => true;
    }

    public class SceneSingleton : MonoSingleton<SceneSingleton> { }

    public class PlainSingleton : Singleton<PlainSingleton> { }

    /// <summary>
    /// The loader writes into these public static fields. No JSON in these tests has an Unset key,
    /// so Unset checks that a missing key leaves its default.
    /// </summary>
    public class TestConfig : BaseConfig
    {
        public static string ServerUrl = "default";
        public static int Retries = 1;
        public static float Unset = 2.5f;
    }

    /// <summary>
    /// Marked Serializable so Clone.DeepCopy accepts it. NotSerializable below lacks the attribute
    /// and is expected to make DeepCopy throw ArgumentException.
    /// </summary>
    [Serializable]
    public class Payload
    {
        public string name;
        public List<int> values = new List<int>();
        public Payload child;
    }

    public class NotSerializable { }

    public class FoundationTests : GameTest
    {
        [Fact]
        public void SingletonsKeepOneInstanceAndSurviveSceneLoadsWhenAsked()
        {
            // Registers an empty scene named "Next" so that LoadScene below has a target.
            Stubs.Scenes.Register("Next", () => { });
            var kept = KeptSingleton.Instance;
            Assert.Same(kept, KeptSingleton.Instance);
            // A second KeptSingleton is added by hand. After one frame step it is expected to be
            // destroyed, and the first instance stays as Instance.
            var duplicate = new GameObject("Duplicate").AddComponent<KeptSingleton>();
            var local = SceneSingleton.Instance;
            Stubs.Player.Step();
            // Uses == rather than Assert.Null because a destroyed Unity object is not a C# null;
            // only Unity's overloaded operator reports it as null.
            Assert.True(duplicate == null);
            Assert.Same(kept, KeptSingleton.Instance);

            SceneManager.LoadScene("Next");
            Stubs.Player.Step();
            Assert.Equal("Next", SceneManager.GetActiveScene().name);
            Assert.True(kept != null);
            // local belonged to the old scene and is gone after the load, so Instance hands out a
            // new object.
            Assert.True(local == null);
            Assert.NotSame(local, SceneSingleton.Instance);

            var plain = PlainSingleton.Instance;
            Assert.Same(plain, PlainSingleton.Instance);
            // PlainSingleton is not a component. After DestroySingleton, the next Instance call is
            // expected to return a different object.
            PlainSingleton.DestroySingleton();
            Assert.NotSame(plain, PlainSingleton.Instance);
        }

        [Fact]
        public void JsonExtensionsRoundTripEngineValuesAndCopy()
        {
            var json = new Dictionary<string, object> { { "v", new Vector3(1, 2, 3) }, { "c", Color.red } }.ToJson();
            // Vectors and colours serialize as objects of their named fields, with whole numbers
            // written with ".0".
            Assert.Equal("{\"v\":{\"x\":1.0,\"y\":2.0,\"z\":3.0},\"c\":{\"r\":1.0,\"g\":0.0,\"b\":0.0,\"a\":1.0}}", json);
            Assert.Equal(new Vector2(4, 5), new Vector2(4, 5).ToJson().ToObject<Vector2>());
            Assert.Equal(new Vector4(1, 2, 3, 4), new Vector4(1, 2, 3, 4).ToJson().ToObject<Vector4>());
            var q = Quaternion.Euler(10, 20, 30);
            Assert.Equal(q, q.ToJson().ToObject<Quaternion>());
            var d = new double3(1.5, -2, 1e10);
            var back = d.ToJson().ToObject<double3>();
            Assert.Equal((d.x, d.y, d.z), (back.x, back.y, back.z));
            Assert.Equal(7.0, new double2(7, 8).ToJson().ToObject<double2>().x);
            // The output of ToBytes is also accepted by ToObject, so both forms round-trip.
            Assert.Equal(4.0, new double4(1, 2, 3, 4).ToBytes().ToObject<double4>().w);
            // Assert.Throws requires the exact type, so malformed JSON must surface as a plain
            // Exception and not as a subclass.
            Assert.Throws<Exception>(() => "{bad".ToObject<Payload>());

            var p = new Payload { name = "a", values = { 1, 2 }, child = new Payload { name = "b" } };
            // Copy must produce a separate child object with the same contents, not a shared
            // reference.
            var copy = p.Copy<Payload>();
            Assert.NotSame(p.child, copy.child);
            Assert.Equal("b", copy.child.name);
            // DeepCopy must also separate collections: the values list is a new list holding 1 and
            // 2.
            var deep = Clone.DeepCopy(p);
            Assert.NotSame(p.values, deep.values);
            Assert.Equal(new[] { 1, 2 }, deep.values);
            Assert.Throws<ArgumentException>(() => Clone.DeepCopy(new NotSerializable()));

            // Retries receives "oops", which is not an int. The assertions expect Retries to keep
            // 1 while ServerUrl is still set, so one bad value does not block the others.
            JObject.Parse("{\"ServerUrl\":\"http://x\",\"Retries\":\"oops\"}").SetClassValue(typeof(TestConfig));
            Assert.Equal("http://x", TestConfig.ServerUrl);
            Assert.Equal(1, TestConfig.Retries);
            // Restores the static default, because BaseConfigFillsStaticFieldsFromItsJsonFile
            // reads these fields later in the same process.
            TestConfig.ServerUrl = "default";
        }

        [Fact]
        public void BaseConfigFillsStaticFieldsFromItsJsonFile()
        {
            // Writes Configs/TestConfig.json under a folder in the test data directory and points
            // UNITY_STREAMING_ASSETS_PATH at it. The FilePath expected below shows the streaming
            // path is taken from that variable.
            var streaming = Path.Combine(DataDir, "StreamingAssets");
            Directory.CreateDirectory(Path.Combine(streaming, "Configs"));
            File.WriteAllText(Path.Combine(streaming, "Configs", "TestConfig.json"), "{\"ServerUrl\":\"http://127.0.0.1:1\",\"Retries\":4}");
            Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", streaming);
            try
            {
                // Adding the component is expected to load the file at once. The file name follows
                // the class name, keys in the file set the matching statics, and Unset keeps 2.5.
                var config = new GameObject("Config").AddComponent<TestConfig>();
                Assert.Equal(streaming + "/Configs/TestConfig.json", config.FilePath);
                Assert.Equal("http://127.0.0.1:1", TestConfig.ServerUrl);
                Assert.Equal(4, TestConfig.Retries);
                Assert.Equal(2.5f, TestConfig.Unset);

                // On Android the path moves under persistentDataPath, where no file was written,
                // so a "TestConfig File Not Exists" log entry is expected.
                Stubs.Devices.Platform(RuntimePlatform.Android);
                var onPhone = new GameObject("Config2").AddComponent<TestConfig>();
                Assert.StartsWith(Application.persistentDataPath, onPhone.FilePath);
                Assert.Contains(Stubs.Log.All, e => e.message.StartsWith("TestConfig File Not Exists"));
            }
            finally
            {
                // Runs even when an assertion fails, because the environment variable and the
                // statics are process-wide.
                Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", null);
                TestConfig.ServerUrl = "default";
                TestConfig.Retries = 1;
            }
        }

        [Fact]
        public void NotificationCenterPushesToMatchingSignaturesOnly()
        {
            // Five handlers with different parameter lists share key "k". Each push must reach
            // only the handler whose parameter types match its arguments.
            var center = new NotificationCenter();
            var got = new List<string>();
            UnityEngine.Events.UnityAction none = () => got.Add("0");
            center.Register("k", none);
            center.Register<int>("k", a => got.Add("1:" + a));
            center.Register<int, string>("k", (a, b) => got.Add("2:" + a + b));
            center.Register<int, int, int>("k", (a, b, c) => got.Add("3:" + (a + b + c)));
            center.Register<int, int, int, int>("k", (a, b, c, d) => got.Add("4:" + (a + b + c + d)));
            center.Push("k");
            center.Push("k", 5);
            // 5L is a long, so it matches no handler and adds nothing. Pushing "other" adds
            // nothing either, which is why got has exactly five entries.
            center.Push("k", 5L);
            center.Push("k", 1, "x");
            center.Push("k", 1, 2, 3);
            center.Push("k", 1, 2, 3, 4);
            center.Push("other");
            Assert.Equal(new[] { "0", "1:5", "2:1x", "3:6", "4:10" }, got);

            // The no-argument handler is kept in a variable so that the same delegate instance can
            // be passed to Unregister.
            center.Unregister("k", none);
            center.Push("k");
            Assert.Equal(5, got.Count);
            center.UnregisterAll();
            center.Push("k", 5);
            Assert.Equal(5, got.Count);
        }

        [Fact]
        public void TextureLoaderDownloadsOnceReusesByUrlAndReportsFailures()
        {
            var tex = new Texture2D(3, 2);
            tex.SetPixel(2, 1, Color.red);
            var png = tex.EncodeToPNG();
            // The local server returns a 3x2 PNG with a red pixel at (2, 1) for /ok.png and a 404
            // for any other path.
            using var http = new LocalHttp(r => r.Path == "/ok.png" ? (200, "image/png", png) : LocalHttp.Text(404, "{}"));
            var loader = new Loader<TextureLoadTask>(10);
            var results = new List<Texture2D>();
            loader.Load(http.Url + "ok.png", t => results.Add(t.GetResult<Texture2D>()));
            Assert.True(Stubs.Player.RunUntil(() => results.Count == 1));
            // The count is 2 right after this call, without stepping a frame. So a finished task
            // for the same URL answers at once with the same Texture2D instance.
            loader.Load(http.Url + "ok.png", t => results.Add(t.GetResult<Texture2D>()));
            Assert.Equal(2, results.Count);
            Assert.Same(results[0], results[1]);
            Assert.Equal((3, 2), (results[0].width, results[0].height));
            Assert.Equal(Color.red, results[0].GetPixel(2, 1));

            int failures = 0;
            loader.Load(http.Url + "gone.png", t => Assert.Fail("no success"), t => failures++);
            Assert.True(Stubs.Player.RunUntil(() => failures == 1));
            // A failed task is not kept under its URL, so the next load of gone.png makes a new
            // request. That gives three requests in all: one for ok.png and two for gone.png.
            Assert.False(loader.TryGetTask(http.Url + "gone.png", out _));
            loader.Load(http.Url + "gone.png", null, t => failures++);
            Assert.True(Stubs.Player.RunUntil(() => failures == 2));
            Assert.Equal(3, http.Requests.Count);
        }

        [Fact]
        public void BackKeyRunsTheNewestActionOnAndroidAndUndoRedoReplays()
        {
            // Key "a" is added twice. The first Escape runs "b", the newest action. Once "b" is
            // removed, the second Escape runs the first "a" action, not "dup", so adding an
            // existing key does not replace its action.
            Stubs.Devices.Platform(RuntimePlatform.Android);
            var ran = new List<string>();
            AndroidInputManager.AddAction("a", () => ran.Add("a"));
            AndroidInputManager.AddAction("b", () => ran.Add("b"));
            AndroidInputManager.AddAction("a", () => ran.Add("dup"));
            Stubs.Player.Step();
            Stubs.Devices.Tap(KeyCode.Escape);
            AndroidInputManager.RemoveAction("b");
            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.Equal(new[] { "b", "a" }, ran);

            int value = 0, changes = 0;
            var undo = new UndoManager { didChangeAction = () => changes++ };
            // The second lambda is the action applied and the first undoes it. Passing true
            // applies it at once, so value goes 0 → 1 → 11.
            undo.Register(new Invocation(() => value -= 1, () => value += 1), true);
            undo.Register(new Invocation(() => value -= 10, () => value += 10), true);
            Assert.Equal(11, value);
            undo.Undo();
            undo.Undo();
            // Only two entries exist, so this third Undo changes nothing.
            undo.Undo();
            Assert.Equal(0, value);
            undo.Redo();
            Assert.Equal(1, value);
            Assert.True(undo.isCanRedo);
            undo.Register(new Invocation(() => value -= 100, () => value += 100));
            Assert.False(undo.isCanRedo);
            Assert.Equal(1, value);
            // Six changes: two registrations, two real undos, one redo and the last registration.
            // The empty Undo does not count, and registering without true does not apply the
            // action, so value stays 1.
            Assert.Equal(6, changes);
        }

        [Fact]
        public void BackKeyIsIgnoredOffAndroid()
        {
            // The platform is not set to Android here, so Escape runs nothing.
            var ran = new List<string>();
            AndroidInputManager.AddAction("a", () => ran.Add("a"));
            Stubs.Player.Step();
            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.Empty(ran);
        }

        [Fact]
        public void ClickWrappersHoldTheCooldownAndKeepTheOriginalListeners()
        {
            var button = Ui("Button").AddComponent<Button>();
            var clicks = new List<string>();
            button.onClick.AddListener(() => clicks.Add("origin"));
            button.AddListenerWithCD(() => clicks.Add("cd"), 0.5f);
            button.AddNormalListener(() => clicks.Add("normal"));
            Stubs.Player.Run(1f);
            Stubs.UI.Click(button);
            Stubs.Player.Run(0.3f);
            Stubs.UI.Click(button);
            Stubs.Player.Run(0.3f);
            Stubs.UI.Click(button);
            // The clicks come at 1.0, 1.3 and 1.6 s. The cooldown listener fires on the first and
            // third clicks but not the second, which is only 0.3 s after the first. The order
            // shows that both wrapper listeners run before the listener added directly.
            Assert.Equal(new[] { "cd", "normal", "origin", "normal", "origin", "cd", "normal", "origin" }, clicks);

            clicks.Clear();
            button.ReSetClick(() => clicks.Add("reset"));
            // After this, no listener is left at all, including the one added directly with
            // AddListener.
            button.RemoveAllListeners();
            Stubs.UI.Click(button);
            Assert.Empty(clicks);

            var toggle = Ui("Toggle").AddComponent<Toggle>();
            var states = new List<string>();
            toggle.onValueChanged.AddListener(v => states.Add("origin" + v));
            toggle.ReSetClick(v => states.Add("first" + v));
            // The second ReSetClick replaces the first. The listener added directly still runs,
            // after it.
            toggle.ReSetClick(v => states.Add("second" + v));
            Stubs.UI.Click(toggle);
            Assert.Equal(new[] { "secondTrue", "originTrue" }, states);
        }

        [Fact]
        public void CoroutineHelpersRunLaterNextFrameUntilAndWhile()
        {
            // An Image is used only as a MonoBehaviour host for the coroutine extensions.
            var host = new GameObject("Host").AddComponent<Image>();
            var log = new List<string>();
            host.ExecuteNextFrame(() => log.Add("next:" + Time.frameCount));
            host.ExecuteLater(() => log.Add("later"), 0.5f);
            bool flag = false;
            host.ExecuteUntil(() => log.Add("until"), () => flag);
            int count = 0;
            host.ExecuteWhile(() => count++, 0.1f, () => count < 3);
            int startFrame = Time.frameCount;
            Stubs.Player.Step();
            Assert.Equal("next:" + (startFrame + 1), log[0]);
            // With timeScale at 0, "later" still fires and the 0.1 s loop still counts up to 3. So
            // these delays are expected to follow unscaled time.
            Time.timeScale = 0;
            Stubs.Player.Run(0.6f);
            Assert.Contains("later", log);
            Assert.Equal(3, count);
            Assert.DoesNotContain("until", log);
            flag = true;
            Stubs.Player.Step();
            Assert.Contains("until", log);

            var tcs = new TaskCompletionSource<int>();
            bool finished = false;
            host.StartCoroutine(Wait());
            System.Collections.IEnumerator Wait()
            {
                // AsIEnumerator lets a coroutine wait on a Task. It stays suspended for three
                // frames while the task is pending and finishes within two frames of SetResult.
                yield return tcs.Task.AsIEnumerator();
                finished = true;
            }
            Stubs.Player.Step(3);
            Assert.False(finished);
            tcs.SetResult(1);
            Stubs.Player.Step(2);
            Assert.True(finished);
        }
    }
}
