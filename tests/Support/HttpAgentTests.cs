/*
 * Runs the two HttpAgent variants against a real HttpListener on loopback. Serve waits for one
 * request on a worker task, calls the agent's send method on the test thread, then waits for the
 * task and returns what the server received. Each test can then assert on both the request sent
 * over the wire and the response fields the agent stored.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tests.Support
{
    public class HttpAgentTests
    {
        // Serves one request on a loopback listener; returns "METHOD path?query body".
        static string Serve(int code, string reply, Action<string> call)
        {
            // A TcpListener bound to port 0 gets a free port from the OS, which is released at
            // once so HttpListener can use it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                var seen = Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    string body;
                    // The body is read in full before the reply is sent; for a GET it is empty,
                    // which leaves the trailing space in the expected strings.
                    using (var r = new StreamReader(ctx.Request.InputStream)) body = r.ReadToEnd();
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    ctx.Response.StatusCode = code;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                    return ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body;
                });
                call($"http://127.0.0.1:{port}/api");
                // The bounded wait makes a request that never arrives fail the test instead of
                // hanging it, and Result surfaces any server-side exception.
                Assert.True(seen.Wait(10000));
                return seen.Result;
            }
            finally { listener.Close(); }
        }

        // GET only: Mono does not implement HttpWebRequest.GetRequestStream(out TransportContext),
        // which this agent's POST/PUT body path calls.
        [Fact]
        public void WebUrl35SendsParametersAndReadsReplyOrErrorBody()
        {
            var agent = new WebUrl35.HttpAgent("", 10);
            agent.WithData("a", "1");
            agent.WithData("b", "x y");

            // This agent encodes the space in "x y" in the query as "+", while the 45 agent's GET
            // below uses "%20".
            Assert.Equal("GET /api?a=1&b=x+y ", Serve(200, "ok", agent.ExecGet));
            Assert.Equal((200, "ok", true), (agent.ResponseCode, agent.ResponseContent, agent.IsResponseSuccess));

            // The same agent is reused: its data are sent again, and its response fields are
            // overwritten by the 404 reply and body.
            Serve(404, "missing", agent.ExecGet);
            Assert.Equal((404, "missing", false), (agent.ResponseCode, agent.ResponseContent, agent.IsResponseSuccess));
        }

        [Fact]
        public void WebUrl45SendsParametersAndReadsReplyOrRequestOnError()
        {
            var agent = new WebUrl45.HttpAgent("", 10);
            agent.WithData("a", "1");
            agent.WithData("b", "x y");
            // With form encoding set, the POST sends the data as the body, with "+" for the space.
            agent.AsFormUrlEncoded();

            Assert.Equal("POST /api a=1&b=x+y", Serve(200, "ok", agent.ExecPost));
            Assert.Equal((200, "ok"), (agent.ResponseCode, agent.ResponseContent));

            // On a 404 this agent does not keep the reply body: ResponseContent holds text that
            // contains the request method, and ResponseBytes is null.
            Assert.Equal("GET /api?a=1&b=x%20y ", Serve(404, "missing", agent.ExecGet));
            Assert.Equal(404, agent.ResponseCode);
            Assert.Contains("GET", agent.ResponseContent);
            Assert.Null(agent.ResponseBytes);
        }
    }
}
