/*
 * Exercises HttpInterface, a subclass and HttpUrlsForwarder against local listeners: a scripted
 * TestHttpServer that records each request, or a raw TcpListener where the test must control the
 * socket itself. The tests check how an error status surfaces (exception versus out status), that
 * a silent server trips the Timeout, what Post puts on the wire, that the subclass sends back the
 * session cookie set by its first answer, and that the forwarder posts to every URL despite a
 * failing one. Each server sits in a using block or is stopped in a finally, so its port is freed
 * even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class HttpInterfaceTests
    {
        [Fact]
        public void ErrorStatus_GetThrows_GetWithStatusReturnsBody()
        {
            using (var server = new TestHttpServer(r => new TestHttpServer.Response { Status = 404, Body = "<error>missing</error>" }))
            {
                var http = new HttpInterface();

                // The plain Get overload raises WebException on a 404, yet the body is still
                // readable from the exception's response through ParseWebResponse.
                var e = Assert.Throws<WebException>(() => http.Get(server.Url + "/a"));
                Assert.Equal(WebExceptionStatus.ProtocolError, e.Status);
                Assert.Equal("<error>missing</error>", HttpInterface.ParseWebResponse((HttpWebResponse)e.Response));

                // The overload with an out status returns the error body instead of throwing, so
                // callers can branch on the status code.
                Assert.Equal("<error>missing</error>", http.Get(server.Url + "/b", out var status));
                Assert.Equal(HttpStatusCode.NotFound, status);
            }
        }

        [Fact]
        public void NoAnswer_TimesOut()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start(); // connections wait in the backlog and are never answered
            try
            {
                // A short Timeout keeps the test quick; the backlogged connection never gets a
                // response, so Get has to end with WebExceptionStatus.Timeout rather than hang.
                var http = new HttpInterface { Timeout = 500 };

                var e = Assert.Throws<WebException>(() => http.Get("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"));

                Assert.Equal(WebExceptionStatus.Timeout, e.Status);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Post_SendsBodyContentTypeCredentialsAndHeaders()
        {
            using (var server = new TestHttpServer(r => new TestHttpServer.Response { Body = "<ok/>" }))
            {
                // Requests.Single below shows the Basic Authorization header goes out on the first
                // request, without waiting for a challenge.
                var http = new HttpInterface { Username = "api", Password = "pw", ContentType = "application/json" };

                // Extra headers are "Name: value" strings; the second has no space after the colon
                // and a nonstandard name, and must still arrive as User-Agent.
                Assert.Equal("<ok/>", http.Post(server.Url + "/x", "{\"a\":1}", new[] { "SOAPAction: CUCM:DB ver=10.5", "UserAgent:Probe/1.0" }));

                var request = server.Requests.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("{\"a\":1}", request.Body);
                Assert.Equal("application/json", request.Headers["Content-Type"]);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("api:pw")), request.Headers["Authorization"]);
                Assert.Equal("CUCM:DB ver=10.5", request.Headers["SOAPAction"]);
                Assert.Equal("Probe/1.0", request.Headers["User-Agent"]);
            }
        }

        [Fact]
        public async Task Polycom_SendsBackTheSessionCookieOfTheLogin()
        {
            // A raw listener is used because the test has to script the Set-Cookie header and read
            // each request head exactly as sent.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var heads = new List<string>();
            var serve = Task.Run(() =>
            {
                // Two connections are served in turn: the first answer sets a session cookie, the
                // second sets none, and each request head is read byte by byte up to the blank
                // line.
                foreach (var cookie in new[] { "Set-Cookie: JSESSIONID=s42; Path=/\r\n", "" })
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        heads.Add(head.ToString());
                        // Content-Length and Connection: close let the client read the two-byte
                        // body and open a new connection for the next Get, which is what the
                        // accept loop waits for.
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: 2\r\nConnection: close\r\n\r\nok");
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            });
            try
            {
                var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/console-service/";
                var http = new PolycomHttpInterface();

                Assert.Equal("ok", http.Get(url + "CreateConnection"));
                Assert.Equal("ok", http.Get(url + "ExchangeMessages"));

                // Waiting for the serve task, capped at 5 s, makes sure both heads are in the list
                // before it is inspected.
                Assert.Same(serve, await Task.WhenAny(serve, Task.Delay(5000)));
                Assert.DoesNotContain("Cookie:", heads[0]);
                Assert.Contains("Cookie: JSESSIONID=s42", heads[1]);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Forwarder_PostsToEveryUrlAndSwallowsFailures()
        {
            // Only /bad answers 500; every other path gets 200.
            using (var server = new TestHttpServer(r => new TestHttpServer.Response { Status = r.Path == "/bad" ? 500 : 200 }))
            {
                var forwarder = new HttpUrlsForwarder();
                // The bad URL comes first, so the good one is reached only if the failure is
                // swallowed.
                forwarder.AddUrls((server.Url + "/bad," + server.Url + "/good").Split(','));

                forwarder.SendPayload("<payload/>");

                // The recorded paths show the posts go out in the order added and continue after
                // the 500.
                Assert.Equal(new[] { "/bad", "/good" }, server.Requests.Select(r => r.Path));
                Assert.All(server.Requests, r => Assert.Equal("<payload/>", r.Body));
            }
        }
    }
}
