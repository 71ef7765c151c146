/*
 * Serves HTTP on a free loopback port for tests. The constructor starts the listener and a
 * background thread that takes one request at a time, records it in Requests, and writes back
 * whatever the handler returns. A handler that throws yields a 500 whose body is the exception
 * text. Dispose closes the listener, which ends the serving loop. Code that reads Requests while
 * the server runs should lock it, as the serving thread adds to it under that lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sellano.Tests
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 for tests: answers each request through the handler and
    /// keeps what it received.
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string Path;
            public string Body;
            public WebHeaderCollection Headers;
        }

        public class Response
        {
            public int Status = 200;
            public string Body = "";
            public string ContentType = "text/xml; charset=utf-8";
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, Response> _handler;
        private readonly Thread _thread;

        public List<Request> Requests { get; } = new List<Request>();

        public int Port { get; }

        public string Url => "http://127.0.0.1:" + Port;

        public TestHttpServer(Func<Request, Response> handler)
        {
            _handler = handler;
            Port = FreePort();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Binds a listener to port 0 so the system picks an unused loopback port, reads that port
        /// back and releases it for the caller to bind.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives; once Dispose closes the listener this throws
                    // and the thread returns.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                // Reads the whole body as UTF-8 before the handler runs, so the handler gets it as
                // a string.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.PathAndQuery,
                    Body = body,
                    Headers = new WebHeaderCollection { context.Request.Headers }
                };
                lock (Requests)
                {
                    Requests.Add(request);
                }
                Response response;
                try
                {
                    response = _handler(request);
                }
                catch (Exception e)
                {
                    response = new Response { Status = 500, Body = e.ToString(), ContentType = "text/plain" };
                }
                // A null body is sent as empty. ContentLength64 counts UTF-8 bytes, not
                // characters: a body of "é" is one character but two bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(response.Body ?? "");
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Sends the response and ends this exchange before the loop waits for the next
                // request.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
