/*
 * Serializable record of one activation returned by the activate request, with plain public string
 * fields so JsonUtility can fill them; the time stays the raw string from the reply.
 */
using System;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 激活成功后（evreno/activate）返回的激活记录。
    /// <para>
    /// ⚠️ 字段一律 public + [Serializable]，禁止 getter-only 属性。
    /// </para>
    /// </summary>
    [Serializable]
    public class ActivationResponseData
    {
        /// <summary>激活码。</summary>
        public string activeCode;
        /// <summary>
        /// 机器码。
        /// </summary>
        public string machineCode;
        /// <summary>设备类型。</summary>
        public string deviceType;
        /// <summary>设备名。</summary>
        public string deviceName;
        /// <summary>激活时间。</summary>
        public string activeTime;

        public ActivationResponseData()
        {
        }

        /// <summary>
        /// Copies each argument into the matching field, with no checks.
        /// </summary>
        public ActivationResponseData(string activeCode, string machineCode, string deviceType, string deviceName, string activeTime)
        {
            this.activeCode = activeCode;
            this.machineCode = machineCode;
            this.deviceType = deviceType;
            this.deviceName = deviceName;
            this.activeTime = activeTime;
        }

        /// <summary>
        /// Formats every field on one line for logging; null fields print as empty.
        /// </summary>
        public override string ToString()
        {
            return $"[ActivationResponseData] ActiveCode: {activeCode}, MachineCode: {machineCode}, DeviceType: {deviceType}, DeviceName: {deviceName}, ActiveTime: {activeTime}";
        }
    }
}
