/*
 * Each method sends one score request to a URL from RequestConfig.GetUrl and hands the parsed
 * envelope to the callback. GetUserScore sends no player id, so the only thing tying it to a
 * player is what WebRequest attaches, such as the bearer token while RequestConfig.Token is set.
 */
using System.Collections.Generic;
using JALSALOR.ToolKit.Runtime;
using UnityEngine.Events;

namespace Drone
{
    /// <summary>
    /// Score requests: the logged-in player's best times, a new best time, and a map's ranking.
    /// </summary>
    public static class ScoreRequest
    {
        public static void GetUserScore(UnityAction<WebResponse<List<ScoreData>>> callback)
        {
            WebRequest.Get<WebResponse<List<ScoreData>>>(RequestConfig.GetUrl("score/user"))
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// The score is sent as a float form field next to the map id, and the reply carries a
        /// single ScoreData rather than a list.
        /// </summary>
        public static void UpdateUserScore(int mapId, float score, UnityAction<WebResponse<ScoreData>> callback)
        {
            WebRequest.Post<WebResponse<ScoreData>>(RequestConfig.GetUrl("score/update"))
                .AddField("mapId", mapId)
                .AddField("score", score)
                .OnComplete(callback)
                .Send();
        }

        public static void GetRanking(int mapId, UnityAction<WebResponse<List<ScoreData>>> callback)
        {
            WebRequest.Get<WebResponse<List<ScoreData>>>(RequestConfig.GetUrl("score/ranking"))
                .AddField("mapId", mapId)
                .OnComplete(callback)
                .Send();
        }
    }
}
