using System;

namespace Drone
{
    /// <summary>
    /// 后端分数记录项，提交分数的请求体也使用本类。
    /// </summary>
    [Serializable]
    public class ScoreData
    {
        /// <summary>场景（地图）ID。</summary>
        public int mapId;

        /// <summary>场景名（地图名）。</summary>
        public string mapName;

        /// <summary>
        /// 第几次飞行。
        /// </summary>
        public int no;

        /// <summary>单次飞行分数。</summary>
        public float score;

        /// <summary>赛季标识。</summary>
        public string season;

        /// <summary>用户 Id。</summary>
        public int userId;

        /// <summary>用户名（可空）。</summary>
        public string username;

        /// <summary>用户邮箱（可空）。</summary>
        public string userMail;

        /// <summary>用户区域。</summary>
        public string region;
    }
}
