/*
 * Static GET wrappers for product details and the product showcase. Both choose a language code
 * from an index and pass it in the route and in a lang field.
 */
using UnityEngine.Events;
using JALSALOR.ToolKit.Runtime;

namespace Drone
{
    /// <summary>
    /// 产品/设备（装备）详情与展示页。
    /// </summary>
    public static class EquipmentRequest
    {
        /// <summary>
        /// 获取产品详情。
        /// </summary>
        /// <param name="languageIndex">语言</param>
        /// <param name="equipID">装备Id</param>
        /// <param name="callback">回调函数</param>
        public static void GetDetails(int languageIndex, int equipID, UnityAction<WebResponse<WebEquipmentDetails>> callback)
        {
            // Index 0 gives "zh" and any other value gives "en"; for example, languageIndex 1 with
            // equipID 7 requests product/en/product-detail with lang=en and id=7.
            WebRequest
                .Get<WebResponse<WebEquipmentDetails>>(RequestConfig.GetUrl("product/" + (languageIndex == 0 ? "zh" : "en") + "/product-detail"))
                .AddField("lang", languageIndex == 0 ? "zh" : "en")
                .AddField("id", equipID)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// 获取展示页数据（系列列表 + 型号）。
        /// </summary>
        /// <param name="languageIndex">语言</param>
        /// <param name="callback">回调函数</param>
        public static void GetShowcaseData(int languageIndex, UnityAction<WebResponse<WebEquipmentShowcaseData>> callback)
        {
            // Asks for page 1 with a page size of 999, so one request returns the full list as
            // long as it has at most 999 entries.
            WebRequest
                .Get<WebResponse<WebEquipmentShowcaseData>>(RequestConfig.GetUrl("product/" + (languageIndex == 0 ? "zh" : "en") + "/page-product"))
                .AddField("lang", languageIndex == 0 ? "zh" : "en")
                .AddField("pageNum", 1)
                .AddField("pageSize", 999)
                .OnComplete(callback)
                .Send();
        }
    }
}
