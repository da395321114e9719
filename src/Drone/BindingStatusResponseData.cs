/*
 * Serializable reply for the machine binding-status request: the bound activation code, whether it
 * is bound, and the bind time as a string, with a plain constructor and a one-line ToString.
 */
using System;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 绑定状态响应体（evreno/binding-status）。
    /// </summary>
    [Serializable]
    public class BindingStatusResponseData
    {
        public string activeCode;
        public bool isBound;
        public string bindTime;

        public BindingStatusResponseData()
        {
        }

        public BindingStatusResponseData(string activeCode, bool isBound, string bindTime)
        {
            this.activeCode = activeCode;
            this.isBound = isBound;
            this.bindTime = bindTime;
        }

        public override string ToString()
        {
            return $"[BindingStatusResponseData] ActiveCode: {activeCode}, IsBound: {isBound}, BindTime: {bindTime}";
        }
    }
}
