/*
 * Covers the menu's settings screens. These are the app settings panel (language, horizon line,
 * two volume sliders and quality presets), the user-settings view that saves name and region
 * through the test backend, and the recorded-video library with its player and exporter. Views are
 * assembled inactive with their fields filled by hand, then activated and stepped so their
 * start-up code runs. Several steps change process-wide state: the language, the pause manager and
 * files under DataDir. The app test puts the language and the pause back at its end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drone;
using I2.Loc;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Menu
{
    public class SettingsTests : GameTest
    {
        /// <summary>
        /// Volume sliders run from -80 to 20 dB. The panels show value + 80, so -10 reads 70 and
        /// -20 reads 60.
        /// </summary>
        private static Slider VolumeSlider(string name, Transform parent)
        {
            var s = Ui(name, parent).AddComponent<Slider>();
            s.minValue = -80;
            s.maxValue = 20;
            return s;
        }

        [Fact]
        public void AppSettingsApplyLanguageHorizonVolumesAndQuality()
        {
            Manager(false);
            var audioGo = new GameObject("AudioManager");
            // The manager is activated only after its mixer is assigned, so its start-up code
            // finds the mixer.
            audioGo.SetActive(false);
            var audio = audioGo.AddComponent<AudioManager>();
            audio.audioMixer = new AudioMixer();
            audioGo.SetActive(true);
            // The fly volume is stored before the panel exists, so the later assert checks that
            // the panel reads it back on start.
            CacheManager.SetFlyVolume(-10);
            Stubs.Player.Step();

            var hub = Ui("SettingView");
            hub.SetActive(false);
            var setting = hub.AddComponent<SettingView>();
            setting.contentTrans = (RectTransform)Ui("Content", hub.transform).transform;
            setting.canvasGroup = hub.AddComponent<CanvasGroup>();
            var library = Ui("Library", hub.transform).AddComponent<RecordedVideoLibraryView>();
            library.content = Ui("Content", library.transform).transform;
            setting.recordedVideoLibraryView = library;
            var root = Ui("AppSettingView", hub.transform);
            var app = root.AddComponent<AppSettingView>();
            app.topTrans = (RectTransform)Ui("Top", root.transform).transform;
            app.bottomTrans = (RectTransform)Ui("Bottom", root.transform).transform;
            app.canvasGroup = root.AddComponent<CanvasGroup>();
            app.backgroundMusicSlider = VolumeSlider("Bgm", root.transform);
            app.backgroundMusicText = Label("BgmText", root.transform);
            app.flyMusicSlider = VolumeSlider("Fly", root.transform);
            app.flyMusicText = Label("FlyText", root.transform);
            app.languageDropdown = Drop("Language", root.transform);
            app.hLineDropdown = Drop("HLine", root.transform, "显示", "隐藏");
            app.pcSettingsDropdown = Drop("Quality", root.transform, "极低", "低", "中", "高", "自定义");
            app.backBtn = Btn("Back", root.transform);
            setting.views = new List<UIView> { app };
            setting.buttons = new List<CustomButton> { Custom("AppSettings", hub.transform, 0) };
            hub.SetActive(true);
            // Init runs with the hub already active. The Step lets the views finish their start-up
            // before the first asserts.
            setting.Init();
            Stubs.Player.Step();

            Assert.Equal(new[] { "Chinese", "English" }, app.languageDropdown.options.Select(o => o.text));
            Assert.Equal(-10f, app.flyMusicSlider.value);
            Assert.Equal("70", app.flyMusicText.text);
            // Before any choice is made, the quality level is 1 and the active URP asset's render
            // scale is 0.75.
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            var urp = (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;
            Assert.Equal(0.75f, urp.renderScale);

            Stubs.UI.Click(setting.buttons[0]);
            Assert.True(app.IsShow);
            // The language dropdown opens at index 0, the Chinese option.
            Assert.Equal(0, app.languageDropdown.value);
            // Choosing English changes the live localisation language and stores it under the
            // Language preference key.
            Stubs.UI.ChooseOption(app.languageDropdown, 1);
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            Assert.Equal("English", PlayerPrefs.GetString("Language"));
            // Index 1 is the second option, so the horizon-line flag in CacheManager turns false.
            Stubs.UI.ChooseOption(app.hLineDropdown, 1);
            Assert.False(CacheManager.GetHLineDisplay());
            // Moving the slider writes the mixer's BackgroundVolume parameter and the cache at
            // once: -20 dB, shown as 60.
            app.backgroundMusicSlider.value = -20;
            Assert.True(audio.audioMixer.GetFloat("BackgroundVolume", out var bgm));
            Assert.Equal(-20f, bgm);
            Assert.Equal(-20f, CacheManager.GetBackgroundVolume());
            Assert.Equal("60", app.backgroundMusicText.text);
            // The first preset lowers both the quality level and the render scale, and records its
            // index, 0, in PlayerPrefs.
            Stubs.UI.ChooseOption(app.pcSettingsDropdown, 0);
            Assert.Equal((0, 0.25f, 0), (QualitySettings.GetQualityLevel(), urp.renderScale, PlayerPrefs.GetInt("PCSettingsIndex3")));
            Stubs.UI.Click(app.backBtn);
            Assert.False(app.IsShow);
            Stubs.Devices.Tap(KeyCode.Escape);
            Stubs.UI.Click(setting.buttons[0]); // Escape closes it while the pause menu holds the game at zero time scale
            JALSALOR.Foundation.MonoSingleton<TimeScaleManager>.Instance.RequestPause();
            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.False(app.IsShow);
            // The pause and the language are process-wide, so both are restored for the tests that
            // follow.
            JALSALOR.Foundation.MonoSingleton<TimeScaleManager>.Instance.ReleasePause();
            LocalizationManager.CurrentLanguage = "Chinese";
        }

        /// <summary>Logs the account in and builds the user-settings view as the menu scene holds it.</summary>
        private static UserSettingView UserSettings(string user, out RegionSelectorUI selector, out Text error)
        {
            // Waits up to five seconds for the login's success callback. The failure callback does
            // nothing, so a failed login shows up as this assert failing.
            Manager(true);
            bool done = false;
            UserCenter.Instance.Login(user, "pw", () => done = true, (c, m) => { });
            Assert.True(Stubs.Player.RunUntil(() => done, 5));

            var root = Ui("UserSettingView");
            // Kept inactive while its fields, including errorText filled through Set, are
            // assigned; it is then activated and stepped once.
            root.SetActive(false);
            var view = root.AddComponent<UserSettingView>();
            view.canvasGroup = root.AddComponent<CanvasGroup>();
            error = Label("Error", root.transform);
            Set(view, "errorText", error);
            selector = Ui("Region", root.transform).AddComponent<RegionSelectorUI>();
            // The province and city lists come from the RegionData asset loaded from Resources.
            selector.regionData = Resources.Load<RegionDataSO>("RegionData");
            selector.provinceDropdown = Drop("Province", selector.transform);
            selector.cityDropdown = Drop("City", selector.transform);
            view.regionSelector = selector;
            view.userNameInput = Ui("Name", root.transform).AddComponent<InputField>();
            view.saveBtn = Btn("Save", root.transform);
            view.closeBtn = Btn("Close", root.transform);
            root.SetActive(true);
            Stubs.Player.Step();
            return view;
        }

        [Fact]
        public void UserSettingsChangeNameAndRegionThroughTheServer()
        {
            using var backend = new Backend(DataDir);
            // The seeded region is a province and a city written together, which ShowView splits
            // apart below.
            backend.Server.SeedAccount("ace@x.com", "pw", true, region: "广东省深圳市");
            var view = UserSettings("ace@x.com", out var selector, out var error);
            var saved = new List<string>();
            view.OnSaveEvent.AddListener(saved.Add);
            Assert.Equal("其他", selector.provinceDropdown.options.Last().text);

            // Opening the view fills the name field from the account and sets the province and
            // city dropdowns from the stored region.
            view.ShowView();
            Assert.Equal("ace@x.com", view.userNameInput.text);
            Assert.Equal("广东省", selector.provinceDropdown.captionText.text);
            Assert.Equal("深圳市", selector.cityDropdown.options[selector.cityDropdown.value].text);

            // A name of only spaces counts as empty. The error label is shown and OnSaveEvent is
            // not raised, as the single entry in saved later shows.
            Stubs.UI.Type(view.userNameInput, "   ");
            Stubs.UI.Click(view.saveBtn);
            Assert.Equal("用户名不能为空", error.text);
            Assert.True(error.gameObject.activeSelf);

            Stubs.UI.Type(view.userNameInput, "Ace");
            Stubs.UI.ChooseOption(selector.provinceDropdown, selector.provinceDropdown.options.FindIndex(o => o.text == "浙江省"));
            // The city list of the newly chosen province starts with an extra entry before the
            // real cities.
            Assert.Equal("无", selector.cityDropdown.options[0].text);
            Stubs.UI.ChooseOption(selector.cityDropdown, selector.cityDropdown.options.FindIndex(o => o.text == "杭州市"));
            // Saving raises OnSaveEvent with the new name at once, while the server update arrives
            // later. The account then holds name Ace and the province and city joined.
            Stubs.UI.Click(view.saveBtn);
            Assert.Equal(new[] { "Ace" }, saved);
            Assert.True(Stubs.Player.RunUntil(() => UserCenter.Instance.UserInfo.name == "Ace" && UserCenter.Instance.UserInfo.region == "浙江省杭州市", 5));
            // After a successful save the view hides itself within a second.
            Assert.True(Stubs.Player.RunUntil(() => !view.IsShow, 1));

            view.ShowView();
            // Half a second lets the opening finish before the province is changed.
            Stubs.Player.Run(0.5f);
            Stubs.UI.ChooseOption(selector.provinceDropdown, selector.provinceDropdown.options.FindIndex(o => o.text == "北京市"));
            // Disposing the backend takes the server down, so the next save fails. The error label
            // appears, the account keeps its old region, and the view stays open at full opacity.
            backend.Dispose();
            Stubs.UI.Click(view.saveBtn);
            Assert.True(Stubs.Player.RunUntil(() => error.gameObject.activeSelf, 5));
            Assert.Equal("浙江省杭州市", UserCenter.Instance.UserInfo.region);
            Stubs.Player.Run(0.5f);
            Assert.Equal((true, 1f), (view.IsShow, view.canvasGroup.alpha));
        }

        [Fact]
        public void UserSettingsSaveForAnAccountInTheFirstProvince()
        {
            using var backend = new Backend(DataDir);
            // Seeded without a region.
            backend.Server.SeedAccount("crane@x.com", "pw", true);
            var view = UserSettings("crane@x.com", out _, out _);
            view.ShowView();
            Stubs.UI.Type(view.userNameInput, "Crane");
            Stubs.UI.Click(view.saveBtn);
            Assert.True(Stubs.Player.RunUntil(() => UserCenter.Instance.UserInfo.name == "Crane", 5));
            // With no region chosen, the saved region is the first province in the list.
            Assert.Equal("北京市", UserCenter.Instance.UserInfo.region);
            NoExceptions();
        }

        [Fact]
        public void RecordedVideosPlayDeleteAndExport()
        {
            Manager(false);
            var dir = Path.Combine(DataDir, "Captures");
            Directory.CreateDirectory(dir);
            // Writes a 40-byte file that holds only an mvhd box header: the type at offset 4, the
            // timescale's low byte at 23 (100) and the duration's low byte at 27 (seconds × 100).
            // Duration divided by timescale gives the length in seconds. Lengths above 2 seconds
            // would overflow that byte.
            string Video(string name, uint seconds)
            {
                var path = Path.Combine(dir, name);
                var bytes = new byte[40];
                System.Text.Encoding.ASCII.GetBytes("mvhd").CopyTo(bytes, 4);
                bytes[23] = 100;
                bytes[27] = (byte)(seconds * 100);
                File.WriteAllBytes(path, bytes);
                return path;
            }
            // a lasts 2 seconds and b lasts 1 second, which the player later reports as 60 and 30
            // frames.
            var a = Video("a.mp4", 2);
            var b = Video("b.mp4", 1);
            Directory.CreateDirectory(Path.GetDirectoryName(ScreenCaptureTool.MetadataPath));
            // JsonUtility serialises an object, not a bare list, so the capture list is wrapped in
            // Captures.
            File.WriteAllText(ScreenCaptureTool.MetadataPath,
                JsonUtility.ToJson(new Captures { captures = { new ScreenCaptureTool.CaptureSaveData { name = "A", path = a }, new ScreenCaptureTool.CaptureSaveData { name = "B", path = b } } }));

            var root = Ui("Library");
            root.SetActive(false);
            var library = root.AddComponent<RecordedVideoLibraryView>();
            library.content = Ui("Content", root.transform).transform;
            library.libraryPanel = root;
            var prefab = Stubs.Assets.NewPrefab("Item");
            prefab.AddComponent<RectTransform>();
            var item = prefab.AddComponent<RecordedVideoItem>();
            item.nameLabel = Label("Name", prefab.transform);
            item.playButton = Btn("Play", prefab.transform);
            item.deleteButton = Btn("Delete", prefab.transform);
            item.exportButton = Btn("Export", prefab.transform);
            library.itemPrefab = item;
            var playerGo = Ui("Player");
            playerGo.SetActive(false);
            var controller = playerGo.AddComponent<VideoPlayerController>();
            controller.videoPlayer = playerGo.AddComponent<VideoPlayer>();
            controller.progressSlider = Ui("Progress", playerGo.transform).AddComponent<Slider>();
            library.videoPlayerController = controller;
            root.SetActive(true);
            Stubs.Player.Step();
            // On start the library reads the metadata and lists the captures in the order they
            // were written.
            Assert.Equal(new[] { "A", "B" }, library.currentItems.Select(i => i.nameLabel.text));

            // Playing hides the library panel and shows the player.
            Stubs.UI.Click(library.currentItems[0].playButton);
            Assert.False(root.activeSelf);
            Assert.True(playerGo.activeSelf);
            // Two frames let the player prepare before frameCount is read. 60 frames over 2
            // seconds is 30 per second.
            Stubs.Player.Step(2);
            Assert.Equal(60ul, controller.videoPlayer.frameCount);
            controller.TogglePlayPause(true);
            Stubs.Player.Run(1f);
            // One second of a two-second clip puts the progress at 0.5.
            Assert.Equal(0.5f, controller.progressSlider.value, 1);
            Stubs.Devices.Press(KeyCode.Mouse0);
            Stubs.Player.Step();
            // With the mouse held, setting the slider seeks the player: 0.25 × 60 gives frame 15.
            controller.progressSlider.value = 0.25f;
            Assert.Equal(15, controller.videoPlayer.frame);
            Stubs.Devices.Release(KeyCode.Mouse0);
            controller.TogglePlayPause(false);
            // While paused, half a second passes and the frame stays at 15.
            Stubs.Player.Run(0.5f);
            Assert.Equal(15, controller.videoPlayer.frame);

            // Back in the library, the second recording plays from its start with its own length.
            root.SetActive(true);
            Stubs.UI.Click(library.currentItems[1].playButton);
            controller.TogglePlayPause(true);
            Stubs.Player.Run(0.25f);
            // b's 30 frames replace a's 60, and a quarter second of a one-second clip puts the
            // progress near 0.25.
            Assert.Equal(30ul, controller.videoPlayer.frameCount);
            Assert.InRange(controller.progressSlider.value, 0.2f, 0.3f);

            root.SetActive(true);
            Stubs.Player.Step();
            var target = Path.Combine(DataDir, "export.mp4");
            // The chosen path answers only the next save dialog. The first export writes the file;
            // the second finds no path and logs the cancel message.
            Stubs.Dialogs.ChooseSavePath(target);
            Stubs.UI.Click(library.currentItems[1].exportButton);
            Assert.True(File.Exists(target));
            Stubs.UI.Click(library.currentItems[1].exportButton);
            Assert.Contains(Stubs.Log.All, e => e.message == "用户取消了导出操作");

            // Deleting removes the video file and its metadata entry. The Step lets the destroyed
            // row leave content.
            Stubs.UI.Click(library.currentItems[0].deleteButton);
            Stubs.Player.Step();
            Assert.False(File.Exists(a));
            Assert.Equal(new[] { "B" }, ScreenCaptureTool.LoadAllCaptureData().Select(c => c.name));
            Assert.Single(library.currentItems);
            Assert.Equal(1, library.content.childCount);
        }

        /// <summary>
        /// Serializable so that JsonUtility writes its public captures field.
        /// </summary>
        [System.Serializable]
        private class Captures
        {
            public List<ScreenCaptureTool.CaptureSaveData> captures = new List<ScreenCaptureTool.CaptureSaveData>();
        }
    }
}
