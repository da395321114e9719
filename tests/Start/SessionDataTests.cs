/*
 * Tests the session data kept by GameManager, UserCenter and CacheManager: fetching the map list
 * with retries, the local score cache and when a new score replaces it, and settings stored in
 * PlayerPrefs. Manager builds a GameManager with useNetwork already on and runs one frame. The
 * network tests talk to an in-process BackendServer through Backend. Stubs.Player advances frames
 * and game time until requests and their callbacks finish.
 */
using System.Collections.Generic;
using Drone;
using JALSALOR.Foundation;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    public class SessionDataTests : GameTest
    {
        private static GameManager Manager()
        {
            var go = new GameObject("GameManager");
            // Unity runs no Awake or OnEnable for a component added to an inactive object, so
            // deactivating first lets useNetwork be set before those callbacks read it.
            go.SetActive(false);
            var gm = go.AddComponent<GameManager>();
            gm.useNetwork = true;
            go.SetActive(true);
            // One frame lets the first-frame callbacks run before the test uses the manager.
            Stubs.Player.Step();
            return gm;
        }

        [Fact]
        public void MapListRetriesUntilTheServerAnswers()
        {
            // The probe server is opened only to learn a free port and is closed at once, so the
            // URL below points at a port with nothing listening yet.
            var probe = new Server.BackendServer();
            int port = probe.Port;
            probe.Dispose();
            Manager();
            RequestConfig.ServerUrl = "http://127.0.0.1:" + port + "/";
            GameManager.GetMapData();
            Stubs.Player.Run(1.5f);
            // After 1.5 s with no server answering, the list is still empty and an unknown map
            // name maps to -1.
            Assert.Empty(GameManager.MapDatas);
            Assert.Equal(-1, GameManager.GetMapId("城市建筑"));

            // The backend now starts on the port the game is already calling. The test makes no
            // second GetMapData call, so only the game's own retries can fill MapDatas.
            using var backend = new Backend(DataDir, port);
            Assert.True(Stubs.Player.RunUntil(() => GameManager.MapDatas.Count > 0, 5));
            Assert.Equal(3, GameManager.GetMapId("城市建筑"));
            GameManager.Instance.sceneName = "城市建筑";
            // GetCurrentMapId resolves the id from the instance's sceneName, giving the same 3 as
            // the direct lookup.
            Assert.Equal(3, GameManager.GetCurrentMapId());
        }

        [Fact]
        public void ScoresUpdateOnlyWhenBetter()
        {
            using var backend = new Backend(DataDir);
            backend.Server.SeedAccount("ace@x.com", "pw", true);
            backend.Server.SeedScore("ace@x.com", 2, 40f);
            Manager();
            var user = UserCenter.Instance;
            bool done = false;
            user.Login("ace@x.com", "pw", () => done = true, (c, m) => { });
            Assert.True(Stubs.Player.RunUntil(() => done, 5));
            // Logging in does not load scores, so no record exists for map 2 until GetAllScores
            // answers.
            Assert.False(user.TryGetScore(2, out _));
            user.GetAllScores();
            Assert.True(Stubs.Player.RunUntil(() => user.Scores != null, 5));
            Assert.True(user.TryGetScore(2, out var record));
            Assert.Equal(40f, record.score);

            ScoreData got = null;
            // 45 is worse than the stored 40, because lower wins here. The callback therefore gets
            // the cached record back without a request and without running a frame.
            user.UpdateScore(2, 45f, s => got = s);
            Assert.Same(record, got);
            got = null;
            // 38.5 beats 40, so this update goes to the server and the callback fires only after
            // the reply.
            user.UpdateScore(2, 38.5f, s => got = s, () => { });
            Assert.True(Stubs.Player.RunUntil(() => got != null, 5));
            Assert.Equal(38.5f, got.score);
            // Replacing a map's score keeps one entry per map instead of adding a second one.
            Assert.Single(user.Scores);
            got = null;
            // Map 3 has no record yet, so any score is accepted and a second entry is added.
            user.UpdateScore(3, 60f, s => got = s);
            Assert.True(Stubs.Player.RunUntil(() => got != null, 5));
            Assert.Equal(2, user.Scores.Count);

            List<ScoreData> ranking = null;
            ScoreRequest.GetRanking(2, r => ranking = r.data);
            Assert.True(Stubs.Player.RunUntil(() => ranking != null, 5));
            // The server-side ranking also shows 38.5 first, which confirms that the better score
            // reached the backend.
            Assert.Equal(38.5f, ranking[0].score);
        }

        [Fact]
        public void AScoreSetBeforeTheListLoadsIsKept()
        {
            using var backend = new Backend(DataDir);
            backend.Server.SeedAccount("ace@x.com", "pw", true);
            Manager();
            var user = UserCenter.Instance;
            bool done = false;
            user.Login("ace@x.com", "pw", () => done = true, (c, m) => { });
            Assert.True(Stubs.Player.RunUntil(() => done, 5));
            ScoreData got = null;
            // The score is set before GetAllScores has ever run, while Scores may still be empty.
            // The record must still be stored locally and found afterwards.
            user.UpdateScore(2, 38.5f, s => got = s, () => { });
            Assert.True(Stubs.Player.RunUntil(() => got != null, 5));
            Assert.True(user.TryGetScore(2, out var record));
            Assert.Equal(38.5f, record.score);
            NoExceptions();
        }

        [Fact]
        public void CachedValuesAndTheProFlagPersist()
        {
            CacheManager.SetHLineDisplay(false);
            Assert.False(CacheManager.GetHLineDisplay());
            // Hiding the line stores 1 under the key, so the stored int is not simply the bool
            // written as 0/1.
            Assert.Equal(1, PlayerPrefs.GetInt("HLineConfigKey"));
            Assert.False(CacheManager.TryOptimalTime("城市建筑", "FPV", out var none));
            // A missing time returns false with float.MaxValue, so any real time compares as
            // better.
            Assert.Equal(float.MaxValue, none);
            CacheManager.SetOptimalTime("城市建筑", "FPV", 31.5f);
            Assert.True(CacheManager.TryOptimalTime("城市建筑", "FPV", out var best));
            Assert.Equal(31.5f, best);
            Assert.Equal("FPV", CacheManager.GetDroneNameConfig());
            CacheManager.SetDroneNameConfig("Unknown");
            // An unrecognised drone name is ignored and the previous FPV stays, while a known name
            // such as FPV5 is stored.
            Assert.Equal("FPV", CacheManager.GetDroneNameConfig());
            CacheManager.SetDroneNameConfig("FPV5");
            Assert.Equal("FPV5", CacheManager.GetDroneNameConfig());
            Assert.Equal(1, CacheManager.GetTransmitterMode());
            CacheManager.SetUserInfo(new Dictionary<string, string> { { "a", "1" } });
            Assert.Equal("1", CacheManager.GetUserInfo()["a"]);

            var gm = Manager();
            Assert.False(gm.isEvrenoPro);
            bool? raised = null;
            gm.onEVRENOActiveEvrenoProEvent.AddListener(v => raised = v);
            gm.ActiveEvrenoPro("CODE-1", true);
            Assert.True(raised);
            // Resetting the player and the static state acts like a restart. PlayerPrefs is not
            // cleared, so the new manager can only see the pro flag and code if they were
            // persisted.
            Stubs.Player.Reset();
            GameState.Reset();
            gm = Manager();
            Assert.True(gm.isEvrenoPro);
            Assert.Equal("CODE-1", gm.evreNoActiveCode);
        }
    }
}
