/*
 * Runs one process-wide HTTP listener on a background thread and passes each request body to the
 * handler registered for the text after /acano/ in the request path. Subscribe registers a handler
 * and starts the thread once. Unsubscribe removes a handler and stops the listener when none
 * remain. The _running flag is shared between callers and the loop thread, and it ends both the
 * request loop and the outer restart loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using NLog;

namespace Sellano.vAnalytics.Collector
{
    public class AcanoHttpReceiver : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // ReSharper disable once InconsistentNaming
        private readonly Dictionary<string, IAcanoPayloadHandler> _map = new Dictionary<string, IAcanoPayloadHandler>();
        private static readonly AcanoHttpReceiver SingletonInstance = new AcanoHttpReceiver();
        private bool _running;
        private HttpListener _listener;

        private AcanoHttpReceiver()
        {
        }

        public static AcanoHttpReceiver Instance
        {
            get { return SingletonInstance; }
        }

        public void Start()
        {
            // The lock and the _running check make repeated Start calls, one per Subscribe, start
            // only a single thread.
            lock (this)
            {
                if (_running)
                {
                    return;
                }
                _running = true;
                var thread = new Thread(MainLoop) {IsBackground = true};
                thread.Start();
            }
        }

        public void Stop()
        {
            try
            {
                // _running is cleared before the listener stops, so MainLoop can tell the
                // exception caused by the stop from a real failure. Stopping the listener also
                // unblocks GetContext.
                _running = false;
                if (_listener != null)
                {
                    _listener.Stop();
                    _listener = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error occurred while stopping HTTP receiver for Acano");
            }
        }

        public void Subscribe(string token, IAcanoPayloadHandler handler)
        {
            _map[token] = handler;
            Start();
        }

        public void Unsubscribe(string token)
        {
            _map.Remove(token);
            // The last unsubscriber stops the listener. A later Subscribe starts a new thread
            // through Start, because _running is false by then.
            if (_map.Count == 0)
            {
                Stop();
                // Async shutdown requires extra time to process in-flight requests
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Retries StartListener until stopped. On a failure while still running, it closes the
        /// failed listener and waits 600000 ms, which is ten minutes, before creating a new one.
        /// </summary>
        private void MainLoop()
        {
            while (_running)
            {
                try
                {
                    StartListener();
                }
                catch (Exception e)
                {
                    if (_running)
                    {
                        Logger.Error(e, "Listener error");
                        var failed = _listener;
                        _listener = null;
                        if (failed != null)
                        {
                            failed.Close();
                        }
                        Thread.Sleep(600000);
                    }
                }
            }
        }

        /// <summary>
        /// Listens on all host names at the configured port (default 22280) under /adr/acano/.
        /// Requests are handled one at a time on this thread, and GetContext blocks until the next
        /// one arrives.
        /// </summary>
        private void StartListener()
        {
            var port = ServiceWrapper.Instance.GetConfigValue("van.http.listener.port", "22280");
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://*:{0}/adr/acano/", port));
            _listener.Start();

            while (_running)
            {
                HttpListenerContext ctx = _listener.GetContext();
                try
                {
                    Logger.Debug("Received at URL {0} from {1}", ctx.Request.Url, ctx.Request.RemoteEndPoint);
                    HttpListenerRequest request = ctx.Request;

                    var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                    var body = reader.ReadToEnd();

                    var path = request.Url.AbsolutePath;
                    var prefixEndPos = path.IndexOf("/acano/", StringComparison.Ordinal);
                    if (prefixEndPos < 0)
                    {
                        throw new Exception("Invalid request path: " + path);
                    }
                    // "/acano/" is 7 characters long, so for the path /adr/acano/abc the lookup
                    // key is "abc".
                    path = path.Substring(prefixEndPos + 7);
                    Logger.Debug("Received {0} bytes with token {1} ", body.Length, path);
                    IAcanoPayloadHandler cb;
                    // An unknown token gets a 400 response. Any exception while reading or
                    // dispatching the request, including one thrown by the handler, gets a 500
                    // response carrying the exception message.
                    if (_map.TryGetValue(path, out cb))
                    {
                        cb.OnReceiving(body);
                        SendResponse(ctx, 200, "OK");
                    }
                    else
                        SendResponse(ctx, 400, "Invalid path: " + ctx.Request.Url.AbsolutePath);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to process request");
                    SendResponse(ctx, 500, "Error: " + e.Message);
                }
            }
            // Reached once _running has been cleared between requests. Stop then releases the
            // listener.
            Stop();
        }

        /// <summary>
        /// Writes the UTF-8 text as the body with a matching Content-Length, then closes the
        /// response, which sends it.
        /// </summary>
        private static void SendResponse(HttpListenerContext ctx, int code, string responseString)
        {
            HttpListenerResponse response = ctx.Response;
            response.StatusCode = code;
            var buffer = Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length);
            response.Close();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
