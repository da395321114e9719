/*
 * Sends chat and speech-to-text requests to an AI model service. Chat replies come three ways:
 * through the WebRequest builder with a fixed model and sampling settings, as one UnityWebRequest
 * handed back whole, or as a streamed body that is polled each frame and parsed into reply chunks
 * by ParseStreamLines. Because the public entry points are static, the coroutine-based calls run
 * on the WebRequest singleton. Every path sends the key as the Authorization header unchanged, so
 * the caller supplies any scheme prefix.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using JALSALOR.Foundation;
using JALSALOR.ToolKit.Runtime;

namespace Drone
{
    /// <summary>
    /// All members are static, so callers use the class without adding it to a GameObject.
    /// </summary>
    public class AiModelRequest : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Serialized as the response_format field; GetAiModelReplyData always sets type to "text".
        /// </summary>
        [Serializable]
        public class ResponseFormat
        {
            public string type;
        }

        /// <summary>
        /// Builds a non-streaming chat request in which only url, key and the message list vary per
        /// call; the model and every sampling value are fixed. Since stream is false, the reply
        /// arrives as one body parsed into AiModelReplyData.
        /// </summary>
        public static void GetAiModelReplyData(string url, string key, List<Drone.AiModel.Message> messageList, UnityAction<WebResponse<AiModel.AiModelReplyData>> callback)
        {
            WebRequest
                .Post<WebResponse<AiModel.AiModelReplyData>>(url)
                .AddHeader("Authorization", key)
                .AddHeader("Content-Type", "application/json")
                .AddField("model", "Qwen/Qwen2-7B-Instruct")
                .AddField("messages", messageList)
                .AddField("stream", false)
                .AddField("max_tokens", 4096)
                .AddField("enable_thinking", false)
                .AddField("thinking_budget", 4096)
                .AddField("min_p", 0.05f)
                .AddField("stop", null)
                .AddField("temperature", 0.7f)
                .AddField("top_p", 0.7f)
                .AddField("top_k", 50)
                .AddField("frequency_penalty", 0.5f)
                .AddField("n", 1)
                .AddField("response_format", new ResponseFormat()
                {
                    type = "text"
                })
            .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// 获取Ai模型回复数据
        /// </summary>
        public static void GetAiModelReplyQuestionData(string url, string key, AiModel.AiModelSendData aiModelSendData, UnityAction<UnityWebRequest> callback)
        {
            // Runs the non-streaming coroutine, where callback fires only on success, so a failed
            // request leaves the caller with no call at all.
            MonoSingleton<WebRequest>.Instance.StartCoroutine(SendAiModelQuestionDataIE(url, key, aiModelSendData, callback));
        }

        public static void GetAiModelReplyQuestionStreamData(string url, string key, AiModel.AiModelSendData aiModelSendData, UnityAction<List<AiModel.AiModelReplyData>> callback, UnityAction<List<AiModel.AiModelReplyData>> callbackEnd)
        {
            // callback receives partial lists as data arrives; callbackEnd receives the final
            // list.
            MonoSingleton<WebRequest>.Instance.StartCoroutine(SendAiModelQuestionDataIE(url, key, aiModelSendData, callback, callbackEnd));
        }

        /// <summary>
        /// Reads the buffered body every frame while the request runs. Whenever the line count
        /// grows, the list is rebuilt from every "data: " line. A line holding [DONE] fires both
        /// callbacks once and ends the request; otherwise both fire when it is done. On a connection
        /// or protocol error, it logs and both get the lines parsed so far (none if nothing came).
        /// </summary>
        public static IEnumerator SendAiModelQuestionDataIE(string url, string key, AiModel.AiModelSendData aiModelSendData, UnityAction<List<AiModel.AiModelReplyData>> callback, UnityAction<List<AiModel.AiModelReplyData>> onComplete)
        {
            // JsonUtility serializes only public and [SerializeField] fields of the send data, so
            // properties on it are not sent.
            string jsonData = JsonUtility.ToJson(aiModelSendData);
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                // 设置请求头
                request.SetRequestHeader("Authorization", key);
                request.SetRequestHeader("Content-Type", "application/json");

                // 设置请求的body（确保发送原始字节）
                request.uploadHandler = new UploadHandlerRaw(postData);
                request.downloadHandler = new DownloadHandlerBuffer();

                // 发送请求
                request.SendWebRequest();
                // The send above is not yielded, so the loop below polls isDone once per frame.
                // dataList is reused across frames and rebuilt by each parse.
                List<AiModel.AiModelReplyData> dataList = new List<AiModel.AiModelReplyData>();
                // 等待请求完成，检查请求状态
                while (!request.isDone)
                {
                    if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Debug.LogError("请求失败: " + request.error);
                        yield break;
                    }
                    else
                    {
                        var text = request.downloadHandler.text;
                        // Cuts the text after its last newline so a half-received line is never
                        // parsed; a body holding one full line and a partial second keeps just the
                        // first. With no newline yet, LastIndexOf gives -1, the substring is
                        // empty, and no lines result.
                        var lines = text.Substring(0, text.LastIndexOf('\n') + 1).Split('\n').Where(line => line != "").ToArray();
                        // dataList.Count equals the entries parsed last time, so an unchanged body
                        // costs no JSON parsing.
                        if (lines.Length > dataList.Count)//如果有新数据
                        {
                            if (ParseStreamLines(lines, dataList))
                            {
                                callback?.Invoke(dataList);
                                onComplete?.Invoke(dataList);
                                yield break;
                            }
                        }
                        // Fires every frame while waiting, even with no new entries, so the
                        // receiver gets the same list repeatedly.
                        callback?.Invoke(dataList);
                    }

                    // Waits one frame before polling again.
                    yield return null;
                }

                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("请求失败: " + request.error);
                }
                else
                {
                    Debug.Log("AI响应: " + request.downloadHandler.text);
                    // After completion the whole body is split without cutting at the last
                    // newline, so a final line lacking a newline is parsed too. The [DONE] result
                    // is ignored here because both callbacks follow anyway.
                    ParseStreamLines(request.downloadHandler.text.Split('\n').Where(line => line != "").ToArray(), dataList);
                }
                callback?.Invoke(dataList);
                onComplete?.Invoke(dataList);
            }
        }


        /// <summary>
        /// Rebuilds the list from every "data: " line and tells whether a [DONE] line ended it.
        /// </summary>
        private static bool ParseStreamLines(string[] lines, List<AiModel.AiModelReplyData> dataList)
        {
            // Clearing first makes each call a full rebuild, so calling it again with a longer
            // line array never duplicates entries.
            dataList.Clear();
            foreach (var line in lines)
            {
                // Removes every "data: " occurrence, not just a prefix; a line without it is
                // parsed as it stands.
                var json = line.Replace("data: ", "");
                // Stops at the first line holding [DONE]: entries before it stay and later lines
                // are skipped. For ["data: {x}", "data: [DONE]"] the list ends with one entry and
                // true is returned.
                if (json.Contains("[DONE]"))
                {
                    return true;
                }
                dataList.Add(JsonUtility.FromJson<AiModel.AiModelReplyData>(json));
            }
            return false;
        }

        public static IEnumerator SendAiModelQuestionDataIE(string url, string key, AiModel.AiModelSendData aiModelSendData, UnityAction<UnityWebRequest> callback)
        {
            // 构建请求体
            string jsonData = JsonUtility.ToJson(aiModelSendData);
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);
            // The callback runs inside this using block, so the request is disposed as soon as the
            // callback returns; the body must be read inside the callback.
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                // 设置请求头
                request.SetRequestHeader("Authorization", key);
                request.SetRequestHeader("Content-Type", "application/json");

                // 设置请求的body（确保发送原始字节）
                request.uploadHandler = new UploadHandlerRaw(postData);
                request.downloadHandler = new DownloadHandlerBuffer();

                // 发送请求
                yield return request.SendWebRequest();

                // 处理响应
                if (request.result == UnityWebRequest.Result.Success)
                {
                    string response = request.downloadHandler.text;
                    Debug.Log($"AI响应:{request.result} {response}");
                    callback?.Invoke(request);
                }
                else
                {
                    // On failure only the logs record it, and callback is not invoked.
                    Debug.LogError("请求失败: " + request.error);
                    Debug.LogError("详细错误信息: " + request.downloadHandler.text);
                }
            }
        }

        /// <summary>
        /// Maps an extension that includes its dot to an audio MIME type, ignoring case. ".MP3"
        /// gives "audio/mpeg", and any other or empty extension falls back to
        /// application/octet-stream.
        /// </summary>
        public static string GetMimeType(string ext)
        {
            switch (ext.ToLower())
            {
                case ".wav":
                    return "audio/wav";
                case ".mp3":
                    return "audio/mpeg";
                case ".m4a":
                    return "audio/mp4";
                case ".aac":
                    return "audio/aac";
                case ".flac":
                    return "audio/flac";
                case ".ogg":
                    return "audio/ogg";
                default:
                    return "application/octet-stream"; // 通用二进制
            }
        }

        /// <summary>
        /// Speech-to-text: uploads the audio as a multipart form with "model" and "file", and
        /// callback gets the "text" field of the JSON reply, or null when the request fails.
        /// </summary>
        public static void GetAiModelAudioToTestStreamData(string url, string key, AiModel.AiAudioToTextlSendData aiModelSendData, UnityAction<string> callback)
        {
            MonoSingleton<WebRequest>.Instance.StartCoroutine(SendAiModelAudioDataIE(url, key, aiModelSendData, callback));
        }

        public static IEnumerator SendAiModelAudioDataIE(string url, string key, AiModel.AiAudioToTextlSendData aiModelSendData, UnityAction<string> callback)
        {
            // The uploaded bytes come from data; file is used only for the part's file name and
            // extension, never read from disk.
            byte[] fileData = aiModelSendData.data;
            string fileName = Path.GetFileName(aiModelSendData.file);

            // 创建 MultipartForm 数据
            WWWForm form = new WWWForm();
            form.AddField("model", aiModelSendData.model); // 非文件字段

            // 自动检测 MIME 类型
            string mimeType = GetMimeType(Path.GetExtension(aiModelSendData.file));
            // The MIME type follows the extension of file, so a name like "clip.m4a" sends
            // audio/mp4 whatever the bytes hold.
            form.AddBinaryData("file", fileData, fileName, mimeType);

            // Post with a WWWForm builds a multipart body and sets its content type, so only
            // Authorization is added by hand.
            UnityWebRequest request = UnityWebRequest.Post(url, form);

            // 设置请求头
            request.SetRequestHeader("Authorization", key);

            // 发送请求
            yield return request.SendWebRequest();

            // 处理响应
            if (request.result == UnityWebRequest.Result.Success)
            {
                // 使用 Newtonsoft.Json 解析响应
                JObject response = JObject.Parse(request.downloadHandler.text);
                // A reply without a text property yields null here, since the indexer returns null
                // and the cast keeps it.
                string text = (string)response["text"];

                callback?.Invoke(text);
            }
            else
            {
                // On failure it logs, and callback gets no text.
                Debug.LogError($"Error: {request.error}, HTTP Code: {request.responseCode}");
                Debug.LogError(request.downloadHandler.text);
                callback?.Invoke(null);
            }
        }
    }
}
