// Stand-in for the AI assistant's service: a chat reply streamed as "data: ..." lines and speech-to-text, both answered from what the request holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class BackendServer
    {
        private static byte[] Json(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        private void AddAssistantRoutes()
        {
            // The reply names the last question and counts the questions so far; it arrives a few characters a chunk.
            RawRoute("POST ai/chat/completions", (c, response) =>
            {
                var messages = c.Body?["messages"] as JArray;
                var questions = messages?.Where(m => (string)m["role"] == "user").Select(m => (string)m["content"]).ToList();
                if (questions == null || questions.Count == 0)
                {
                    Send(response, 400, "application/json", Json(new { code = 20015, message = "messages 不能为空" }));
                    return;
                }
                var reply = "你问的是“" + questions[questions.Count - 1] + "”，这是本次对话的第 " + questions.Count + " 个问题。";
                try
                {
                    response.StatusCode = 200;
                    response.ContentType = "text/event-stream";
                    response.SendChunked = true;
                    for (int i = 0; i < reply.Length; i += 4)
                    {
                        var chunk = new
                        {
                            model = (string)c.Body["model"],
                            choices = new[] { new { index = 0, delta = new { role = "assistant", content = reply.Substring(i, Math.Min(4, reply.Length - i)) } } }
                        };
                        Line(response, "data: " + JsonConvert.SerializeObject(chunk) + "\n\n");
                        Thread.Sleep(10);
                    }
                    Line(response, "data: [DONE]\n\n");
                    response.Close();
                }
                catch (Exception) { }
            });
            // A WAV upload answers with its length when it holds sound and with no text when it is silent.
            RawRoute("POST ai/audio/transcriptions", (c, response) =>
            {
                var parts = FormParts(c);
                if (!parts.TryGetValue("file", out var wav) || wav.Length < 44 || !parts.ContainsKey("model"))
                {
                    Send(response, 400, "application/json", Json(new { code = 20015, message = "需要 model 与 file" }));
                    return;
                }
                int channels = BitConverter.ToInt16(wav, 22), rate = BitConverter.ToInt32(wav, 24), samples = (wav.Length - 44) / 2;
                float peak = 0;
                for (int i = 44; i + 1 < wav.Length; i += 2) peak = Math.Max(peak, Math.Abs(BitConverter.ToInt16(wav, i) / 32768f));
                var seconds = (float)samples / Math.Max(1, channels * rate);
                Send(response, 200, "application/json", Json(new { text = peak < 0.01f ? "" : "（语音 " + seconds.ToString("0.0") + " 秒）" }));
            });
        }

        private static void Line(System.Net.HttpListenerResponse response, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Flush();
        }

        /// <summary>The fields of a multipart/form-data body by name (Latin-1 keeps the bytes as they are).</summary>
        private static Dictionary<string, byte[]> FormParts(Call call)
        {
            var parts = new Dictionary<string, byte[]>();
            var type = call.Raw.ContentType ?? "";
            int at = type.IndexOf("boundary=", StringComparison.Ordinal);
            if (at < 0) return parts;
            var body = Encoding.Latin1.GetString(call.RawBody);
            foreach (var part in body.Split("--" + type.Substring(at + 9).Trim('"')))
            {
                int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var name = head < 0 ? Match.Empty : Regex.Match(part.Substring(0, head), "name=\"([^\"]*)\"");
                if (!name.Success) continue;
                var content = part.Substring(head + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                parts[name.Groups[1].Value] = Encoding.Latin1.GetBytes(content);
            }
            return parts;
        }
    }
}
