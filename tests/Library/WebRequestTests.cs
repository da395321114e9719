/*
 * Sends requests through the static WebRequest builder to a local HTTP server, then checks both
 * what reached the server and which callbacks ran. The bearer token and per-host headers are
 * static and stay set until removed, which is why the finally block removes them. Send starts a
 * request that completes only as Stubs.Player steps frames, hence RunUntil.
 */
using System.Linq;
using System.Threading;
using JALSALOR.ToolKit.Runtime;
using Xunit;

namespace Tests.Library
{
    public class WebRequestTests : GameTest
    {
        [Fact]
        public void PostsJsonAndGetsWithFieldsCarryingSharedHeaders()
        {
            using var http = new LocalHttp(r => r.Path == "/missing" ? LocalHttp.Text(404, "{}") : LocalHttp.Text(200, "{\"ok\":true}"));
            WebRequest.BearerToken = "token-1";
            // The third argument is a host, and a header is sent only to its own host. So X-Other,
            // bound to example.org, is absent from requests to 127.0.0.1.
            WebRequest.AddHeader("X-Client", "game", "127.0.0.1");
            WebRequest.AddHeader("X-Other", "no", "example.org");
            try
            {
                string body = null;
                bool completed = false;
                // POST fields become a JSON body that keeps value types: age 7 is written as a
                // number.
                WebRequest.Post<Response>(http.Url + "login").AddField("name", "amy").AddField("age", 7)
                    .OnSuccess(r => body = r.Handler.text).OnComplete(r => completed = true).Send();
                Assert.True(Stubs.Player.RunUntil(() => completed));
                Assert.Equal("{\"ok\":true}", body);

                Response failed = null;
                // GET fields become a form-encoded query string, with the space sent as "+".
                WebRequest.Get<Response>(http.Url + "missing").AddField("q", "a b").AddField("n", 3)
                    .OnFailure(r => failed = r).Send();
                Assert.True(Stubs.Player.RunUntil(() => failed != null));

                var seen = http.Requests.ToArray();
                Assert.Equal("POST", seen[0].Method);
                Assert.Equal("{\"name\":\"amy\",\"age\":7}", seen[0].Body);
                Assert.Equal("Bearer token-1", seen[0].Headers["Authorization"]);
                Assert.Equal("game", seen[0].Headers["X-Client"]);
                Assert.Null(seen[0].Headers["X-Other"]);
                Assert.StartsWith("application/json", seen[0].Headers["Content-Type"]);
                Assert.Equal("GET", seen[1].Method);
                Assert.Equal("?q=a+b&n=3", seen[1].Query);
                Assert.Equal("Bearer token-1", seen[1].Headers["Authorization"]);
                // The 404 is reported as a ProtocolError and runs OnFailure.
                Assert.Equal(UnityEngine.Networking.UnityWebRequest.Result.ProtocolError, failed.Result);
            }
            finally
            {
                WebRequest.RemoveHeader("AUTHORIZATION");
                WebRequest.RemoveHeader("X-Client", "127.0.0.1");
                WebRequest.RemoveHeader("X-Other", "example.org");
            }
        }

        [Fact]
        public void TimeoutAndUnreachableHostFailAndStillComplete()
        {
            // The handler sleeps 2500 ms, longer than the timeout set below, so the request must
            // fail rather than succeed.
            using var http = new LocalHttp(r => { Thread.Sleep(2500); return LocalHttp.Text(200, "{}"); });
            Response failed = null;
            int completes = 0;
            WebRequest.Get<Response>(http.Url + "slow").SetTimeout(1)
                .OnSuccess(r => Assert.Fail("a timed-out request must not succeed"))
                .OnFailure(r => failed = r).OnComplete(r => completes++).Send();
            Assert.True(Stubs.Player.RunUntil(() => completes > 0));
            // A timeout is reported as ConnectionError, and OnComplete still runs once.
            Assert.Equal(UnityEngine.Networking.UnityWebRequest.Result.ConnectionError, failed.Result);

            // No server is started on port 9 here. Send returns the request, so its Response can
            // be checked after OnComplete.
            var request = WebRequest.Post<Response>("http://127.0.0.1:9/none").OnComplete(r => completes++).Send();
            Assert.True(Stubs.Player.RunUntil(() => completes > 1));
            Assert.False(request.Response.IsSuccess);
        }
    }
}
