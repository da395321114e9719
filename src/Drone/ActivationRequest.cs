/*
 * Wraps the activation endpoints as static calls. Each one builds a single POST request to the
 * RequestConfig URL for its route, adds form fields, registers the caller's callback and sends the
 * request. The machine-level calls pass a machine code alongside the activation code. The VR calls
 * act on the user and carry either the activation code or no field at all. No call returns a
 * value, so results arrive only through the callback.
 */
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;
using JALSALOR.ToolKit.Runtime;

namespace Drone
{
    /// <summary>
    /// 机器首次激活 / 激活状态查询 / 取消激活。
    /// </summary>
    public static class ActivationRequest
    {
        /// <summary>
        /// 激活机器。
        /// </summary>
        public static void Activate(
            string activeCode,
            string machineCode,
            string deviceType,
            string deviceName,
            UnityAction<WebResponse<ActivationResponseData>> callback)
        {
            // All four fields are sent as given, with no check here for null or empty values; the
            // reply is parsed as ActivationResponseData.
            WebRequest.Post<WebResponse<ActivationResponseData>>(RequestConfig.GetUrl("evreno/activate"))
                .AddField("activeCode", activeCode)
                .AddField("machineCode", machineCode)
                .AddField("deviceType", deviceType)
                .AddField("deviceName", deviceName)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// 检查激活码的绑定状态。
        /// </summary>
        /// <param name="machineCode">机器码</param>
        /// <param name="callback">回调函数</param>
        public static void CheckBindingStatus(string machineCode, UnityAction<WebResponse<BindingStatusResponseData>> callback)
        {
            // Only the machine code is sent, and the reply body is read as
            // BindingStatusResponseData.
            WebRequest.Post<WebResponse<BindingStatusResponseData>>(RequestConfig.GetUrl("evreno/binding-status"))
                .AddField("machineCode", machineCode)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// 取消指定机器码的激活（机器级）。
        /// </summary>
        /// <param name="activeCode">激活码</param>
        /// <param name="machineCode">机器码</param>
        /// <param name="callback">回调函数</param>
        public static void CancelActivation(string activeCode, string machineCode, UnityAction<WebResponse<object>> callback)
        {
            // The payload type is object, so no typed data comes back beyond the response wrapper.
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("evreno/deactivate"))
                .AddField("activeCode", activeCode)
                .AddField("machineCode", machineCode)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// 激活用户（用户级）。
        /// </summary>
        /// <param name="activeCode">激活码</param>
        /// <param name="callback">回调函数</param>
        public static void ActivateVr(string activeCode, UnityAction<WebResponse<object>> callback)
        {
            // Sends only the activation code, with no machine code, unlike Activate.
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("vr/activate"))
                .AddField("activeCode", activeCode)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// 查询用户级激活状态，没有 body。
        /// </summary>
        /// <param name="callback">回调函数</param>
        public static void CheckVrBindingStatus(UnityAction<WebResponse<VrBindingStatusResponseData>> callback)
        {
            // The request carries no fields; the reply is parsed as VrBindingStatusResponseData,
            // whose IsAvailable gives the combined check.
            WebRequest.Post<WebResponse<VrBindingStatusResponseData>>(RequestConfig.GetUrl("vr/binding-status"))
                .OnComplete(callback)
                .Send();
        }
    }
}
