// Stand-in for the Unity engine's UnityWebRequest on HttpClient: the body streams in the background and becomes visible, then done, at frame boundaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
        /// <summary>
        /// Upload progress is fixed at 1 in this stub, unlike Unity, which reports the fraction of
        /// the body sent so far.
        /// </summary>
        public float progress => 1f;
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler : IDisposable
    {
        private readonly List<byte> _received = new List<byte>();
        private byte[] _visible = Array.Empty<byte>();
        internal bool complete;

        internal void Receive(byte[] buffer, int count)
        {
            lock (_received) _received.AddRange(new ArraySegment<byte>(buffer, 0, count));
        }

        internal int ReceivedCount { get { lock (_received) return _received.Count; } }

        /// <summary>At a frame boundary: what has arrived becomes readable.</summary>
        internal void Publish()
        {
            lock (_received) _visible = _received.ToArray();
        }

        internal virtual void OnComplete() { }

        public byte[] data => GetData();
        public string text => GetText();
        public bool isDone => complete;
        public string error { get; internal set; }

        protected virtual byte[] GetData() => _visible;
        protected virtual string GetText() => Encoding.UTF8.GetString(_visible);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D _texture;
        private readonly bool _readable;

        public DownloadHandlerTexture() : this(true) { }
        /// <summary>
        /// The readable flag is stored but never used here, so the decoded texture is the same
        /// either way, unlike Unity, where false gives a texture whose pixels scripts cannot read.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { _readable = readable; }

        public Texture2D texture
        {
            get
            {
                if (_texture == null && complete && data.Length > 0)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(data)) _texture = t;
                }
                return _texture;
            }
        }

        internal override void OnComplete()
        {
            var t = new Texture2D(2, 2);
            if (data.Length > 0 && !t.LoadImage(data)) error = "Failed to decode texture";
        }

        public static Texture2D GetContent(UnityWebRequest www) =>
            (www.downloadHandler as DownloadHandlerTexture)?.texture ?? throw new InvalidOperationException("The download handler is not a texture handler.");
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = true })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private static readonly List<UnityWebRequest> InFlight = new List<UnityWebRequest>();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private CancellationTokenSource _cts;
        private Task _task;
        private volatile bool _transferDone;
        private int _published = -1;
        private UnityWebRequestAsyncOperation _op;
        private string _pendingError;
        private Result _pendingResult;

        static UnityWebRequest()
        {
            Stubs.Engine.FrameStartHooks += ProcessInFlight;
            Stubs.Engine.ResetHooks += () =>
            {
                foreach (var r in InFlight) r.Abort();
                InFlight.Clear();
            };
        }

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) : this(uri.AbsoluteUri, method) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// The limit is never applied to the transfer in this stub, which follows redirects by the
        /// HttpClient handler's own rule, unlike Unity, which stops after this many redirects.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Download progress stays 0 until the request is done in this stub, unlike Unity, which
        /// reports the fraction of the body received while the transfer runs.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => _task != null ? 1f : 0f;
        /// <summary>
        /// This counts only the bytes published at the last frame boundary, unlike Unity, which
        /// counts every byte received so far.
        /// </summary>
        public ulong downloadedBytes => (ulong)(downloadHandler?.data.Length ?? 0);

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public string GetRequestHeader(string name) => _headers.TryGetValue(name, out var v) ? v : null;

        public string GetResponseHeader(string name) => _responseHeaders != null && _responseHeaders.TryGetValue(name, out var v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => _responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            _op = new UnityWebRequestAsyncOperation { webRequest = this };
            _cts = new CancellationTokenSource();
            if (timeout > 0) _cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            bool file = url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
            var message = file ? null : BuildMessage();
            _task = Task.Run(() => file ? ReadFile() : Transfer(message));
            InFlight.Add(this);
            return _op;
        }

        private HttpRequestMessage BuildMessage()
        {
            var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            string contentType = null;
            foreach (var kv in _headers)
            {
                if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = kv.Value; continue; }
                msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
            }
            var body = uploadHandler?.data;
            if (body != null || contentType != null && method != kHttpVerbGET && method != kHttpVerbHEAD)
            {
                msg.Content = new ByteArrayContent(body ?? Array.Empty<byte>());
                var ct = contentType ?? uploadHandler?.contentType ?? "application/octet-stream";
                msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
            }
            return msg;
        }

        private async Task Transfer(HttpRequestMessage message)
        {
            try
            {
                using var resp = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, _cts.Token).ConfigureAwait(false);
                responseCode = (long)resp.StatusCode;
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                _responseHeaders = headers;
                using var stream = await resp.Content.ReadAsStreamAsync(_cts.Token).ConfigureAwait(false);
                var buffer = new byte[16384];
                int n;
                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, _cts.Token).ConfigureAwait(false)) > 0)
                    downloadHandler?.Receive(buffer, n);
                if ((int)resp.StatusCode >= 400)
                {
                    _pendingResult = Result.ProtocolError;
                    _pendingError = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
                else _pendingResult = Result.Success;
            }
            catch (OperationCanceledException)
            {
                _pendingResult = Result.ConnectionError;
                _pendingError = _aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception)
            {
                _pendingResult = Result.ConnectionError;
                _pendingError = "Cannot connect to destination host";
            }
            finally
            {
                _transferDone = true;
            }
        }

        private volatile bool _aborted;

        /// <summary>A file:// URL reads the local file, as the engine does.</summary>
        private Task ReadFile()
        {
            try
            {
                var bytes = System.IO.File.ReadAllBytes(new Uri(url).LocalPath);
                downloadHandler?.Receive(bytes, bytes.Length);
                _pendingResult = Result.Success;
            }
            catch (Exception)
            {
                _pendingResult = Result.ConnectionError;
                _pendingError = "Cannot connect to destination host";
            }
            _transferDone = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each frame boundary: waits (up to the timeout) until the transfer has news, shows what arrived, and once
        /// everything arrived and was shown for a frame, completes the request.
        /// </summary>
        private static void ProcessInFlight()
        {
            foreach (var r in InFlight.ToArray())
            {
                var dh = r.downloadHandler;
                var limit = DateTime.UtcNow.AddSeconds(r.timeout > 0 ? r.timeout + 1 : 60);
                // The frame start blocks here until the transfer has new bytes or finishes, or the
                // limit passes (timeout plus one second, or 60 seconds with no timeout), unlike
                // Unity, whose frames go on while the request runs.
                while (!r._transferDone && (dh == null || dh.ReceivedCount == r._published) && DateTime.UtcNow < limit)
                    r._task.Wait(5);
                int count = dh?.ReceivedCount ?? 0;
                if (r._transferDone && count == r._published)
                {
                    InFlight.Remove(r);
                    r.Finish();
                    continue;
                }
                dh?.Publish();
                r._published = count;
            }
        }

        private void Finish()
        {
            downloadHandler?.Publish();
            result = _pendingResult;
            error = _pendingError;
            if (downloadHandler != null)
            {
                downloadHandler.complete = true;
                if (result == Result.Success)
                {
                    downloadHandler.OnComplete();
                    if (downloadHandler.error != null)
                    {
                        result = Result.DataProcessingError;
                        error = downloadHandler.error;
                    }
                }
            }
            isDone = true;
            _op.Complete();
        }

        public void Abort()
        {
            if (_op == null || isDone) return;
            _aborted = true;
            _cts?.Cancel();
        }

        public void Dispose()
        {
            // Dispose only aborts in this stub and ignores both dispose-handler flags, unlike
            // Unity, which also disposes the handlers while those flags are true.
            if (!isDone) Abort();
        }

        // ---- factories ----
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Put(string uri, string bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData)));

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            r.uploadHandler.contentType = formData.headers["Content-Type"];
            return r;
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)));
            r.uploadHandler.contentType = contentType;
            return r;
        }

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");

        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace("+", " "));
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);

        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri.AbsoluteUri);
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] data, string file, string mime)> _fields = new List<(string, byte[], string, string)>();
        private readonly string _boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) => _fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
            _fields.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        /// <summary>
        /// The content type here is always multipart with a boundary, unlike Unity, whose form with
        /// only text fields is sent as application/x-www-form-urlencoded.
        /// </summary>
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=" + _boundary } };

        public byte[] data
        {
            get
            {
                var ms = new System.IO.MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in _fields)
                {
                    W("--" + _boundary + "\r\n");
                    if (f.file == null) W("Content-Disposition: form-data; name=\"" + f.name + "\"\r\n\r\n");
                    else W("Content-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + _boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
