/*
 * Runs one process-wide HTTP listener on a background thread and routes each request body to the
 * handler registered for the token at the end of the request path. Subscribe registers a handler
 * and starts the thread, and Unsubscribe stops the listener once no tokens remain. MainLoop
 * recreates the listener after errors while _running is true. Stop clears _running and stops the
 * listener, so a blocked GetContext throws and the loop can exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Sellano.vAnalytics.Collector
{
    public class CtpsHttpReceiver : IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The private constructor and this static instance make every caller share one listener
        /// and one token map.
        /// </summary>
        private static readonly CtpsHttpReceiver SingletonInstance = new CtpsHttpReceiver();
        public static CtpsHttpReceiver Instance { get { return SingletonInstance; } }

        private bool _running;
        private readonly Dictionary<String, ICtpsPayloadHandler> _map = new Dictionary<string, ICtpsPayloadHandler>();

        private CtpsHttpReceiver()
        {
        }

        public void Start()
        {
            lock (this)
            {
                // The lock together with the _running check means that repeated Start calls, such
                // as one per Subscribe, launch only one listener thread.
                if (_running) return;
                _running = true;
                new Thread(MainLoop) {IsBackground = true}.Start();
            }
        }

        public void Stop()
        {
            try
            {
                _running = false;
                if (null == _listener)
                    return;
                // Stopping the listener unblocks a pending GetContext with an exception, which
                // MainLoop catches; since _running is already false, it exits without the retry
                // delay.
                _listener.Stop();
                _listener = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error occurred while stopping HTTP receiver for CTPS");
            }
        }

        public void Subscribe(String token, ICtpsPayloadHandler handler)
        {
            _map[token] = handler;
            Start();
        }

        public void Unsubscribe(String token)
        {
            _map.Remove(token);
            if (_map.Count > 0) return;
            Stop();
            // Blocks the caller for two seconds after the listener is stopped.
            Thread.Sleep(2000);
        }

        private void MainLoop()
        {
            while (_running)
            {
                try
                {
                    StartListener();
                }
                catch (Exception ex)
                {
                    // The listener is detached and closed so that the next StartListener creates a
                    // fresh one; while still running, a failure waits 600000 ms (ten minutes)
                    // before retrying.
                    var listener = _listener;
                    _listener = null;
                    if (null != listener)
                        listener.Close();
                    if (_running)
                    {
                        Logger.Error(ex, "Listener error");
                        Thread.Sleep(600000);
                    }
                }
            }
        }

        private HttpListener _listener;

        private void StartListener()
        {
            // The port comes from configuration and defaults to 22280; the * host in the prefix
            // accepts requests for any host name on that port.
            string portString = ServiceWrapper.Instance.GetConfigValue("van.http.listener.port", "22280");

            _listener = new HttpListener();

            //create the end point and listen on it
            _listener.Prefixes.Add(string.Format("http://*:{0}/adr/ctps/", portString));
            _listener.Start();

            //the server is going to listen indefinitely
            while (_running)
            {
                //Get the context for the request
                HttpListenerContext ctx = _listener.GetContext();
                try
                {
                    Logger.Trace("Received at URL {0} from {1}", ctx.Request.Url, ctx.Request.RemoteEndPoint);

                    var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                    string payload = reader.ReadToEnd();

                    string path = ctx.Request.Url.AbsolutePath;
                    // keep the unique token at the end
                    int index = path.IndexOf("/ctps/", StringComparison.Ordinal);
                    if (index < 0)
                        throw new Exception("Invalid request path: " + path);
                    // Six is the length of "/ctps/", so a path of /adr/ctps/abc123 yields the
                    // token abc123; anything after it, including further slashes, stays in the
                    // token.
                    path = path.Substring(index + 6);

                    Logger.Trace("Received {0} bytes with token {1} ", payload.Length, path);
                    ICtpsPayloadHandler handler;
                    // A known token gets 200 after its handler returns and an unknown one gets
                    // 400; an exception from reading the body or from the handler gets 500 with
                    // its message.
                    if (_map.TryGetValue(path, out handler))
                    {
                        handler.OnReceiving(payload);
                        SendResponse(ctx, 200, "OK");
                    }
                    else
                    {
                        SendResponse(ctx, 400, "Invalid path: " + ctx.Request.Url.AbsolutePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to process request");
                    SendResponse(ctx, 500, "Error: " + ex.Message);
                }
            }
            Stop();
        }

        private static void SendResponse(HttpListenerContext ctx, int code, string responseString)
        {
            //set the response
            HttpListenerResponse resp = ctx.Response;
            resp.StatusCode = code;
            byte[] buf = Encoding.UTF8.GetBytes(responseString);
            // The content length is the UTF-8 byte count, not the character count.
            resp.ContentLength64 = buf.Length;
            resp.OutputStream.Write(buf, 0, buf.Length);
            resp.Close();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
