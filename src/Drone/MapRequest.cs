using System.Collections.Generic;
using JALSALOR.ToolKit.Runtime;
using UnityEngine.Events;

namespace Drone
{
    /// <summary>
    /// Map requests. GetMaps lists the open maps, GetAllMaps every map; status 0 opens a map for
    /// racing and 1 closes it.
    /// </summary>
    public static class MapRequest
    {
        public static void GetMaps(UnityAction<WebResponse<List<MapData>>> callback)
        {
            WebRequest.Get<WebResponse<List<MapData>>>(RequestConfig.GetUrl("map/list"))
                .OnComplete(callback)
                .Send();
        }

        public static void GetAllMaps(UnityAction<WebResponse<List<MapData>>> callback)
        {
            WebRequest.Get<WebResponse<List<MapData>>>(RequestConfig.GetUrl("map/all"))
                .OnComplete(callback)
                .Send();
        }

        public static void ChangeMapStatus(int mapId, int status, UnityAction<WebResponse<object>> callback)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("map/status"))
                .AddField("mapId", mapId)
                .AddField("status", status)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// userId 0 clears every player's score on the map.
        /// </summary>
        public static void ClearMapScore(int mapId, int userId, UnityAction<WebResponse<object>> callback)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("map/clear-score"))
                .AddField("mapId", mapId)
                .AddField("userId", userId)
                .OnComplete(callback)
                .Send();
        }
    }
}
