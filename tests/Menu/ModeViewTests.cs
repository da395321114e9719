/*
 * Drives the main menu and each flight-mode view through clicks and dropdown choices, then checks
 * what they write into the GameManager and which scene ends up active. Each test first makes a
 * GameManager with Manager and then builds a view by hand. For mode views it fills the shared
 * parts through Common and calls Init and Show, then steps once. Scenes registers the scene names
 * a test may load, and Loaded compares them with the active scene. Loads are awaited with
 * RunUntil, while rejected choices are checked through the log and SceneLoader.isLoading.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Menu
{
    public class ModeViewTests : GameTest
    {
        /// <summary>
        /// Gathers each scene name whose registered callback has run.
        /// </summary>
        private readonly List<string> _built = new List<string>();

        private void Scenes(params string[] names)
        {
            foreach (var n in names)
            {
                // A per-iteration copy, so each callback captures its own name.
                var name = n;
                Stubs.Scenes.Register(name, () => _built.Add(name));
            }
        }

        private bool Loaded(string name) => SceneManager.GetActiveScene().name == name;

        /// <summary>
        /// The shared mode-view fields are set by name rather than assigned, and the start button
        /// is handed back so the test can click it.
        /// </summary>
        private static void Common(UIView view, GameObject root, out CustomButton start)
        {
            Set(view, "contentTrans", (RectTransform)Ui("Content", root.transform).transform);
            Set(view, "canvasGroup", root.AddComponent<CanvasGroup>());
            Set(view, "bgImage", Ui("Bg", root.transform).AddComponent<Image>());
            start = Custom("Start", root.transform);
            Set(view, "startBtn", start);
        }

        private static MainView MainMenu()
        {
            var root = Ui("MainView");
            // The root stays inactive while fields are filled, so the view's start-up only sees a
            // fully wired menu once it is activated below.
            root.SetActive(false);
            var v = root.AddComponent<MainView>();
            v.leftMenu = (RectTransform)Ui("LeftMenu", root.transform).transform;
            v.canvasGroup = root.AddComponent<CanvasGroup>();
            v.infoBtn = Btn("Info", root.transform);
            v.infoBtnLabel = Label("InfoLabel", root.transform);
            v.versionLabel = Label("Version", root.transform);
            v.subViews = new List<UIView>();
            v.menuBtns = new List<CustomButton>();
            // Five sub-views and five menu buttons, button i carrying index i so that a click on
            // it selects sub-view i.
            for (int i = 0; i < 5; i++)
            {
                v.subViews.Add(Ui("Sub" + i, root.transform).AddComponent<UIView>());
                v.menuBtns.Add(Custom("Menu" + i, root.transform, i));
            }
            v.exitBtn = Custom("Exit", root.transform);
            v.toastView = Toast(root.transform);
            root.SetActive(true);
            Stubs.Player.Step(2);
            return v;
        }

        [Fact]
        public void MainMenuShowsTheUserAndSwitchesSubViews()
        {
            var gm = Manager(false);
            // Set before the menu is built, so the new menu opens on sub-view 2 and marks button 2
            // selected.
            gm.subViewIndex = 2;
            CacheManager.SetLastUsername("amy");
            Stubs.Devices.Version("2.3.4");
            var view = MainMenu();
            Assert.Equal("amy", view.infoBtnLabel.text);
            Assert.Equal("v 2.3.4", view.versionLabel.text);
            // With useNetwork off the fifth menu button is hidden; the online test expects it
            // shown.
            Assert.False(view.menuBtns[4].gameObject.activeSelf);
            Assert.True(view.subViews[2].gameObject.activeSelf);
            Assert.Equal(CustomButton.Status.Selected, view.menuBtns[2].status);

            Stubs.UI.Click(view.menuBtns[1]);
            // The click writes the choice back into the GameManager, which is what lets the
            // rebuilt menu below open on sub-view 1.
            Assert.Equal(1, gm.subViewIndex);
            Assert.True(view.subViews[1].gameObject.activeSelf);
            Assert.False(view.subViews[2].gameObject.activeSelf);
            Assert.Equal(CustomButton.Status.Normal, view.menuBtns[2].status);

            // Object.Destroy takes effect at the end of the frame, so the step comes before the
            // second menu is built.
            Object.Destroy(view.gameObject);
            Stubs.Player.Step();
            view = MainMenu();
            Assert.True(view.subViews[1].gameObject.activeSelf);
            Assert.False(view.subViews[0].gameObject.activeSelf);

            // Exiting goes through the toast; each half-second Run gives it time before and after
            // the confirm click, and only then is quit requested.
            Stubs.UI.Click(view.exitBtn);
            Stubs.Player.Run(0.5f);
            Stubs.UI.Click(view.toastView.confirmButton);
            Stubs.Player.Run(0.5f);
            Assert.True(Stubs.Player.QuitRequested);
        }

        [Fact]
        public void MainMenuShowsTheOnlineAccountName()
        {
            using var backend = new Backend(DataDir);
            backend.Server.SeedAccount("ace@x.com", "pw", true);
            Manager(true);
            bool done = false;
            // The error callback is ignored; the test waits with a limit of 5 for the success
            // callback to set done.
            UserCenter.Instance.Login("ace@x.com", "pw", () => done = true, (c, m) => { });
            Assert.True(Stubs.Player.RunUntil(() => done, 5));
            var v = MainMenu();
            Assert.Equal("ace@x.com", v.infoBtnLabel.text);
            Assert.True(v.menuBtns[4].gameObject.activeSelf);
        }

        [Fact]
        public void SingleFlightSetsTheSessionAndLoadsTheMap()
        {
            Scenes("Forest", "City");
            var gm = Manager(false);
            var view = ModeView<SingleModeView>(null, out var root);
            Common(view, root, out var start);
            // Six scene options, but the list below maps only options 0 and 2 to scenes.
            view.sceneDropdown = Drop("Scene", root.transform, "林间赛场", "林间赛场2", "城市建筑", "山间村庄", "室内穿越", "火星基地");
            view.droneDropdown = Drop("Drone", root.transform, "FPV", "FPV5", "General");
            view.modeDropdown = Drop("Mode", root.transform, "自由", "竞速");
            view.drones = Models(root.transform, 3);
            view.sceneSprites = Sprites(12);
            view.loadSceneNameList = new List<DataPair<int, string>>
            {
                new DataPair<int, string> { Value1 = 0, Value2 = "Forest" }, new DataPair<int, string> { Value1 = 2, Value2 = "City" }
            };
            view.loadingView = Loading(root.transform);
            view.Init();
            view.Show();
            Stubs.Player.Step();

            // Option 3 has no entry in loadSceneNameList, so Start must not begin a load; the
            // chosen value shows up in the log instead.
            Stubs.UI.ChooseOption(view.sceneDropdown, 3);
            Stubs.UI.Click(start);
            Assert.False(SceneLoader.isLoading);
            Assert.Contains(Stubs.Log.All, e => e.message.Contains("sceneDropdown.value=3"));

            Stubs.UI.ChooseOption(view.sceneDropdown, 2);
            Stubs.UI.ChooseOption(view.droneDropdown, 1);
            Stubs.UI.ChooseOption(view.modeDropdown, 1);
            Assert.True(view.drones[1].activeSelf && !view.drones[0].activeSelf);
            // With scene 2 and mode 1 chosen, the background is expected to be sceneSprites[5].
            Assert.Same(view.sceneSprites[5], view.bgImage.sprite);
            Stubs.UI.Click(start);
            // The scene name recorded is the display text of option 2, while the scene loaded is
            // the list's City entry for index 2.
            Assert.Equal((GameMode.Single, DroneType.FPV5, FlightStyle.Speed, 2, "城市建筑"),
                (gm.gameMode, gm.droneType, gm.flightStyle, gm.sceneIndex, gm.sceneName));
            Assert.Equal("FPV5", ConfigsManager.SelectDroneConfigKey);
            Assert.True(Stubs.Player.RunUntil(() => Loaded("City"), 3));
        }

        [Fact]
        public void TrainingAndCompetitionLoadTheirScenes()
        {
            Scenes("Tutorial2", "Race");
            var gm = Manager(false);
            // Set to General beforehand to show that showing the training view replaces it with
            // FPV.
            gm.droneType = DroneType.General;
            var training = ModeView<TrainingModeView>(null, out var root);
            Common(training, root, out var start);
            training.modeDropdown = Drop("Mode", root.transform, "基础", "进阶", "挑战");
            training.drones = Models(root.transform, 3);
            training.sceneSprites = Sprites(3);
            training.loadSceneNameList = new List<DataPair<int, string>> { new DataPair<int, string> { Value1 = 1, Value2 = "Tutorial2" } };
            training.Init();
            training.Show();
            Stubs.Player.Step();
            Assert.Equal(DroneType.FPV, gm.droneType);
            Assert.True(training.drones[1].activeSelf);
            // Mode option 1 matches the list entry with Value1 = 1, so the view records index 1
            // and loads Tutorial2.
            Stubs.UI.ChooseOption(training.modeDropdown, 1);
            Stubs.UI.Click(start);
            Assert.Equal((GameMode.Training, 1), (gm.gameMode, gm.trainingSceneIndex));
            Assert.True(Stubs.Player.RunUntil(() => Loaded("Tutorial2"), 3));

            // The competition view has no dropdowns; its list is keyed by scene name, and the
            // assertion below spells out its fixed settings, scene index 6 included.
            var competition = ModeView<CompetitionModeView>(null, out root);
            Common(competition, root, out start);
            competition.drones = Models(root.transform, 2);
            competition.sceneSprites = Sprites(1);
            competition.loadSceneNameList = new List<DataPair<string, string>> { new DataPair<string, string> { Value1 = "竞赛赛场", Value2 = "Race" } };
            competition.Init();
            competition.Show();
            Stubs.Player.Step();
            Stubs.UI.Click(start);
            Assert.Equal((GameMode.Competition, DroneType.FPV5, FlightStyle.Speed, 6, "竞赛赛场"),
                (gm.gameMode, gm.droneType, gm.flightStyle, gm.sceneIndex, gm.sceneName));
            Assert.True(Stubs.Player.RunUntil(() => Loaded("Race"), 3));
        }

        [Fact]
        public void EvrenoSetupAndSoccerPickerLoadTheirScenes()
        {
            Scenes("EVRENO", "Soccer");
            var gm = Manager(false);
            var evreno = ModeView<EVRENOTrainingModeView>(null, out var root);
            // This view is wired directly through its public fields rather than through Common.
            evreno.contentTrans = (RectTransform)Ui("Content", root.transform).transform;
            evreno.canvasGroup = root.AddComponent<CanvasGroup>();
            evreno.bgImage = Ui("Bg", root.transform).AddComponent<Image>();
            evreno.startBtn = Custom("Start", root.transform);
            evreno.sceneDropdown = Drop("Scene", root.transform, "考场");
            evreno.droneDropdown = Drop("Drone", root.transform, "A", "B");
            evreno.segmentedExaminationDropdown = Drop("Segment", root.transform, "一", "二", "三");
            // The second list entry is the exam-mode dropdown with four modes; option 3 hides
            // Start and shows the fourth panel, and option 2 brings Start back.
            evreno.sceneModeDropdownList = new List<Dropdown> { Drop("Mode0", root.transform, "x"), Drop("ExamMode", root.transform, "POS", "ALT", "BVLOS", "Instructor") };
            evreno.bgSpriteList = Sprites(1);
            evreno.drones = Models(root.transform, 6);
            evreno.DropdownPanel = Models(root.transform, 4);
            evreno.loadSceneNameList = new List<DataPair<int, string>> { new DataPair<int, string> { Value1 = 0, Value2 = "EVRENO" } };
            evreno.Init();
            evreno.Show(true);
            Stubs.Player.Step();
            Assert.Equal(DroneType.General, gm.droneType);
            Stubs.UI.ChooseOption(evreno.sceneModeDropdownList[1], 3);
            Assert.False(evreno.startBtn.gameObject.activeSelf);
            Assert.True(evreno.DropdownPanel[3].activeSelf && !evreno.DropdownPanel[0].activeSelf);
            Stubs.UI.ChooseOption(evreno.sceneModeDropdownList[1], 2);
            Assert.True(evreno.startBtn.gameObject.activeSelf);
            // Drone option 1 shows drones[5], while the GameManager records drone index 1.
            Stubs.UI.ChooseOption(evreno.droneDropdown, 1);
            Assert.True(evreno.drones[5].activeSelf);
            Stubs.UI.ChooseOption(evreno.segmentedExaminationDropdown, 2);
            Stubs.UI.Click(evreno.startBtn);
            // The segment option chosen (2) and the exam mode (option 2, BVLOS) end up in the
            // manager alongside the drone index.
            Assert.Equal((EVRENOMode.Examination, GameMode.EVRENO, EVRENOExaminationMode.BVLOS, 1, 2),
                (gm.evreNoMode, gm.gameMode, gm.evreNoExaminationMode, gm.evrenoDroneIndex, gm.evreNoSegmentedExaminationIndex));
            Assert.True(Stubs.Player.RunUntil(() => Loaded("EVRENO"), 3));

            var soccer = ModeView<SoccerMatchView>(null, out root);
            Common(soccer, root, out var start);
            soccer.sceneDropdown = Drop("Scene", root.transform, "1v1", "3v3");
            soccer.drones = Models(root.transform, 4);
            soccer.loadSceneNameList = new List<DataPair<int, string>> { new DataPair<int, string> { Value1 = 0, Value2 = "Soccer" } };
            soccer.Init();
            soccer.Show(true);
            Stubs.Player.Step();
            // Showing the soccer view switches the drone type and the config key, whatever the
            // earlier view set.
            Assert.Equal((DroneType.FPVFootBall, "General"), (gm.droneType, ConfigsManager.SelectDroneConfigKey));
            Assert.True(soccer.drones[3].activeSelf);
            // Option 1 has no list entry, so the click logs an error tagged with the view name and
            // starts no load; option 0 then loads Soccer with free flight.
            Stubs.UI.ChooseOption(soccer.sceneDropdown, 1);
            Stubs.UI.Click(start);
            Assert.Contains(Stubs.Log.All, e => e.type == LogType.Error && e.message.Contains("[SoccerMatchView]"));
            Assert.False(SceneLoader.isLoading);
            Stubs.UI.ChooseOption(soccer.sceneDropdown, 0);
            Stubs.UI.Click(start);
            Assert.Equal((GameMode.SoccerMatch, FlightStyle.Free), (gm.gameMode, gm.flightStyle));
            Assert.True(Stubs.Player.RunUntil(() => Loaded("Soccer"), 3));
        }
    }
}
