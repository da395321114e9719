/*
 * xUnit checks on device and login gates, each driving real game components through the engine
 * stubs: Stubs.Player advances frames or seconds, Stubs.UI types and clicks, and Stubs.Scenes
 * registers scenes that loads can reach. Views are assembled in code on an inactive root and
 * switched on only once every field is wired, so they wake with their references in place. One
 * test simulates HID devices whose manufacturer string carries an activation code and follows that
 * code into the activation and registration fields. Another watches the splash flag in wall-clock
 * time and checks that the Android helpers keep their data when instantiated.
 */
using System.Collections.Generic;
using System.Text;
using Drone;
using Host;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Device
{
    public class DeviceChecksTests : GameTest
    {
        /// <summary>
        /// Manager(false) from the Menu helpers comes first; the view's fields are filled while the
        /// root is inactive, and the closing Step runs one frame so the view has started before the
        /// test touches it.
        /// </summary>
        private CdkLoginView CdkLogin(bool isLoad)
        {
            Manager(false);
            var root = Ui("CdkLoginView");
            root.SetActive(false);
            var v = root.AddComponent<CdkLoginView>();
            v.canvasGroup = root.AddComponent<CanvasGroup>();
            v.usernameIF = Ui("Code", root.transform).AddComponent<InputField>();
            v.loginButton = Btn("Login", root.transform);
            v.loginError = Label("Error", root.transform);
            v.exitBtn = Btn("Exit", root.transform);
            v.toastView = Toast(root.transform);
            v.isLoad = isLoad;
            root.SetActive(true);
            Stubs.Player.Step();
            return v;
        }

        [Fact]
        public void AccessCodeLoginRefusesWrongCodesAndKeepsItsShortcuts()
        {
            // An empty scene under this name gives the successful login somewhere to go, so the
            // last assertion can read the active scene's name.
            Stubs.Scenes.Register("EVRENOTestScene", () => { });
            var view = CdkLogin(false);
            int entered = 0;
            view.onLoginSuccessEvent.AddListener(() => entered++);
            // Half a second with no input shows that, with isLoad false, the view does not enter
            // by itself.
            Stubs.Player.Run(0.5f);
            Assert.Equal(0, entered);
            Stubs.UI.Type(view.usernameIF, "123456");
            Stubs.UI.Click(view.loginButton);
            Assert.True(view.loginError.gameObject.activeSelf);
            Assert.Equal("登录码错误", view.loginError.text);
            Assert.Equal(0, entered);
            // "Admin" is accepted where "123456" was refused; one more frame passes before the
            // active scene is read.
            Stubs.UI.Type(view.usernameIF, "Admin");
            Stubs.UI.Click(view.loginButton);
            Stubs.Player.Step();
            Assert.Equal("EVRENOTestScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AccessCodeLoginEntersByItselfWhenLoadIsSet()
        {
            // With isLoad true the view enters on its own within 0.2 s, exactly once, hides itself
            // and leaves the user named "admin" in EVRENO mode.
            var view = CdkLogin(true);
            int entered = 0;
            view.onLoginSuccessEvent.AddListener(() => entered++);
            Stubs.Player.Run(0.2f);
            Assert.Equal(1, entered);
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal("admin", UserCenter.Instance.UserInfo.name);
            Assert.True(GameManager.Instance.isEvreno);
        }

        [Fact]
        public void DeviceWhitelistQuitsUnlistedMachinesAfterTheTip()
        {
            // Each helper's UUIDs and Tip are set while its object is inactive, so both are in
            // place when it wakes.
            UUIDHelper Helper(List<string> ids)
            {
                var go = new GameObject("UUID");
                go.SetActive(false);
                var h = go.AddComponent<UUIDHelper>();
                h.UUIDs = ids;
                h.Tip = Ui("Tip");
                h.Tip.SetActive(false);
                go.SetActive(true);
                return h;
            }
            // The whitelist holds this machine's own SystemInfo.deviceUniqueIdentifier, so after 6
            // s no tip shows and no quit is requested.
            var listed = Helper(new List<string> { SystemInfo.deviceUniqueIdentifier });
            Stubs.Player.Run(6f);
            Assert.False(listed.Tip.activeSelf);
            Assert.False(Stubs.Player.QuitRequested);

            var other = Helper(new List<string> { "someone-else" });
            // For an unlisted machine the tip shows within 1 s but the quit comes only after
            // another 4.5 s, 5.5 s in all.
            Stubs.Player.Run(1f);
            Assert.True(other.Tip.activeSelf);
            Assert.False(Stubs.Player.QuitRequested);
            Stubs.Player.Run(4.5f);
            Assert.True(Stubs.Player.QuitRequested);
        }

        /// <summary>A manufacturer string as the USB descriptor gives it: two ASCII bytes packed in each UTF-16 unit.</summary>
        private static string Garbled(string ascii)
        {
            // Packs pairs of characters into one UTF-16 unit, low byte first: "AB" gives 0x41 |
            // 0x42 << 8 = 0x4241; an odd last character stands alone, so the 13 letters of
            // "KEYBOARDMAKER" give 7 units.
            var sb = new StringBuilder();
            for (int i = 0; i < ascii.Length; i += 2)
                sb.Append((char)(ascii[i] | (i + 1 < ascii.Length ? ascii[i + 1] << 8 : 0)));
            return sb.ToString();
        }

        [Fact]
        public void UsbControllerCodePrefillsTheActivationFields()
        {
            var s = StartScene.Load(true);
            Stubs.Player.Step();
            s.userActiveView.Show();
            Stubs.Player.Step();
            Assert.False(s.userActiveView.hidDeviceActivePanel.activeSelf);
            // With no HID device attached the lookup returns "" and the activation panel stays
            // hidden.
            Assert.Equal("", HIDDeviceMgr.Instance.FindDeviceManufacturer());
            s.userActiveView.Hide();

            Stubs.Devices.AttachHid("Keyboard", Garbled("KEYBOARDMAKER"));
            Stubs.Devices.AttachHid("StartRC Transmitter", Garbled("0123456789ABCDEF0123456789ABCD"));
            // Only the "StartRC Transmitter" product should match "startrc"; the test expects its
            // 30 code characters back with "00" after them, 32 characters in all.
            Assert.Equal("0123456789ABCDEF0123456789ABCD00", HIDDeviceMgr.Instance.FindDeviceManufacturer("startrc", 30, 32));

            s.userActiveView.Show();
            Stubs.Player.Step();
            // Once a matching device is attached, showing the view opens the HID panel, and
            // confirming copies the code into activeCodeIF and closes the panel.
            Assert.True(s.userActiveView.hidDeviceActivePanel.activeSelf);
            Stubs.UI.Click(s.userActiveView.hidDeviceActiveConfirmBtn);
            Assert.Equal("0123456789ABCDEF0123456789ABCD00", s.userActiveView.activeCodeIF.text);
            Assert.False(s.userActiveView.hidDeviceActivePanel.activeSelf);

            // The register view must prefill the same code through its own panel and confirm
            // button.
            s.registerView.Show("a@x.com", "pw");
            Stubs.Player.Step();
            Assert.True(s.registerView.hidDeviceActivePanel.activeSelf);
            Stubs.UI.Click(s.registerView.hidDeviceActiveConfirmBtn);
            Assert.Equal("0123456789ABCDEF0123456789ABCD00", s.registerView.activeCodeIF.text);
        }

        [Fact]
        public void SplashStopsBeforeTheFirstSceneAndAndroidPartsHoldTheirData()
        {
            // The flag starts false and turns true only after the first scene load; SpinWait polls
            // it in wall-clock time.
            Assert.False(SplashScreen.isFinished);
            Stubs.Scenes.Register("First", () => { });
            Stubs.Scenes.Load("First");
            Assert.True(SpinWait(() => SplashScreen.isFinished));

            var hide = new GameObject("Hide").AddComponent<AndroidHideList>();
            hide.HideList.Add(new GameObject("A"));
            hide.HideAnimationList.Add(hide.gameObject.AddComponent<Animation>());
            var terrain = new GameObject("Terrain").AddComponent<AndroidTerrainDataMgr>();
            // The copy must carry the serialized treeDisplayPercentage of 10, read by field name.
            var copy = Object.Instantiate(terrain);
            Assert.Equal(10f, Get<float>(copy, "treeDisplayPercentage"));
            // The copy keeps the one GameObject in HideList.
            Assert.Single(Object.Instantiate(hide).HideList);
        }

        /// <summary>
        /// Polls every 5 ms for up to 2000 ms, then checks once more, so a condition that turns
        /// true at the deadline still passes.
        /// </summary>
        private static bool SpinWait(System.Func<bool> done)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 2000) System.Threading.Thread.Sleep(5);
            return done();
        }
    }
}
