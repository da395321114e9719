/*
 * Runs the race menu against a local test backend. Accounts and scores are seeded, a user logs in,
 * and a race view tree is built from plain objects before it is shown. The normal view groups maps
 * under races, ranks scores in ten rows with masked names and lets only open maps start. The admin
 * view shows every map's leaderboard and opens or closes maps through a toggle. Which sub-view
 * shows depends on whether the logged-in account is an admin.
 */
using System.Collections.Generic;
using System.Linq;
using Drone;
using JALSALOR.UIKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;

namespace Tests.Menu
{
    public class RaceTests : GameTest
    {
        private readonly Backend _backend;

        /// <summary>
        /// Each test gets its own backend over the test data directory; it is disposed after the
        /// base teardown.
        /// </summary>
        public RaceTests() { _backend = new Backend(DataDir); }

        public override void Dispose()
        {
            base.Dispose();
            _backend.Dispose();
        }

        /// <summary>
        /// Logs in and then waits for the map list. The failure callback is empty, so a rejected
        /// login shows up as the five-second wait running out.
        /// </summary>
        private void LogIn(string user)
        {
            Manager(true);
            bool done = false;
            UserCenter.Instance.Login(user, "pw", () => done = true, (c, m) => { });
            Assert.True(Stubs.Player.RunUntil(() => done, 5));
            GameManager.GetMapData();
            Assert.True(Stubs.Player.RunUntil(() => GameManager.AllMapDatas.Count > 0, 5));
        }

        /// <summary>
        /// Row prefabs are 40 units tall in a 400 × 200 viewport, so five rows fit at once; the
        /// hidden showImage is what marks the logged-in user's row.
        /// </summary>
        private static RankingView Ranking(Transform parent)
        {
            var root = Ui("Ranking", parent);
            var v = root.AddComponent<RankingView>();
            v.menuTrans = (RectTransform)Ui("Menu", root.transform).transform;
            v.canvasGroup = root.AddComponent<CanvasGroup>();
            v.sceneDropdown = Drop("Scene", root.transform, "a");
            var viewport = Ui("Viewport", root.transform);
            ((RectTransform)viewport.transform).sizeDelta = new Vector2(400, 200);
            v.container = Ui("Container", viewport.transform).transform;
            var prefab = Stubs.Assets.NewPrefab("RankingItem");
            prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 40);
            var item = prefab.AddComponent<RankingItem>();
            item.rankingLabel = Label("Rank", prefab.transform);
            item.usernameLabel = Label("Name", prefab.transform);
            item.scoreLabel = Label("Score", prefab.transform);
            item.regionLabel = Label("Region", prefab.transform);
            item.bgImage = Ui("Bg", prefab.transform).AddComponent<Image>();
            item.showImage = Ui("Mine", prefab.transform).AddComponent<Image>();
            item.showImage.gameObject.SetActive(false);
            v.itemPrefab = item;
            return v;
        }

        /// <summary>
        /// Fills a race view's fields by name and gives the two FPV drone types their display
        /// names, which the drone dropdown then shows.
        /// </summary>
        private static T RaceView<T>(Transform parent, RankingView ranking) where T : UIView
        {
            var root = Ui(typeof(T).Name, parent);
            var v = root.AddComponent<T>();
            Set(v, "bgImage", Ui("Bg", root.transform).AddComponent<Image>());
            Set(v, "contentTrans", (RectTransform)Ui("Content", root.transform).transform);
            Set(v, "canvasGroup", root.AddComponent<CanvasGroup>());
            Set(v, "raceDropdown", Drop("Race", root.transform));
            Set(v, "sceneDropdown", Drop("Scene", root.transform));
            Set(v, "droneDropdown", Drop("Drone", root.transform));
            Set(v, "drones", Models(root.transform, 2));
            Set(v, "rankingView", ranking);
            Get<Dictionary<DroneType, string>>(v, "droneNameDict")[DroneType.FPV] = "穿越机";
            Get<Dictionary<DroneType, string>>(v, "droneNameDict")[DroneType.FPV5] = "五寸穿越机";
            return v;
        }

        /// <summary>
        /// The root stays inactive until both sub-views are wired, then a single step lets them
        /// start; admin comes before normal in subViews.
        /// </summary>
        private (RaceModeView race, NormalRaceModeView normal, AdminRaceModeView admin) Build()
        {
            var root = Ui("RaceModeView");
            root.SetActive(false);
            var race = root.AddComponent<RaceModeView>();
            var normal = RaceView<NormalRaceModeView>(root.transform, Ranking(root.transform));
            normal.startBtn = Btn("Start", normal.transform);
            normal.raceLoadSceneNameDict[12] = "WinterRace";
            var admin = RaceView<AdminRaceModeView>(root.transform, Ranking(root.transform));
            admin.raceToggle = Ui("Toggle", admin.transform).AddComponent<Toggle>();
            race.subViews = new List<UIView> { admin, normal };
            root.SetActive(true);
            Stubs.Player.Step();
            return (race, normal, admin);
        }

        [Fact]
        public void NormalRaceGroupsMapsRanksAndStartsOpenMaps()
        {
            // Three scores on map 10, where the fastest time ranks first, so the order is 40, 45,
            // then 50 s.
            foreach (var (user, time) in new[] { ("pilot@x.com", 50f), ("longusername", 40f), ("bob", 45f) })
            {
                _backend.Server.SeedAccount(user, "pw", true);
                _backend.Server.SeedScore(user, 10, time);
            }
            // A lone score on map 12, the winter race's first map, for the leaderboard after the
            // race changes.
            _backend.Server.SeedAccount("abc@x.com", "pw", true);
            _backend.Server.SeedScore("abc@x.com", 12, 60f);
            Stubs.Scenes.Register("WinterRace", () => { });
            LogIn("pilot@x.com");
            var (race, normal, _) = Build();
            race.Show(true);
            Assert.True(normal.IsShow);
            Assert.Equal(new[] { "春季赛", "冬季赛" }, normal.raceDropdown.options.Select(o => o.text));
            Assert.Equal(new[] { "春季赛一", "春季赛二" }, normal.sceneDropdown.options.Select(o => o.text));
            Assert.Equal("穿越机", normal.droneDropdown.options[0].text);
            Assert.True(normal.startBtn.interactable);

            var rows = normal.rankingView.container;
            // Waits until the ten rows exist and the first has a name, then plays one more second
            // so the layout settles.
            Assert.True(Stubs.Player.RunUntil(() => rows.childCount >= 10 && rows.GetChild(0).GetComponent<RankingItem>().usernameLabel.text != "", 5));
            Stubs.Player.Run(1f);
            var items = rows.GetComponentsInChildren<RankingItem>();
            Assert.Equal(10, items.Length);
            // Three scores fill three rows and the rest stay blank. A twelve-character name keeps
            // its first five and last three characters. An e-mail keeps its domain and stars the
            // part before it: after its first letter when that part is five letters, and entirely
            // when it is three.
            Assert.Equal(new[] { "longu****ame", "bob", "p****@x.com", "" }, items.Take(4).Select(i => i.usernameLabel.text));
            Assert.Equal("1", items[0].rankingLabel.text);
            // Only the logged-in user's row, the third, is highlighted.
            Assert.True(items[2].showImage.gameObject.activeSelf);
            Assert.False(items[0].showImage.gameObject.activeSelf);
            Assert.Equal(20f, ((RectTransform)rows).anchoredPosition.y, 2);

            // The spring race's second map is closed, so starting is turned off. Choosing the
            // winter race loads its open map and turns starting back on.
            Stubs.UI.ChooseOption(normal.sceneDropdown, 1);
            Assert.False(normal.startBtn.interactable);
            Stubs.UI.ChooseOption(normal.raceDropdown, 1);
            Assert.True(normal.startBtn.interactable);
            Stubs.Player.Run(1f);
            items = rows.GetComponentsInChildren<RankingItem>();
            Assert.Equal(10, items.Length);
            Assert.Equal("***@x.com", items[0].usernameLabel.text);
            // Starting sets up a single-player speed race on map 12 with the first drone, and
            // raceLoadSceneNameDict maps that id to the scene to load.
            Stubs.UI.Click(normal.startBtn);
            var gm = GameManager.Instance;
            Assert.Equal((DroneType.FPV, FlightStyle.Speed, GameMode.Single, 12, "冬季赛一"),
                (gm.droneType, gm.flightStyle, gm.gameMode, gm.sceneIndex, gm.sceneName));
            Assert.True(Stubs.Player.RunUntil(() => SceneManager.GetActiveScene().name == "WinterRace", 3));
        }

        [Fact]
        public void ChoosingMoreMapsKeepsTheLeaderboardWhereTheFirstShowPutItAndFollowsTheLastMap()
        {
            _backend.Server.SeedAccount("bob", "pw", true);
            _backend.Server.SeedScore("bob", 12, 45f);
            LogIn("bob");
            var (race, normal, _) = Build();
            race.Show(true);
            var panel = normal.rankingView.menuTrans;
            Stubs.Player.Run(1f);
            // The first show moves the leaderboard panel to y -200; later map and race changes
            // leave it there.
            Assert.Equal(-200f, panel.anchoredPosition.y, 2);

            Stubs.UI.ChooseOption(normal.sceneDropdown, 1);
            Stubs.UI.ChooseOption(normal.raceDropdown, 1);
            Stubs.Player.Run(1f);
            Assert.Equal(-200f, panel.anchoredPosition.y, 2);
            Assert.Equal("bob", normal.rankingView.container.GetComponentInChildren<RankingItem>().usernameLabel.text);
        }

        [Fact]
        public void RaceViewsInitWithNoRaceMapsAndShowAnEmptyRaceList()
        {
            _backend.Server.SeedAccount("pilot", "pw", true);
            // Maps with an id of 10 or more are the race maps, so none are left for the dropdown.
            _backend.Server.Maps.RemoveAll(m => m.id >= 10);
            LogIn("pilot");
            var (race, normal, _) = Build();
            race.Show(true);
            Assert.True(normal.IsShow);
            Assert.Empty(normal.raceDropdown.options);
            NoExceptions();
        }

        [Fact]
        public void AdminBrowsingLeavesAClosedMapsScoresAndTheToggleClosesAndReopensAMap()
        {
            _backend.Server.SeedAccount("boss", "pw", true, admin: true);
            _backend.Server.SeedAccount("pilot", "pw", true);
            _backend.Server.SeedScore("pilot", 10, 30f);
            _backend.Server.SeedScore("pilot", 11, 30f);
            LogIn("boss");
            var (race, _, admin) = Build();
            race.Show(true);
            Assert.True(admin.IsShow);
            Stubs.Player.Run(0.5f);
            // Map 10 has status 0 and its toggle is on. Map 11 has status 1 and its toggle is off,
            // yet the admin still sees its scores.
            Assert.True(admin.raceToggle.isOn);
            Assert.True(admin.raceToggle.interactable);

            Stubs.UI.ChooseOption(admin.sceneDropdown, 1);
            Stubs.Player.Run(0.5f);
            Assert.False(admin.raceToggle.isOn);
            Assert.Equal("pilot", admin.rankingView.container.GetComponentInChildren<RankingItem>().usernameLabel.text);
            Stubs.UI.ChooseOption(admin.sceneDropdown, 0);
            Assert.True(admin.raceToggle.isOn);
            Assert.Equal(new[] { 0, 1 }, _backend.Server.Maps.Where(m => m.id is 10 or 11).Select(m => m.status));

            // The toggle is locked while the request is out and unlocked once the backend has set
            // map 10's status to 1. The map's leaderboard then comes back with blank rows only.
            Stubs.UI.Click(admin.raceToggle);
            Assert.False(admin.raceToggle.interactable);
            Assert.True(Stubs.Player.RunUntil(() => admin.raceToggle.interactable, 5));
            Assert.Equal(1, _backend.Server.Maps.First(m => m.id == 10).status);
            Stubs.Player.Run(0.5f);
            Assert.All(admin.rankingView.container.GetComponentsInChildren<RankingItem>(), i => Assert.Equal("", i.usernameLabel.text));

            // A second click sets the status back to 0.
            Stubs.UI.Click(admin.raceToggle);
            Assert.True(Stubs.Player.RunUntil(() => admin.raceToggle.interactable, 5));
            Assert.Equal(0, _backend.Server.Maps.First(m => m.id == 10).status);
        }
    }
}
