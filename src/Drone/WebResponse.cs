using JALSALOR.Foundation;
using JALSALOR.ToolKit.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace Drone
{
    /// <summary>
    /// The backend's reply envelope {"code", "message", "data"}. It succeeds only when the transfer
    /// succeeded and code is 200. A body that is missing or not JSON leaves code -1 and puts the
    /// transfer result in message.
    /// </summary>
    public class WebResponse<T> : IResponse
    {
        public int code = -1;
        public string message;
        public T data;

        public bool IsSuccess { get; private set; }

        public void SetResult(UnityWebRequest.Result result, DownloadHandler handler)
        {
            message = result.ToString();
            var text = handler?.text;
            if (!string.IsNullOrEmpty(text) && text.TrimStart().StartsWith("{"))
            {
                try
                {
                    var json = JObject.Parse(text);
                    code = json.Value<int?>("code") ?? -1;
                    message = json.Value<string>("message") ?? message;
                    var token = json["data"];
                    if (token != null && token.Type != JTokenType.Null)
                    {
                        data = token.ToObject<T>(JsonSerializer.Create(JsonExtensions.GetSettings()));
                    }
                }
                catch (JsonException)
                {
                    code = -1;
                }
            }

            IsSuccess = result == UnityWebRequest.Result.Success && code == 200;
        }
    }
}
