/*
 * Client for the exam-record backend. Sync POSTs attempt records and returns the acknowledged IDs,
 * and three GET queries fetch a history page, one attempt's detail, or statistics. Each is a
 * coroutine that reports through success or failure callbacks. Replies are read as a JSON envelope
 * with code, message and data. Only transport success, a parseable object, code 200 and non-null
 * data reach success, and each step is logged through EvrenoBankLog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Drone;
using UnityEngine;
using UnityEngine.Networking;

namespace DroneUI.QuestionBank
{
    /// <summary>
    /// EVRENO 考核记录和题库统计接口客户端。
    /// </summary>
    public sealed class EvrenoExamHistoryClient
    {
        /// <summary>
        /// Trimmed of trailing slashes once in the constructor. Every request URL is this value, a
        /// single '/', and a relative path.
        /// </summary>
        private readonly string baseUrl;

        public EvrenoExamHistoryClient(string serverBaseUrl)
        {
            // A blank address fails immediately, so callers without a server address cannot build
            // a client.
            if (string.IsNullOrWhiteSpace(serverBaseUrl)) throw new ArgumentException("后端地址不能为空", nameof(serverBaseUrl));
            baseUrl = serverBaseUrl.TrimEnd('/');
            EvrenoBankLog.Info("网络请求", $"客户端已创建：服务器地址={baseUrl}");
        }

        /// <summary>
        /// Uploads the given attempts and passes the server-acknowledged attempt IDs to success.
        /// Because this is an iterator, nothing runs until the coroutine is first advanced,
        /// including the null check in SerializeSyncRequest.
        /// </summary>
        public IEnumerator Sync(string machineCode, IReadOnlyList<EvrenoExamAttemptRecord> attempts, Action<IReadOnlyList<string>> success, Action<string> failure)
        {
            using (var request = JsonRequest("POST", "evreno/exam-attempts/sync", SerializeSyncRequest(machineCode, attempts)))
            {
                EvrenoBankLog.Info("网络同步", $"发送请求：方法=POST，地址={request.url}，机器码={EvrenoBankLog.Value(machineCode)}，考核记录数={attempts.Count}，请求字节数={request.uploadHandler.data.Length}");
                yield return request.SendWebRequest();
                LogResponse("网络同步", request);
                if (!Succeeded(request))
                {
                    var message = ErrorMessage(request);
                    EvrenoBankLog.Error("网络同步", $"请求失败：错误={message}，响应={ResponseText(request)}");
                    failure?.Invoke(message);
                    yield break;
                }
                if (!TryParseEnvelope<EvrenoExamSyncResponseData>(request.downloadHandler.text, out var parsed))
                {
                    EvrenoBankLog.Error("网络同步", $"JSON解析失败：响应={ResponseText(request)}");
                    failure?.Invoke("同步响应不是有效JSON");
                    yield break;
                }
                // The envelope's code is the server's business status and is checked apart from
                // the HTTP result. A reply with code 200 but no data still counts as a failure.
                if (parsed == null || parsed.code != 200 || parsed.data == null)
                {
                    var message = parsed != null && !string.IsNullOrWhiteSpace(parsed.message) ? parsed.message : "同步响应无效";
                    EvrenoBankLog.Error("网络同步", $"业务请求失败：状态码={parsed?.code ?? -1}，错误={message}，响应={ResponseText(request)}");
                    failure?.Invoke(message);
                    yield break;
                }
                EvrenoBankLog.Info("网络同步", $"请求成功：服务端确认记录数={parsed.data.acknowledgedAttemptIds?.Count ?? 0}");
                // A missing ID list is replaced by an empty list, so success never receives null.
                success?.Invoke(parsed.data.acknowledgedAttemptIds ?? new List<string>());
            }
        }

        /// <summary>
        /// machineCode is URL-escaped, while pageNum and pageSize are inserted as plain integers
        /// without range checks.
        /// </summary>
        public IEnumerator GetHistory(string machineCode, int pageNum, int pageSize, Action<EvrenoExamHistoryPage> success, Action<string> failure)
        {
            var path = "evreno/exam-attempts?machineCode=" + UnityWebRequest.EscapeURL(machineCode) + "&pageNum=" + pageNum + "&pageSize=" + pageSize;
            // Yielding the inner enumerator makes Unity run Get as a nested coroutine, so this one
            // ends only after Get has reported its result.
            yield return Get(path, success, failure);
        }

        public IEnumerator GetDetail(string machineCode, string attemptId, Action<EvrenoExamAttemptRecord> success, Action<string> failure)
        {
            // The attempt ID is escaped because it becomes a path segment.
            var path = "evreno/exam-attempts/" + UnityWebRequest.EscapeURL(attemptId) + "?machineCode=" + UnityWebRequest.EscapeURL(machineCode);
            yield return Get(path, success, failure);
        }

        public IEnumerator GetStatistics(string machineCode, Action<EvrenoExamStatisticsRecord> success, Action<string> failure)
        {
            var path = "evreno/exam-statistics?machineCode=" + UnityWebRequest.EscapeURL(machineCode);
            yield return Get(path, success, failure);
        }

        /// <summary>
        /// Shared GET pipeline with the same three failure checks as Sync, in order: a transport or
        /// HTTP error, an unparseable body, then an envelope code other than 200 or missing data.
        /// </summary>
        private IEnumerator Get<T>(string path, Action<T> success, Action<string> failure)
        {
            using (var request = UnityWebRequest.Get(baseUrl + "/" + path))
            {
                request.timeout = 20;
                EvrenoBankLog.Info("网络查询", $"发送请求：方法=GET，地址={request.url}，响应类型={typeof(T).Name}");
                yield return request.SendWebRequest();
                LogResponse("网络查询", request);
                if (!Succeeded(request))
                {
                    var message = ErrorMessage(request);
                    EvrenoBankLog.Error("网络查询", $"请求失败：错误={message}，响应={ResponseText(request)}");
                    failure?.Invoke(message);
                    yield break;
                }
                if (!TryParseEnvelope(request.downloadHandler.text, out EvrenoResultEnvelope<T> parsed))
                {
                    EvrenoBankLog.Error("网络查询", $"JSON解析失败：响应类型={typeof(T).Name}，响应={ResponseText(request)}");
                    failure?.Invoke("查询响应不是有效JSON");
                    yield break;
                }
                if (parsed == null || parsed.code != 200 || parsed.data == null)
                {
                    var message = parsed != null && !string.IsNullOrWhiteSpace(parsed.message) ? parsed.message : "查询响应无效";
                    EvrenoBankLog.Error("网络查询", $"业务请求失败：状态码={parsed?.code ?? -1}，错误={message}，响应={ResponseText(request)}");
                    failure?.Invoke(message);
                    yield break;
                }
                EvrenoBankLog.Info("网络查询", $"请求成功：响应类型={typeof(T).Name}，状态码={parsed.code}");
                success?.Invoke(parsed.data);
            }
        }

        /// <summary>
        /// Builds the sync body from the attempts in list order and is public and static, so the
        /// JSON can be produced without sending. A null list throws, while machineCode is copied as
        /// is.
        /// </summary>
        public static string SerializeSyncRequest(string machineCode, IReadOnlyList<EvrenoExamAttemptRecord> attempts)
        {
            if (attempts == null) throw new ArgumentNullException(nameof(attempts));
            var request = new EvrenoExamSyncRequestData { machineCode = machineCode };
            for (var i = 0; i < attempts.Count; i++) request.attempts.Add(EvrenoExamSyncAttemptData.From(attempts[i]));
            return JsonUtility.ToJson(request);
        }

        private static void LogResponse(string stage, UnityWebRequest request)
        {
            var result = request.result.ToString();
            var responseLength = request.downloadHandler != null && request.downloadHandler.text != null
                ? request.downloadHandler.text.Length
                : 0;
            EvrenoBankLog.Info(stage, $"收到响应：请求结果={result}，HTTP状态码={request.responseCode}，响应长度={responseLength}，错误={EvrenoBankLog.Value(request.error)}");
        }

        private static string ResponseText(UnityWebRequest request)
        {
            return EvrenoBankLog.ResponseSummary(request.downloadHandler != null ? request.downloadHandler.text : string.Empty);
        }

        private UnityWebRequest JsonRequest(string method, string path, string json)
        {
            // The body is the UTF-8 bytes of json. The caller owns the returned request and
            // disposes of it with using.
            var request = new UnityWebRequest(baseUrl + "/" + path, method)
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json)),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.SetRequestHeader("Content-Type", "application/json");
            request.timeout = 20;
            return request;
        }

        private static bool Succeeded(UnityWebRequest request)
        {
            // Only Result.Success passes. UnityWebRequest reports HTTP error statuses as
            // ProtocolError, so they take the failure path.
            return request.result == UnityWebRequest.Result.Success;
        }

        private static string ErrorMessage(UnityWebRequest request)
        {
            // A message inside an error body's envelope is preferred, as with a 4xx reply that
            // carries one. Otherwise Unity's error text is used, or a generic fallback when that
            // is blank.
            if (request.downloadHandler != null && !string.IsNullOrWhiteSpace(request.downloadHandler.text) && TryParseEnvelope(request.downloadHandler.text, out EvrenoResultEnvelope<object> env) && !string.IsNullOrWhiteSpace(env.message)) return env.message;
            return string.IsNullOrWhiteSpace(request.error) ? "网络请求失败" : request.error;
        }

        public static bool TryParseEnvelope<T>(string json, out EvrenoResultEnvelope<T> response)
        {
            response = null;
            if (string.IsNullOrWhiteSpace(json)) return false;
            var trimmed = json.TrimStart();
            // Text that does not start with '{', such as an HTML error page, is rejected without
            // calling JsonUtility.
            if (trimmed.Length == 0 || trimmed[0] != '{') return false;

            try
            {
                response = JsonUtility.FromJson<EvrenoResultEnvelope<T>>(json);
                // JsonUtility fills absent fields with defaults, so "{}" parses successfully with
                // code 0 and is rejected later by the code check.
                return response != null;
            }
            catch (ArgumentException)
            {
                // JsonUtility throws ArgumentException on malformed JSON, and that is reported as
                // a parse failure.
                response = null;
                return false;
            }
        }
    }

}
