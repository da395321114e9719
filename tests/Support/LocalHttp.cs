/*
 * Picks a free loopback port by binding a TcpListener to port 0 and releasing it, then serves HTTP
 * on that URL. A background task accepts one request at a time, records it in Requests, asks the
 * handler for a status, content type and body, and writes the reply, so a slow handler delays the
 * next request. Dispose closes the listener, which makes the pending accept throw and ends the
 * loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>A small HTTP listener on 127.0.0.1 for the library's web tests.</summary>
    public sealed class LocalHttp : IDisposable
    {
        public sealed class Seen
        {
            public string Method, Path, Query, Body;
            public WebHeaderCollection Headers;
        }

        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Filled from the background task, hence a concurrent queue that tests can read from their
        /// own thread.
        /// </summary>
        public readonly ConcurrentQueue<Seen> Requests = new ConcurrentQueue<Seen>();
        public string Url { get; }

        public LocalHttp(Func<Seen, (int status, string type, byte[] body)> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Closing the listener makes the pending accept throw, and this ends the loop.
                    try { ctx = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var seen = new Seen
                    {
                        Method = ctx.Request.HttpMethod,
                        Path = ctx.Request.Url.AbsolutePath,
                        Query = ctx.Request.Url.Query,
                        Body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd(),
                        Headers = (WebHeaderCollection)ctx.Request.Headers
                    };
                    // The request is recorded before the handler runs.
                    Requests.Enqueue(seen);
                    var (status, type, body) = handler(seen);
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = type;
                    // Write failures, such as a client that has already gone, are swallowed so the
                    // loop keeps serving.
                    try { await ctx.Response.OutputStream.WriteAsync(body, 0, body.Length); ctx.Response.Close(); }
                    catch (Exception) { }
                }
            });
        }

        /// <summary>
        /// Always labels the body application/json, whatever the text is.
        /// </summary>
        public static (int, string, byte[]) Text(int status, string text) => (status, "application/json", Encoding.UTF8.GetBytes(text));

        public void Dispose() => _listener.Close();
    }
}
