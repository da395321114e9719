/*
 * Plain serializable record of an activated account binding. Its fields are public so Unity's
 * JsonUtility and the Inspector can read and write them, and the Inspector shows the tooltip text.
 */
using System;
using UnityEngine;

namespace DroneUI.QuestionBank
{
    /// <summary>
    /// EVRENO 激活绑定成功后写入应用数据库的账号绑定数据。
    /// </summary>
    [Serializable]
    public sealed class EvrenoBindingData
    {
        [Tooltip("EVRENO 激活码。")]
        public string activeCode;

        [Tooltip("设备机器码。")]
        public string machineCode;

        [Tooltip("设备类型，例如 Windows、Android 或 iOS。")]
        public string deviceType;

        [Tooltip("设备显示名称。")]
        public string deviceName;

        [Tooltip("EVRENO 后端基础地址；离线使用可留空。")]
        public string serverBaseUrl;

        /// <summary>
        /// 创建供 Unity Inspector 和 JsonUtility 使用的绑定数据。
        /// </summary>
        public EvrenoBindingData()
        {
        }

        /// <summary>
        /// 创建绑定数据。
        /// </summary>
        public EvrenoBindingData(string activeCode, string machineCode, string deviceType, string deviceName, string serverBaseUrl)
        {
            // Values are stored as given, with no trimming or validation. An empty serverBaseUrl
            // is allowed here, although EvrenoExamHistoryClient rejects a blank address.
            this.activeCode = activeCode;
            this.machineCode = machineCode;
            this.deviceType = deviceType;
            this.deviceName = deviceName;
            this.serverBaseUrl = serverBaseUrl;
        }
    }
}
