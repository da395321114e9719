// Stand-in for the game's backend: routes requests to handlers and answers in the game's envelope {"code","message","data"}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class BackendServer : IDisposable
    {
        /// <summary>One request as a handler sees it.</summary>
        public sealed class Call
        {
            public string Method, Path, Rest, Account;
            public JObject Body;
            public NameValueCollection Query;
            public HttpListenerRequest Raw;
            public byte[] RawBody;

            public string Text(string name) => Body?.Value<string>(name) ?? Query[name];

            public int Int(string name)
            {
                var v = Text(name);
                return int.TryParse(v, out var i) ? i : (int)(Body?.Value<double?>(name) ?? 0);
            }
        }

        /// <summary>Thrown by a handler to answer with an error code and message.</summary>
        public sealed class Refusal : Exception
        {
            public readonly int Code;
            public Refusal(int code, string message) : base(message) { Code = code; }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<Call, object>> _routes = new Dictionary<string, Func<Call, object>>();
        private readonly Dictionary<string, Action<Call, HttpListenerResponse>> _raw = new Dictionary<string, Action<Call, HttpListenerResponse>>();
        private readonly object _gate = new object();

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        /// <summary>Starts on the given port on 127.0.0.1; port 0 takes a free one.</summary>
        public BackendServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            // Each area of the backend (a file of this partial class) adds its routes in a method named Add...Routes.
            foreach (var m in typeof(BackendServer).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (m.Name.StartsWith("Add") && m.Name.EndsWith("Routes") && m.GetParameters().Length == 0) m.Invoke(this, null);
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>Adds a handler for "METHOD path"; a path ending in "/*" takes the rest as Call.Rest.</summary>
        private void Route(string key, Func<Call, object> handler) => _routes[key] = handler;

        /// <summary>Adds a handler that writes its own reply (streams, files).</summary>
        private void RawRoute(string key, Action<Call, HttpListenerResponse> handler) => _raw[key] = handler;

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var call = new Call
            {
                Method = req.HttpMethod,
                Path = req.Url.AbsolutePath.Trim('/'),
                Query = HttpUtility.ParseQueryString(req.Url.Query),
                Raw = req
            };
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                call.RawBody = ms.ToArray();
            }
            var bodyText = Encoding.UTF8.GetString(call.RawBody);
            if (bodyText.TrimStart().StartsWith("{"))
            {
                try { call.Body = JObject.Parse(bodyText); }
                catch (JsonException) { }
            }
            var auth = req.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                lock (_gate) _tokens.TryGetValue(auth.Substring(7).Trim(), out call.Account);

            try
            {
                if (Find(_raw, call, out var raw))
                {
                    raw(call, ctx.Response);
                    return;
                }
                object data;
                if (!Find(_routes, call, out var handler)) throw new Refusal(404, "接口不存在");
                lock (_gate) data = handler(call);
                Reply(ctx.Response, 200, "success", data);
            }
            catch (Refusal r)
            {
                Reply(ctx.Response, r.Code, r.Message, null);
            }
            catch (Exception e)
            {
                Reply(ctx.Response, 500, e.Message, null);
            }
        }

        private static bool Find<T>(Dictionary<string, T> table, Call call, out T handler)
        {
            if (table.TryGetValue(call.Method + " " + call.Path, out handler)) return true;
            foreach (var kv in table)
            {
                var key = kv.Key;
                if (!key.EndsWith("/*")) continue;
                var prefix = key.Substring(0, key.Length - 1);
                if ((call.Method + " " + call.Path).StartsWith(prefix))
                {
                    call.Rest = (call.Method + " " + call.Path).Substring(prefix.Length);
                    handler = kv.Value;
                    return true;
                }
            }
            return false;
        }

        private static void Reply(HttpListenerResponse response, int code, string message, object data)
        {
            var json = JsonConvert.SerializeObject(new { code, message, data });
            var bytes = Encoding.UTF8.GetBytes(json);
            try
            {
                response.StatusCode = 200;
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>The account a request's token belongs to; refuses with 401 when there is none.</summary>
        private Account Caller(Call call)
        {
            if (call.Account == null || !_accounts.TryGetValue(call.Account, out var account)) throw new Refusal(401, "请先登录");
            return account;
        }

        public void Dispose()
        {
            try { _listener.Close(); }
            catch (Exception) { }
        }
    }
}
