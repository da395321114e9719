/*
 * Serializable reply of the user-level binding-status request, whose public fields JsonUtility
 * fills by name. The Tooltip attributes only affect how the fields appear in the Unity inspector.
 * IsAvailable is true only when isBound and active are both true; period, activeTime and
 * expireTime stay as raw strings.
 */
using System;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 用户级激活状态响应体（vr/binding-status）。
    ///
    /// 与 <see cref="ActivationResponseData"/> 不同：
    ///   1. 直接给 <c>isBound / active / status</c>，不需要客户端按 expireTime 二次判断；
    ///   2. 没有 deviceType / deviceName / machineCode（这是用户级接口）。
    ///
    /// ⚠️ 字段一律 public、用 <c>[Serializable]</c> 标记。禁止使用 getter-only
    /// 属性 —— JsonUtility 只会序列化实字段。
    /// </summary>
    [Serializable]
    public class VrBindingStatusResponseData
    {
        /// <summary>
        /// userId is a long here, unlike the int userId in UserInfo and ScoreData.
        /// </summary>
        [Tooltip("用户 Id")] public long userId;

        [Tooltip("已绑定的激活码（未绑定时为空串）")] public string activeCode;

        [Tooltip("是否已绑定激活码")] public bool isBound;

        [Tooltip("激活是否仍然有效（未过期）")] public bool active;

        [Tooltip("后端状态码文本，例如 NOT_BOUND")] public string status;

        [Tooltip("有效期描述（后端可能返回 null）")] public string period;

        [Tooltip("激活时间（后端可能返回 null）")] public string activeTime;

        [Tooltip("过期时间（后端可能返回 null）")] public string expireTime;

        public VrBindingStatusResponseData()
        {
        }

        /// <summary>
        /// Copies each argument into its field unchanged; nothing is derived, so IsAvailable
        /// follows directly from the two flags given.
        /// </summary>
        public VrBindingStatusResponseData(long userId, string activeCode, bool isBound, bool active,
                                           string status, string period, string activeTime, string expireTime)
        {
            this.userId = userId;
            this.activeCode = activeCode;
            this.isBound = isBound;
            this.active = active;
            this.status = status;
            this.period = period;
            this.activeTime = activeTime;
            this.expireTime = expireTime;
        }

        /// <summary>
        /// 「绑定状态 + 时间内有效」的合并判定。
        /// 调用方直接用本属性做入口守卫即可，无需重新比较 expireTime。
        /// 注意：<see cref="isBound"/> == true 且 <see cref="active"/> == false 表示已绑定但过期。
        /// </summary>
        public bool IsAvailable => isBound && active;

        /// <summary>
        /// Prints every field for logging; null strings show as empty.
        /// </summary>
        public override string ToString()
        {
            return $"[VrBindingStatusResponseData] UserId: {userId}, ActiveCode: {activeCode}, IsBound: {isBound}, "
                   + $"Active: {active}, Status: {status}, Period: {period}, ActiveTime: {activeTime}, ExpireTime: {expireTime}";
        }
    }
}
