using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using JALSALOR.Foundation;

namespace JALSALOR.ToolKit.Runtime
{
    /// <summary>
    /// Global store of headers and fields that Post and Get copy into each new request. It is also
    /// the object that runs Send coroutines.
    /// </summary>
    public class WebRequest : MonoSingleton<WebRequest>
    {
        /// <summary>
        /// In seconds. Used by every request that has no SetTimeout value of its own.
        /// </summary>
        public static int Timeout = 15;
        /// <summary>
        /// Key for entries that apply to every host. Other keys are matched against Uri.Host.
        /// </summary>
        private const string DefaultHost = "WebRequest_DefaultHost";
        private static Dictionary<string, Dictionary<string, string>> _headers = new();
        private static Dictionary<string, Dictionary<string, object>> _postData = new();
        private static Dictionary<string, Dictionary<string, object>> _getData = new();
        private static Dictionary<string, Dictionary<string, object>> _data = new();
        protected override bool IsDontDestroyOnLoad => true;
        private static string _bearerToken;
        private static string _contentType;

        /// <summary>
        /// api 的身份驗證
        /// </summary>
        public static string BearerToken
        {
            get => _bearerToken;
            set
            {
                _bearerToken = value;
                // Stored as a shared header for all hosts. Assigning again replaces it, and
                // assigning null sends just "Bearer ". Only RemoveHeader takes the header out.
                AddHeader("AUTHORIZATION", "Bearer " + value);
            }
        }

        /// <summary>
        /// 傳輸時的內容類型
        /// </summary>
        public static string ContentType
        {
            get => _contentType;
            set
            {
                _contentType = value;
                // Sent as a shared header to every host. It is applied after each request's own
                // content type has been set.
                AddHeader("Content-Type", value);
            }
        }

        /// <summary>
        /// 添加 HTTP Header
        /// </summary>
        public static void AddHeader(string key, string value, string host = null)
        {
            // A null host means the shared set for all hosts. A host must match Uri.Host exactly,
            // so give the bare name with no scheme or port.
            host ??= DefaultHost;
            if (!_headers.TryGetValue(host, out var dic))
            {
                dic = new();
                _headers[host] = dic;
            }

            dic[key] = value;
        }

        /// <summary>
        /// 移除 HTTP Header
        /// </summary>
        public static void RemoveHeader(string key, string host = null)
        {
            host ??= DefaultHost;
            if (_headers.TryGetValue(host, out var dic))
            {
                dic.Remove(key);
            }
        }

        /// <summary>
        /// 添加 POST 資料(使用 POST 送出)
        /// </summary>
        public static void AddPostField(string key, object value, string host = null)
        {
            host ??= DefaultHost;
            if (!_postData.TryGetValue(host, out var dic))
            {
                dic = new();
                _postData[host] = dic;
            }

            // A repeated key replaces the earlier value for that host.
            dic[key] = value;
        }

        /// <summary>
        /// 移除 POST 資料
        /// </summary>
        public static void RemovePostField(string key, string host = null)
        {
            host ??= DefaultHost;
            if (_postData.TryGetValue(host, out var dic))
            {
                dic.Remove(key);
            }
        }

        /// <summary>
        /// 添加 GET 資料(使用 UnityWebRequest.Get 送出)
        /// </summary>
        public static void AddGetField(string key, object value, string host = null)
        {
            host ??= DefaultHost;
            if (!_getData.TryGetValue(host, out var dic))
            {
                dic = new();
                _getData[host] = dic;
            }

            dic[key] = value;
        }

        /// <summary>
        /// 移除 GET 資料
        /// </summary>
        public static void RemoveGetField(string key, string host = null)
        {
            host ??= DefaultHost;
            if (_getData.TryGetValue(host, out var dic))
            {
                dic.Remove(key);
            }
        }

        /// <summary>
        /// 添加資料
        /// </summary>
        public static void AddField(string key, object value, string host = null)
        {
            // Fields stored here go to both Post and Get requests.
            host ??= DefaultHost;
            if (!_data.TryGetValue(host, out var dic))
            {
                dic = new();
                _data[host] = dic;
            }

            dic[key] = value;
        }

        /// <summary>
        /// 移除資料
        /// </summary>
        public static void RemoveField(string key, string host = null)
        {
            host ??= DefaultHost;
            if (_data.TryGetValue(host, out var dic))
            {
                dic.Remove(key);
            }
        }

        /// <summary>
        /// 使用 POST 送出請求
        /// </summary>
        /// <typeparam name="T"> 送出請求的類別 T 必須繼承實作 IResponse 接口 </typeparam>
        /// <param name="url"> 目標網址 </param>
        /// <returns> 回傳實作泛型的 RequestBase 可依照狀態做進階處理 </returns>
        public static PostRequest<T> Post<T>(string url) where T : class, IResponse, new()
        {
            // new Uri throws on a string that is not an absolute URI.
            return Post<T>(new Uri(url));
        }

        /// <summary>
        /// 使用 POST 送出請求
        /// </summary>
        /// <typeparam name="T"> 送出請求的類別 T 必須繼承實作 IResponse 接口 </typeparam>
        /// <param name="uri"> 目標網址 </param>
        /// <returns> 回傳實作泛型的 RequestBase 可依照狀態做進階處理 </returns>
        public static PostRequest<T> Post<T>(Uri uri) where T : class, IResponse, new()
        {
            // Shared state is copied at creation, so later changes do not reach this request.
            // General fields go in before POST-only fields, and the later one wins on a duplicate
            // key.
            var req = new PostRequest<T>(uri);
            SetHeader(req);
            SetCommonField(req, _data);
            SetCommonField(req, _postData);
            return req;
        }

        /// <summary>
        /// 使用 UnityWebRequest.Get 送出請求
        /// </summary>
        /// <typeparam name="T"> 送出請求的類別 T 必須繼承實作 IResponse 接口 </typeparam>
        /// <param name="url"> 目標網址 </param>
        /// <returns> 回傳實作泛型的 RequestBase 可依照狀態做進階處理 </returns>
        public static GetRequest<T> Get<T>(string url) where T : class, IResponse, new()
        {
            return Get<T>(new Uri(url));
        }

        /// <summary>
        /// 使用 UnityWebRequest.Get 送出請求
        /// </summary>
        /// <typeparam name="T"> 送出請求的類別 T 必須繼承實作 IResponse 接口 </typeparam>
        /// <param name="uri"> 目標網址 </param>
        /// <returns> 回傳實作泛型的 RequestBase 可依照狀態做進階處理 </returns>
        public static GetRequest<T> Get<T>(Uri uri) where T : class, IResponse, new()
        {
            // Uses the same copy order as Post, with GET-only fields applied last.
            var req = new GetRequest<T>(uri);
            SetHeader(req);
            SetCommonField(req, _data);
            SetCommonField(req, _getData);
            return req;
        }

        /// <summary>
        /// 設定共享資料
        /// </summary>
        /// <typeparam name="T"> 送出請求的類別 T 必須繼承實作 IResponse 接口 </typeparam>
        /// <param name="request">目標請求</param>
        private static void SetCommonField<T>(RequestBase<T> request,
            Dictionary<string, Dictionary<string, object>> datas) where T : class, IResponse, new()

        {
            if (datas.TryGetValue(DefaultHost, out var mainDic))
            {
                foreach (var (key, value) in mainDic)
                {
                    request.AddField(key, value);
                }
            }

            // Applied second, so a per-host value overrides the shared value with the same key.
            if (datas.TryGetValue(request.Uri.Host, out var dic))
            {
                foreach (var (key, value) in dic)
                {
                    request.AddField(key, value);
                }
            }

        }

        /// <summary>
        /// 設定 Header
        /// </summary>
        /// <typeparam name="T"> 送出請求的類別 T 必須繼承實作 IResponse 接口 </typeparam>
        /// <param name="request">目標請求</param>
        private static void SetHeader<T>(RequestBase<T> request) where T : class, IResponse, new()
        {
            if (_headers.TryGetValue(DefaultHost, out var mainDic))
            {
                foreach (var (key, value) in mainDic)
                {
                    request.AddHeader(key, value);
                }
            }

            // Per-host headers come after the shared ones and replace any header with the same
            // name.
            if (_headers.TryGetValue(request.Uri.Host, out var dic))
            {
                foreach (var (key, value) in dic)
                {
                    request.AddHeader(key, value);
                }
            }
        }
    }
}
