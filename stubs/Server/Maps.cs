// Stand-in for the game's backend: the map list (free-flight maps and race maps by group) and the best times with their ranking.
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public sealed partial class BackendServer
    {
        public sealed class Map
        {
            public int id;
            public string name, description, extAttr;
            public int model, status;
        }

        public sealed class Score
        {
            public int mapId, userId;
            public float score;
        }

        /// <summary>Free-flight maps 1-6 (the names the menus use) and race maps from id 10, grouped by extAttr; status 0 is open, 1 closed.</summary>
        public readonly List<Map> Maps = new List<Map>
        {
            new Map { id = 1, name = "林间赛场" }, new Map { id = 2, name = "林间赛场2" }, new Map { id = 3, name = "城市建筑" },
            new Map { id = 4, name = "山间村庄" }, new Map { id = 5, name = "室内穿越" }, new Map { id = 6, name = "火星基地" },
            new Map { id = 10, name = "春季赛一", extAttr = "春季赛", model = 0 },
            new Map { id = 11, name = "春季赛二", extAttr = "春季赛", model = 1, status = 1 },
            new Map { id = 12, name = "冬季赛一", extAttr = "冬季赛", model = 0 }
        };

        private readonly List<Score> _scores = new List<Score>();

        /// <summary>The test's own call: a best time recorded for an account.</summary>
        public void SeedScore(string username, int mapId, float score)
        {
            lock (_gate) _scores.Add(new Score { mapId = mapId, userId = _accounts[username].userId, score = score });
        }

        private object ScoreData(Score s)
        {
            var a = _accounts.Values.FirstOrDefault(v => v.userId == s.userId);
            var rank = _scores.Count(v => v.mapId == s.mapId && v.score < s.score) + 1;
            return new
            {
                s.mapId, mapName = Maps.FirstOrDefault(m => m.id == s.mapId)?.name, no = rank, s.score, season = "S1",
                s.userId, username = a?.name, userMail = a?.mail, region = a?.region
            };
        }

        private void Admin(Call c)
        {
            if (!Caller(c).admin) throw new Refusal(403, "没有权限");
        }

        private Map MapOf(Call c) => Maps.FirstOrDefault(m => m.id == c.Int("mapId")) ?? throw new Refusal(2001, "地图不存在");

        private void AddMapRoutes()
        {
            Route("GET map/list", c => Maps.Where(m => m.status == 0));
            Route("GET map/all", c => Maps);
            Route("POST map/status", c =>
            {
                Admin(c);
                MapOf(c).status = c.Int("status");
                return null;
            });
            Route("POST map/clear-score", c =>
            {
                Admin(c);
                var map = MapOf(c);
                int userId = c.Int("userId");
                _scores.RemoveAll(s => s.mapId == map.id && (userId == 0 || s.userId == userId));
                return null;
            });
            Route("GET score/user", c =>
            {
                var a = Caller(c);
                return _scores.Where(s => s.userId == a.userId).Select(ScoreData).ToList();
            });
            Route("POST score/update", c =>
            {
                var a = Caller(c);
                var map = MapOf(c);
                var score = (float)(c.Body?.Value<double?>("score") ?? 0);
                var best = _scores.FirstOrDefault(s => s.mapId == map.id && s.userId == a.userId);
                if (best == null) _scores.Add(best = new Score { mapId = map.id, userId = a.userId, score = score });
                else if (score < best.score) best.score = score;
                return ScoreData(best);
            });
            Route("GET score/ranking", c =>
            {
                int mapId = c.Int("mapId");
                return _scores.Where(s => s.mapId == mapId).OrderBy(s => s.score).Select(ScoreData).ToList();
            });
        }
    }
}
