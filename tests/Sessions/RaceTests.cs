/*
 * Flies whole race sessions through scene loading. A registered Forest scene builds the ground, a
 * start 2 m up, three gates along z and a game controller whose UI prefab carries the flight view,
 * pause menu and score board. The tests cover the competition countdown and gate-to-gate lap
 * timing with the best time kept locally, and the online case where only a better lap goes to the
 * server and the board shows medal tiers and the ranking. They also cover free flight without
 * gates, and pausing, settings and leaving for the main menu. Each test configures the game
 * manager before loading the scene.
 */
using System.Collections.Generic;
using System.Linq;
using Drone;
using JALSALOR.Foundation;
using Tests.Flight;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Sessions
{
    public class RaceTests : SessionTest
    {
        /// <summary>
        /// Builds the ranking list held by the score board: a scene dropdown, a scroll container,
        /// and a row prefab with rank, name, score and region labels plus an image named Mine.
        /// </summary>
        private static RankingView Ranking(Transform parent)
        {
            var root = Ui("Ranking", parent);
            var v = root.AddComponent<RankingView>();
            v.menuTrans = Rect("Menu", root.transform);
            v.canvasGroup = root.AddComponent<CanvasGroup>();
            v.sceneDropdown = Drop("Scene", root.transform, "林间赛场");
            v.container = Rect("Container", Ui("Viewport", root.transform).transform);
            // The row is built inactive and turned into an asset, so its clones start active with
            // their labels already wired.
            var item = Ui("RankingItem");
            item.SetActive(false);
            var row = item.AddComponent<RankingItem>();
            row.rankingLabel = Label("Rank", item.transform);
            row.usernameLabel = Label("Name", item.transform);
            row.scoreLabel = Label("Score", item.transform);
            row.regionLabel = Label("Region", item.transform);
            row.bgImage = item.AddComponent<Image>();
            row.showImage = Ui("Mine", item.transform).AddComponent<Image>();
            v.itemPrefab = Asset(item).GetComponent<RankingItem>();
            return v;
        }

        /// <summary>The race HUD: flight view with its lap times, pause menu and the score board with medal tiers 10, 20 and 30 s.</summary>
        private static GameObject RaceUi(List<Sprite> medals)
        {
            var canvas = Canvas();
            var view = Hud<GameView>(canvas);
            view.timesContainer = Ui("Times", view.transform);
            view.timesTrans = (RectTransform)view.timesContainer.transform;
            view.optimalTimeLabel = Label("Best", view.timesTrans);
            view.lastTimeLabel = Label("Last", view.timesTrans);
            view.currentTimeLabel = Label("Current", view.timesTrans);
            var root = Ui("ScoreView", canvas.transform);
            var score = root.AddComponent<ScoreView>();
            score.canvasGroup = root.AddComponent<CanvasGroup>();
            score.content = Ui("Content", root.transform).transform;
            score.hideBtn = Btn("Hide", score.content);
            score.ScoreText = Label("Time", score.content);
            score.NetErrText = Label("NetErr", score.content);
            score.MedalImage = Ui("Medal", score.content).AddComponent<Image>();
            score.goldTimeText = Label("Gold", score.content);
            score.silverTimeText = Label("Silver", score.content);
            score.bronzeTimeText = Label("Bronze", score.content);
            // The ranking view is set here, and read later, by field name.
            Set(score, "_rankingView", Ranking(root.transform));
            // A single tier set for scene index 0: with i = 0, 1, 2 the tiers are 10, 20 and 30 s
            // and take medals[0], [1] and [2].
            var tiers = new ScoreView.SceneMedalData { SceneIndex = 0 };
            for (int i = 0; i < 3; i++) tiers.MedalDataList.Add(new ScoreView.MedalData { Seconds = 10 * (i + 1), Sprite = medals[i] });
            score.SceneMedalDataList.Add(tiers);
            // Links the board to the pause menu that Hud built.
            view.backAlertView.scoreView = score;
            return Asset(canvas);
        }

        /// <summary>The race scene: start 2 m up, three gates 10 m apart ahead, the controller with FPV, FPV5 and General drones.</summary>
        private PassManager _gates;

        /// <summary>
        /// Runs at scene load. Gates sit at z = 10, 20 and 30 with yaw 0, at the start's height,
        /// and are activated at once. The prefab list holds the FPV prefab twice, then the arcade
        /// one.
        /// </summary>
        private void RaceScene(List<Sprite> medals)
        {
            FlightScene.Ground();
            Place("Start", new Vector3(0, 2, 0), "StartPosition");
            // Kept in a field so the free-flight test can check that the controller hides the
            // course.
            _gates = Course("Gates", (new Vector3(0, 2, 10), 0), (new Vector3(0, 2, 20), 0), (new Vector3(0, 2, 30), 0));
            _gates.gameObject.SetActive(true);
            var go = new GameObject("GameController");
            go.SetActive(false);
            var controller = go.AddComponent<GameController>();
            var fpv = FpvPrefab();
            controller.dronePrefabList = new List<GameObject> { fpv, fpv, ArcadePrefab() };
            controller.cameraPrefab = CameraPrefab();
            controller.deviceInputPrefab = DeviceInputPrefab();
            controller.uiPrefab = RaceUi(medals);
            // The controller object is activated last, after all four prefabs are set.
            go.SetActive(true);
        }

        private static GameManager Manager(bool online, FlightStyle style, GameMode mode, DroneType drone)
        {
            // Starts from the menu tests' manager, then sets style, mode, drone and scene. Index 0
            // matches the board's medal tier set.
            var gm = Tests.Menu.Menu.Manager(online);
            (gm.flightStyle, gm.gameMode, gm.droneType, gm.sceneIndex, gm.sceneName) = (style, mode, drone, 0, "林间赛场");
            return gm;
        }

        private static string Alert(AlertInfoType type)
        {
            // Returns the text of the alert item for a type, or null while that item is hidden.
            var item = Object.FindFirstObjectByType<AlertInfoView>().items[(int)type];
            return item.gameObject.activeSelf ? item.label.text : null;
        }

        [Fact]
        public void CompetitionCountsDownThenALapIsTimedGateToGateAndTheBestKeptOffline()
        {
            // Offline, with a stored best of 100 s, which the HUD should format as 00:01:40.000.
            Manager(false, FlightStyle.Speed, GameMode.Competition, DroneType.FPV);
            var medals = Sprites(3);
            CacheManager.SetOptimalTime("Forest", "FPV", 100f);
            Stubs.Scenes.Register("Forest", () => RaceScene(medals));
            Stubs.Scenes.Load("Forest");
            var controller = GameController.Instance;
            Assert.Equal(100f, controller.OptimalTime);
            Stubs.Player.Step();

            var drone = controller.Player;
            var body = drone.GetComponent<Rigidbody>();
            Assert.NotNull(drone.GetComponent<LeafDronePhysics.YeDronePhysics>());
            Assert.Equal(new Vector3(0, 2, 0), drone.transform.position);
            // During the countdown the body is kinematic and held at the start.
            Assert.True(body.isKinematic);
            Assert.Equal("3", Alert(AlertInfoType.BigGeneral));
            var view = Object.FindFirstObjectByType<GameView>();
            Assert.True(view.timesContainer.activeSelf);
            Assert.True(view.alertPointView.gameObject.activeSelf);
            Assert.Equal("00:01:40.000", view.optimalTimeLabel.text);
            Assert.Equal(1f, view.hLine.canvasGroup.alpha); // the horizon shows in the chase view
            // Countdown: 3 at load, 2 after 1 s, and the start message at 3.1 s, when the body is
            // released; the message is gone 1 s later.
            Stubs.Player.Run(1f);
            Assert.Equal("2", Alert(AlertInfoType.BigGeneral));
            Stubs.Player.Run(2.1f);
            Assert.Equal("开始", Alert(AlertInfoType.BigGeneral));
            Assert.False(body.isKinematic);
            Stubs.Player.Run(1f);
            Assert.Null(Alert(AlertInfoType.BigGeneral));
            Assert.Equal("10", view.alertPointView.label.text); // gate 1 from the main camera at the rig

            Stick(4, -1f); // angle mode
            var score = Object.FindFirstObjectByType<ScoreView>();
            // Records the drone's z on the first frame the clock runs, which should be near 10, at
            // gate 1.
            float started = 0;
            // Aiming 10 m past the last gate keeps FlyTo's distance term at full pitch through it.
            Assert.True(FlyTo(body, new Vector3(0, 2, 40), () =>
            {
                if (started == 0 && controller.CurrentTime > 0) started = drone.transform.position.z;
                return score.IsShow;
            }));
            Assert.InRange(started, 9, 11); // the clock runs from gate 1
            var lap = controller.LastTime;
            // Gate 1 to gate 3 is 20 m, so a 2 to 10 s lap means an average of 2 to 10 m/s.
            Assert.InRange(lap, 2f, 10f);
            // The lap beats 100 s, so it becomes the best both in the controller and in
            // PlayerPrefs under OptimalTime_Forest_FPV. Being under 10 s, it earns medals[0], and
            // the open board stops time.
            Assert.Equal(lap, controller.OptimalTime);
            Assert.Equal(lap, PlayerPrefs.GetFloat("OptimalTime_Forest_FPV"));
            Assert.Equal(TimeUtil.ConvertTime(lap), score.ScoreText.text);
            Assert.Same(medals[0], score.MedalImage.sprite);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(TimeUtil.ConvertTime(lap), view.optimalTimeLabel.text);

            Stubs.Player.Run(0.5f);
            Stubs.Devices.Tap(KeyCode.Escape); // closes the board, and no pause menu opens over it
            Stubs.Player.Run(0.5f);
            // Closing the board resumes time and restarts the run: drone back at the start, clock
            // at zero.
            Assert.False(score.IsShow);
            Assert.Equal(1f, Time.timeScale);
            Near(new Vector3(0, 2, 0), drone.transform.position);
            Assert.Equal(0f, controller.CurrentTime);

            // Aiming only 1 m past gate 3 makes FlyTo brake into it, so this lap comes out slower
            // than the first.
            Assert.True(FlyTo(body, new Vector3(0, 2, 31), () => score.IsShow)); // a slower lap is not kept
            Assert.True(controller.LastTime > lap);
            Assert.Equal(lap, controller.OptimalTime);
            Assert.Equal(lap, PlayerPrefs.GetFloat("OptimalTime_Forest_FPV"));
            NoExceptions();
        }

        [Fact]
        public void OnlineOnlyABetterLapGoesToTheServerAndTheBoardShowsTheTiersAndTheRanking()
        {
            // The server holds two accounts: ace with a 100 s score and bob with 3 s.
            using var backend = new Backend(DataDir);
            backend.Server.SeedAccount("ace", "pw", true);
            backend.Server.SeedAccount("bob", "pw", true);
            backend.Server.SeedScore("ace", 1, 100f);
            backend.Server.SeedScore("bob", 1, 3f);
            Manager(true, FlightStyle.Speed, GameMode.Single, DroneType.FPV);
            bool loggedIn = false;
            // Logs in as ace, then loads scores and map data before the scene, waiting up to 5 s
            // for each.
            UserCenter.Instance.Login("ace", "pw", () => loggedIn = true, (c, m) => { });
            Assert.True(Stubs.Player.RunUntil(() => loggedIn, 5));
            UserCenter.Instance.GetAllScores();
            GameManager.GetMapData();
            Assert.True(Stubs.Player.RunUntil(() => GameManager.MapDatas.Count > 0 && UserCenter.Instance.Scores != null, 5));
            var medals = Sprites(3);
            Stubs.Scenes.Register("Forest", () => RaceScene(medals));
            Stubs.Scenes.Load("Forest");
            var controller = GameController.Instance;
            // The best starts at ace's 100 s from the server.
            Assert.Equal(100f, controller.OptimalTime);
            Stubs.Player.Step(2);
            var body = controller.Player.GetComponent<Rigidbody>();
            Assert.False(body.isKinematic); // no countdown out of competition

            Stick(4, -1f);
            var score = Object.FindFirstObjectByType<ScoreView>();
            Assert.True(FlyTo(body, new Vector3(0, 2, 40), () => score.IsShow));
            var lap = controller.LastTime;
            // The tiers fill in after the board opens; the test allows up to 5 s for them.
            Assert.True(Stubs.Player.RunUntil(() => score.goldTimeText.text != "", 5));
            Assert.Equal(lap, controller.OptimalTime, 3);
            // The 10, 20 and 30 s tiers in hours:minutes:seconds.milliseconds.
            Assert.Equal(("00:00:10.000", "00:00:20.000", "00:00:30.000"), (score.goldTimeText.text, score.silverTimeText.text, score.bronzeTimeText.text));
            var rows = Get<RankingView>(score, "_rankingView").container;
            // Rows come from the server; the wait ends once the first row shows a name.
            Assert.True(Stubs.Player.RunUntil(() => rows.childCount > 0 && rows.GetChild(0).GetComponent<RankingItem>().usernameLabel.text != "", 5));
            var top = rows.GetComponentsInChildren<RankingItem>().Take(2).Select(r => (r.usernameLabel.text, r.scoreLabel.text));
            // The ranking orders by time: bob's 3 s ahead of ace's new lap.
            Assert.Equal(new[] { ("bob", "00:00:03.000"), ("ace", TimeUtil.ConvertTime(lap)) }, top);
            Stubs.UI.Click(score.hideBtn);
            Stubs.Player.Run(0.5f);

            backend.Server.Dispose(); // a slower lap sends nothing, so no upload error shows
            Assert.True(FlyTo(body, new Vector3(0, 2, 31), () => score.IsShow));
            Assert.True(controller.LastTime > lap);
            Stubs.Player.Run(1f);
            Assert.Equal(lap, controller.OptimalTime, 3);
            // The slower lap leaves no upload error showing.
            Assert.False(score.NetErrText.gameObject.activeSelf);
            NoExceptions();
        }

        [Fact]
        public void FreeFlightSpawnsTheChosenDroneAtTheStartWithoutGatesAndRestartsThere()
        {
            // Free flight with the General drone, which gets the third prefab, the arcade one with
            // DroneController.
            Manager(false, FlightStyle.Free, GameMode.Single, DroneType.General);
            Stubs.Scenes.Register("Forest", () => RaceScene(Sprites(3)));
            Stubs.Scenes.Load("Forest");
            Stubs.Player.Step(2);
            var controller = GameController.Instance;
            var drone = controller.Player.GetComponent<DroneController>();
            Assert.NotNull(drone);
            Near(new Vector3(0, 2, 0), drone.transform.position);
            // The course is hidden, and the HUD shows no lap times, gate marker or countdown.
            Assert.False(_gates.gameObject.activeSelf);
            var view = Object.FindFirstObjectByType<GameView>();
            Assert.False(view.timesContainer.activeSelf);
            Assert.False(view.alertPointView.gameObject.activeSelf);
            Assert.Null(Alert(AlertInfoType.BigGeneral));

            Stick(Yaw, 1); // the inward-down unlock gesture, then up
            Stick(Throttle, -1);
            Stick(Roll, -1);
            Stick(Pitch, -1);
            // The gesture is held for three frames, then all sticks centre and half a second
            // passes before the motors are checked.
            Stubs.Player.Step(3);
            foreach (var control in new[] { Yaw, Throttle, Roll, Pitch }) Stick(control, 0);
            Stubs.Player.RunUntilQuit(0.5f);
            Assert.True(drone.IsMotorOn);
            // One second of full throttle should lift the drone above 3 m. The height label shows
            // the floor of y, so 3.6 reads "3".
            Stick(Throttle, 1);
            Stubs.Player.Run(1f);
            Stick(Throttle, 0);
            Assert.True(drone.transform.position.y > 3f);
            Assert.Equal(Mathf.FloorToInt(drone.transform.position.y).ToString(), view.heightLabel.text);

            Stick(Reset, 1); // the reset channel restarts at the start, motors off
            Stubs.Player.Step(2);
            Near(new Vector3(0, 2, 0), drone.transform.position);
            Assert.False(drone.IsMotorOn);
            NoExceptions();
        }

        [Fact]
        public void EscapePausesAndResumesTheSettingsOpenAndBackLeavesForTheMainMenu()
        {
            Manager(false, FlightStyle.Free, GameMode.Single, DroneType.FPV);
            Stubs.Scenes.Register("Forest", () => RaceScene(Sprites(3)));
            Stubs.Scenes.Register("Main", () => { });
            Stubs.Scenes.Load("Forest");
            Stubs.Player.Step(2);
            int saves = 0;
            GameManager.onConfigSave += () => saves++;
            var menu = Object.FindFirstObjectByType<BackAlertView>();
            var pause = MonoSingleton<TimeScaleManager>.Instance;
            Stubs.Player.Run(0.5f);
            // The menu starts hidden at alpha 0.
            Assert.Equal(0f, menu.canvasGroup.alpha);

            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.True(pause.IsPaused);
            Assert.Equal(0f, Time.timeScale);
            Stubs.Player.Run(0.5f); // the menu's tween runs on unscaled time
            Assert.Equal(1f, menu.canvasGroup.alpha);
            // The second settings button shows only the second settings view.
            Stubs.UI.Click(menu.settingBtns[1]);
            Assert.True(menu.settingViews[1].IsShow);
            Assert.False(menu.settingViews[0].IsShow);
            Stubs.Devices.Tap(KeyCode.Escape);
            Assert.False(pause.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1, saves); // closing the menu saves the settings
            Stubs.Player.Run(0.5f);
            Assert.Equal(0f, menu.canvasGroup.alpha);

            // The HUD's back button also pauses and opens the menu.
            Stubs.UI.Click(Object.FindFirstObjectByType<GameView>().backBtn);
            Assert.True(pause.IsPaused);
            Stubs.Player.Run(0.5f);
            Stubs.UI.Click(menu.hideBtn);
            Stubs.Player.Run(0.1f);
            Stubs.UI.Click(Object.FindFirstObjectByType<GameView>().backBtn); // reopened while it is still closing
            Stubs.Player.Run(0.5f);
            // Reopening while it is closing ends fully shown and still paused.
            Assert.Equal(1f, menu.canvasGroup.alpha);
            Assert.True(pause.IsPaused);
            // The menu's back button restores time and should load Main within 5 s.
            Stubs.UI.Click(menu.backBtn);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Stubs.Player.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 5));
            NoExceptions();
        }
    }
}
