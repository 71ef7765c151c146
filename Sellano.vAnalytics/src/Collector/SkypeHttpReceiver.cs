using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.XPath;
using NLog;
using Sellano.Common;


namespace Sellano.vAnalytics.Collector 
{
	public class SkypeHttpReceiver : IDisposable
	{
		private bool _running;
		private HttpListener _listener;

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// One receiver per process, so every collector shares the same listener and port.
		/// </summary>
		private static readonly SkypeHttpReceiver SingletonInstance = new SkypeHttpReceiver();
		public static SkypeHttpReceiver Instance
		{
			get { return SingletonInstance; }
		}
		private readonly Dictionary<string, ISkypePayloadHandler> _map = new Dictionary<string, ISkypePayloadHandler>();

		private SkypeHttpReceiver()
		{
			
		}

		/// <summary>
		///		Starts the listener thread to pull events off Skype for Business front end pools and hand them
		///		to the subscribed collectors.
		///		Only one instances of the HTTP receiver runs per collector. Redundant calls to Start() will have no effect.
		/// </summary>
		public void Start()
		{
			lock (this)
			{
				// Checked under the lock so concurrent callers cannot start a second listener
				// thread.
				if(_running)
					return;
				_running = true;
				var mainThread = new Thread(MainLoop) { IsBackground = true };
				mainThread.Start();				
			} 
		}

		/// <summary>
		///		Subscribe a Skype for Business real time collector to be notified when an event on this front end has arrives.
		/// </summary>
		public void Subscribe(string token, ISkypePayloadHandler handler)
		{
			// A repeated token replaces the earlier handler.
			_map[token] = handler;
			Start();
		}

		/// <summary>
		///		Unsubscribe a Skype for Business real time collector. If the last client unsubscribes, the HTTP 
		///		receiver listener thread stops.
		///	</summary>	
		public void Unsubscribe(string token)
		{
			_map.Remove(token);
			// Removing a token that is not present still stops the receiver when no subscribers
			// remain.
			if (_map.Count > 0)
				return;
			Stop();
			Thread.Sleep(2000);	// give some time for the listener to spin to an end as Stop() marks a flag, not for immediate.
		}

		/// <summary>
		///		Stops the Skype for Business HTTP receiver.
		/// </summary>
		public void Stop()
		{
			try
			{
				// Cleared first so that both the request loop and MainLoop end once GetContext is
				// released.
				_running = false;
				if (_listener != null)
				{
					// Stopping the listener makes a pending GetContext throw. MainLoop then sees
					// _running already false and exits without logging or the ten-minute wait.
					_listener.Stop();
					_listener = null; // avoid stop being called repeatedly
				}
			}
			catch (Exception error)
			{
				Logger.Error(error, "Error occurred while stopping HTTP receiver for Skype for Business");
			}
		}

		/// <summary>
		///		Main lifeloop for accepting incoming HTTP traffic as Skype for Business real time CDR's
		/// </summary>
		private void MainLoop()
		{
			while (_running)
			{
				try
				{
					StartListener();
				}
				catch (Exception error)
				{
					if (_running)
					{
						Logger.Error(error, "Listener error");
						// Any listener failure, including a failed Start, is retried after ten
						// minutes for as long as the receiver is running.
						Thread.Sleep(1000*60*10);	// ten minutes
					}
				}
			}
		}

		/// <summary>
		///		Reads the incoming request from Skype for Business real time payloads.
		/// </summary>
		private void StartListener()
		{
			string port = ServiceWrapper.Instance.GetConfigValue("van.http.listener.port", "22280");
			if (_listener != null)
				_listener.Close();
			_listener = new HttpListener();
			// Accepts any host name under /adr/skype/. The port comes from van.http.listener.port
			// and defaults to 22280.
			_listener.Prefixes.Add(string.Format("http://*:{0}/adr/skype/", port));
			_listener.Start();
			while (_running)
			{
				var ctx = _listener.GetContext();
				try
				{
					Logger.Trace("Received at URL {0} from {1}", ctx.Request.Url, ctx.Request.RemoteEndPoint);
					// always return some content. if no content, treat it as a heartbeat
					var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
					string data = reader.ReadToEnd();
					// An empty body is a heartbeat. It gets 200 OK without any front-end lookup.
					if(string.IsNullOrEmpty(data))
					{
						Logger.Debug("Received heartbeat on Skype HTTP listener...");
						SendResponse(ctx, 200, "OK");
						continue;
					}

					string feValue = GetFrontEnds(data);
					Logger.Trace("Received {0} bytes with front ends value: {1}", data.Length, feValue);
					if (string.IsNullOrEmpty(feValue))
					{
						// The catch below reports this to the pool as a 500 carrying the message.
						throw new Exception(string.Format("Unable to parse front ends value from Skype for Business real time payload {0}", data));
					}
					var feValues = feValue.Trim().Split(',');
					// Only the whole value is trimmed, so split entries keep any spaces around the
					// commas and must equal a subscribed token exactly. The first listed front end
					// that has a subscriber wins.
					var front_end_url = feValues.FirstOrDefault(feUrl => _map.ContainsKey(feUrl));
					ISkypePayloadHandler handler;
					if (!string.IsNullOrEmpty(front_end_url) && _map.TryGetValue(front_end_url, out handler))
					{
						// The pool gets its 200 before the handler runs, so the reply does not
						// wait on the collector's processing.
						SendResponse(ctx, 200, "OK");
						handler.OnReceiving(data);
					}
					else
					{
						string msg =
							string.Format(
								"Unable to match front end server value {0} to subscribing Skype for Business real time collectors", feValue);
						Logger.Error(msg);
						SendResponse(ctx, (int)HttpStatusCode.BadRequest, msg);
					}
				}
				catch(Exception ex)
				{
					Logger.Error(ex, "Unable to process request");
					SendResponse(ctx, (int)HttpStatusCode.InternalServerError, "Error: " + ex.Message);
				}
			}
			// Reached only once _running is false; it releases the listener.
			Stop();
		}

		/// <summary>
		///		Send a standard HTTP back to the Skype for Business pool.
		/// </summary>
		private static void SendResponse(HttpListenerContext ctx, int code, string responseString)
		{
			var response = ctx.Response;
			response.StatusCode = code;
			var buffer = Encoding.UTF8.GetBytes(responseString);
			// The length is set before the body is written, as HttpListener requires, so the reply
			// is not sent chunked.
			response.ContentLength64 = buffer.Length;
			var output = response.OutputStream;
			output.Write(buffer, 0, buffer.Length);
			response.Close();
		}

		/// <summary>
		///		Stops the HTTP receiver.
		/// </summary>
		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		///		Returns the front ends value from the Skype for Business real time payload.
		/// </summary>
		private static string GetFrontEnds(string payload)
		{
			if (string.IsNullOrEmpty(payload))
				throw new ArgumentNullException("payload");
			// <LyncDiagnostics xmlns="http://schemas.microsoft.com/rtc/2011/08/cdr"><ConnectionInfo><FrontEnds>
			// </FrontEnds>
			var doc = XPathUtil.Load(payload);
			const string NAV = "LyncDiagnostics/ConnectionInfo/FrontEnds";
			string frontEnds = XPathUtil.GetString(doc, NAV);
			return frontEnds;
		}
	}
}
