using UnityEngine.Events;
using JALSALOR.ToolKit.Runtime;

namespace Drone
{
    /// <summary>
    /// 用户职业主业评估（学员画像）。
    /// </summary>
    public static class EvrenoUserInfoRequest
    {
        /// <summary>
        /// 按 activeCode 查询当前用户的信息，含 assessmentData。
        /// </summary>
        /// <param name="activeCode">激活码</param>
        /// <param name="callback">回调函数</param>
        public static void Get(string activeCode, UnityAction<WebResponse<EvrenoUserInfo>> callback)
        {
            // GET with activeCode as a field. The reply includes AssessmentData.
            WebRequest
                .Get<WebResponse<EvrenoUserInfo>>(RequestConfig.GetUrl("EvrenoUserInfo/Get"))
                .AddField("activeCode", activeCode)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// 保存/覆盖当前用户的评估报告。
        /// </summary>
        /// <param name="activeCode">激活码</param>
        /// <param name="assessmentData">评估数据</param>
        /// <param name="callback">回调函数</param>
        public static void SaveAssessmentData(string activeCode, string assessmentData, UnityAction<WebResponse<string>> callback)
        {
            // The field is sent as "AssessmentData" with a capital A, matching the name in
            // EvrenoUserInfo.
            WebRequest
                .Post<WebResponse<string>>(RequestConfig.GetUrl("EvrenoUserInfo/SaveAssessmentData"))
                .AddField("activeCode", activeCode)
                .AddField("AssessmentData", assessmentData)
                .OnComplete(callback)
                .Send();
        }
    }

    /// <summary>
    /// 学员画像。
    /// </summary>
    public class EvrenoUserInfo
    {
        /// <summary>激活码。</summary>
        public string activeCode;
        /// <summary>
        /// 职业主业评估报告。
        /// </summary>
        public string AssessmentData;
    }
}
