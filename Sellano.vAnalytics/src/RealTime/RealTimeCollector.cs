/*
 * Base for per-system real-time collection: each Poll calls the derived GetRealTimeData, wraps the
 * result or the failure in a frame document and uploads it. The frame type depends on remembered
 * state: the previous status and error message, the last data sent, and the times of the last
 * upload and of the last key frame. Healthy polls send a full key frame after a status change or
 * when the key-frame interval elapses, otherwise a delta of the changed keys, otherwise a
 * heartbeat every 60 seconds. Failed polls follow the same pattern with error frames. State
 * advances only after an upload succeeds, so a failed upload leaves the next poll deciding from
 * the same state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
	public abstract class RealTimeCollector : IDisposable
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Keys into the system's decomposed connection info; the database name key may carry a
		/// numeric suffix, as GetDbConfigIndexByDbName reads it.
		/// </summary>
		public const string ConnInfoKey_CustomDbHost = "DBHost";
		public const string ConnInfoKey_DefaultPort = "PortNumber";
		public const string ConnInfoKey_CustomPort = "DBPort";
		public const string ConnInfoKey_DbName = "DatabaseName";
		public const string ConnInfoKey_UserName = "DBUserName";
		public const string ConnInfoKey_UserPassword = "DBPassword";

		internal readonly ViSystem System;
		public ICollectorHelper Helper { get; private set; }

		private readonly JsonSerializerSettings _jsonSerializerSettings;

		/// <summary>
		/// Baseline for deltas: a key frame replaces it wholesale and a delta frame patches it key
		/// by key.
		/// </summary>
		private IDictionary<string, object> _prevData;
		private RealTimeStatus _prevStatus;
		private string _prevErrorMsg;
		
		internal bool IsQueuedOrPolling
		{
			get;
			set;
		}
		/// <summary>
		/// Makes Poll calls on one collector run one at a time, including the throttle sleep.
		/// </summary>
		private readonly object _pollingThrottleLock = new object();
		
		private static readonly TimeSpan IntervalSendHeartbeat = new TimeSpan(0, 0, 60);


		private DateTime _timeLastDocUpload;
		private DateTime _timeLastKeyFrameUpload;

		internal TimeSpan IntervalSendKeyFrame { get; set; }


		protected bool RtEnabled;
		protected bool RtDetailEnabled;
		protected int RtPollIntervalMs;
		protected bool IsActive = true;
		/// <summary>
		/// A positive value means this system polls slower than the global cycle, and Poll sleeps
		/// the difference.
		/// </summary>
		internal int DifferenceSystemIntervalFromGlobalIntervalMs;
		internal int RealTimePollIntervalMs
		{
			get { return CollectorManager.Instance.RealTimePollIntervalMs; }
		}
		/// <summary>
		/// Per-key thresholds under which a change is not reported; values are compared
		/// numerically, or as parsed dates in seconds when the value is a string.
		/// </summary>
		protected readonly IDictionary<string, double> DeltaTolerances 
			= new Dictionary<string, double>();

		protected RealTimeCollector(ViSystem system)
		{
			this.System = system;
			this.Helper = ServiceWrapper.Instance;

			this.RtEnabled = system.GetConfig("rt.enabled", true);
			this.RtDetailEnabled = system.GetConfig("rt.detail.enabled", true);
			this.RtPollIntervalMs = system.GetConfig("rt.intervalMs", 0);
			this.DifferenceSystemIntervalFromGlobalIntervalMs = this.RtPollIntervalMs - this.RealTimePollIntervalMs;

			_prevData = new Dictionary<string, object>();
			_prevStatus = RealTimeStatus.Undefined;
			_prevErrorMsg = null;

			// A default time, together with the Undefined status, makes the first healthy poll a
			// key frame.
			_timeLastKeyFrameUpload = default(DateTime);
			_timeLastDocUpload = default(DateTime);

			_jsonSerializerSettings = new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore
			};

			IsQueuedOrPolling = false;
			
			// -1 means use the global interval; any other value is seconds, e.g. 300 gives five
			// minutes.
			var configIntervalSendKeyFrame = system.GetConfig("van.rdr.keyFrame.intervalSec",-1);
			if (configIntervalSendKeyFrame == -1)
			{
				IntervalSendKeyFrame = CollectorManager.Instance.IntervalSendKeyFrame;

			}
			else
			{
				IntervalSendKeyFrame = new TimeSpan(0,0,configIntervalSendKeyFrame);
			}
			Logger.Trace("IntervalSendKeyFrame.TotalSeconds is {0} for system {1} {2}", IntervalSendKeyFrame.TotalSeconds,this.System.id,system.name);
		}

		public void Poll()
		{
			if (!this.RtEnabled)
			{
				return;
			}
			ServerLoggingTarget.CurrentContext = this.System.id;
			// Sleeping inside the lock throttles every caller: with rt.intervalMs 15000 and a
			// global 10000, each poll holds the lock about 5 seconds after its upload.
			lock(_pollingThrottleLock)
			{
				GetAndUploadRealTimeData();
				if (this.DifferenceSystemIntervalFromGlobalIntervalMs > 0)
				{
					Thread.Sleep(this.DifferenceSystemIntervalFromGlobalIntervalMs);	//throttling for performance
				}
				
			}
				
		}
		/// <summary>
		/// Finds the connection key starting with DatabaseName whose value equals dbName and
		/// returns its suffix: "" for DatabaseName, "2" for DatabaseName2. A non-numeric suffix or
		/// no match gives null, and more than one match makes SingleOrDefault throw.
		/// </summary>
		protected string GetDbConfigIndexByDbName(string dbName)
		{
			var decomposedConnInfo = StringDataUtil.DecomposeData(this.System.connInfo);
			var dbkey = decomposedConnInfo.Keys.SingleOrDefault(key => key.StartsWith(ConnInfoKey_DbName) && decomposedConnInfo[key] == dbName);
			if (dbkey != null)
			{
				var val = dbkey.Replace(ConnInfoKey_DbName, "");
				if (val == string.Empty)
				{
					return val;
				}
				int indexNumeric;
				if (int.TryParse(val, out indexNumeric))
				{
					return val;
				}
			}
			
			Logger.Warn("Not able to identify index of database configuration settings for DbName: {0}. Found DbKey: {1}.", dbName, dbkey ?? "NULL");
			return null;
		}

		private void GetAndUploadRealTimeData()
		{
			IDictionary<string, object> data = null;
			RealTimeStatus status;
			string errorMsg = null;

			try
			{
				// Exceptions from the derived class become a status, so a failing system still
				// produces error frames.
				data = GetRealTimeData();
				status = RealTimeStatus.OK;
			}
			catch (WebException e)
			{
				// Logged only when _filter.Include accepts the message; the status is recorded
				// either way.
				if (_filter.Include(e.Message))
				{
					Logger.Error(e, "Unable to reach system {0} #{1} for real time data", this.System.name, this.System.id);
				}
				status = RealTimeStatus.Unreachable;
				errorMsg = e.Message;
			}
			catch (Exception e)
			{
				if (_filter.Include(e.Message))
				{
					Logger.Error(e, "Unable to extract real time data for system {0} #{1}", this.System.name, this.System.id);
				}

				status = RealTimeStatus.Error;
				errorMsg = e.Message;
			}

			RealTimeDocument doc = ConstructRealTimeDoc(status, errorMsg, data);
			// Null means nothing to send: no change and no heartbeat due.
			if (doc == null)
			{
				return;
			}

			// Upload data
			try
			{
				String docJson = JsonConvert.SerializeObject(doc, _jsonSerializerSettings);

				Helper.UploadRealTimeSystemDoc(docJson);
			}
			catch (Exception e)
			{
				// Returns before recording state, so the next poll decides from the same previous
				// status and times.
				Logger.Error(e, "Unable to send real time data for system {0} #{1}", this.System.name, this.System.id);
				return;
			}

			_prevStatus = status;
			_prevErrorMsg = errorMsg;

			_timeLastDocUpload = DateTime.Now;
			if (doc.IsKeyFrame)
			{
				_timeLastKeyFrameUpload = DateTime.Now;
			}

			// Error frames leave the baseline alone; the key frame forced when status returns to
			// OK resets it.
			if (status != RealTimeStatus.OK)
			{
				return;
			}

			if(doc is RealTimeKeyFrame){
				// A shallow copy, so later changes to the derived class's dictionary do not alter
				// the baseline.
				_prevData = (data == null) ?
							new Dictionary<string, object>() : new Dictionary<string, object>(data);
			} else if (doc is RealTimeDeltaFrame){
				// Only changed keys are merged; a key missing from new data stays in the baseline
				// until the next key frame.
				foreach (KeyValuePair<string, object> pair in ((RealTimeDeltaFrame)doc).Data){
					_prevData[pair.Key] = pair.Value;
				}
			}
		}

		private RealTimeDocument ConstructRealTimeDoc(RealTimeStatus status, string errorMsg, IDictionary<string, object> data)
		{
			if (status == RealTimeStatus.OK)
			{
				// Example: OK after Unreachable gives a key frame; OK with the last key frame 2
				// minutes ago and a 5-minute interval gives a delta if anything changed, else a
				// heartbeat if the last upload was at least 60 seconds ago, else nothing.
				if (_prevStatus != RealTimeStatus.OK || (DateTime.Now - _timeLastKeyFrameUpload) >= IntervalSendKeyFrame)
				{
					return new RealTimeKeyFrame
					{
						SysId = this.System.id,
						Status = status.ToString(),
						Data = data
					};
				}

				IDictionary<string, object> deltaData = CalculateDeltaData(data);

				if (deltaData != null && deltaData.Count > 0)
				{
					return new RealTimeDeltaFrame
					{
						SysId = this.System.id,
						Status = status.ToString(),
						Data = deltaData
					};
				}

				if ((DateTime.Now - _timeLastDocUpload) >= IntervalSendHeartbeat)
				{
					return new RealTimeHeartbeatFrame
					{
						SysId = this.System.id,
						Status = status.ToString()
					};
				}
			}
			else
			{
				// An error key frame marks the change away from OK, or refreshes after the
				// key-frame interval.
				if (_prevStatus == RealTimeStatus.OK || (DateTime.Now - _timeLastKeyFrameUpload) >= IntervalSendKeyFrame)
				{
					return new RealTimeErrorKeyFrame
					{
						SysId = this.System.id,
						Status = status.ToString(),
						ErrorMsg = errorMsg
					};
				}

				// Example: switching from Unreachable to Error, or to a different message, sends
				// an error delta.
				if (_prevStatus != status || !string.Equals(_prevErrorMsg, errorMsg))
				{
					return new RealTimeErrorDeltaFrame
					{
						SysId = this.System.id,
						Status = status.ToString(),
						ErrorMsg = errorMsg
					};
				}

				if ((DateTime.Now - _timeLastDocUpload) >= IntervalSendHeartbeat)
				{
					return new RealTimeErrorHeartbeatFrame
					{
						SysId = this.System.id,
						Status = status.ToString(),
						ErrorMsg = errorMsg
					};
				}
			}

			return null;
		}

		/// <summary>
		/// A key absent from the baseline is always reported; keys that disappeared from the data
		/// are never reported.
		/// </summary>
		private IDictionary<string, object> CalculateDeltaData(IEnumerable<KeyValuePair<string, object>> data)
		{
			var result = new Dictionary<string, object>();

			foreach (KeyValuePair<string, object> pair in data)
			{
				bool notMatch;

				// First compare with prev entries
				if (!_prevData.ContainsKey(pair.Key))
				{
					notMatch = true;
				}
				else if (DeltaTolerances.ContainsKey(pair.Key))
				{
					try
					{
						double tolerance = DeltaTolerances[pair.Key];

						if (pair.Value is string)
						{
							var prevDt = DateTime.Parse((string) _prevData[pair.Key]);
							var dt = DateTime.Parse((string) pair.Value);

							// Example: with tolerance 30, timestamps 20 seconds apart are
							// unchanged, while 30 seconds apart count as a change because the test
							// is >=.
							notMatch = Math.Abs((dt - prevDt).TotalSeconds) >= tolerance;
						}
						else
						{
							var prevVal = Convert.ToDouble(_prevData[pair.Key]);
							var val = Convert.ToDouble(pair.Value);

							// Example: with tolerance 0.5, 10.2 then 10.6 differ by 0.4 and are
							// not reported.
							notMatch = Math.Abs(val - prevVal) >= tolerance;
						}
					}
					catch (Exception e)
					{
						Logger.Warn(e, "Unable to evaluate delta tolerance for key \"{0}\" on system {1} #{2}", pair.Key, this.System.name, this.System.id);
						// When parsing or conversion fails, the key falls back to plain equality.
						notMatch = ! object.Equals(pair.Value, _prevData[pair.Key]);
					}

				}
				else
				{
					notMatch = ! DeepEquals(pair.Value, _prevData[pair.Key]);
				}

				if (notMatch)
				{
					result.Add(pair.Key, pair.Value);
				}
			}

			return result;
		}

		/// <summary>
		/// Null equals only null, different runtime types are unequal, and non-enumerables use
		/// Equals. Enumerables, including strings, are compared element by element in order and
		/// recursively, so {1,2} and {1,2,3} differ.
		/// </summary>
		private static bool DeepEquals(object a, object b)
		{
			if (a == null || b == null)
			{
				return a == null && b == null;
			}

			if (a.GetType() != b.GetType())
			{
				return false;
			}

			var aEnum = a as IEnumerable;
			var bEnum = b as IEnumerable;

			if (aEnum == null || bEnum == null)
			{
				return a.Equals(b);
			}

			IEnumerator aEnumerator = aEnum.GetEnumerator();
			IEnumerator bEnumerator = bEnum.GetEnumerator();
			bool aHasNext = aEnumerator.MoveNext();
			bool bHasNext = bEnumerator.MoveNext();

			while (aHasNext && bHasNext != false)
			{
				if (!DeepEquals(aEnumerator.Current, bEnumerator.Current))
				{
					return false;
				}
				aHasNext = aEnumerator.MoveNext();
				bHasNext = bEnumerator.MoveNext();
			}

			// Equal only if both sequences ran out at the same step.
			return aHasNext == bHasNext;
		}

		/// <summary>
		/// Derived classes must expect this method to be invoked no more than once per interval.
		/// </summary>
		/// <returns></returns>
		public abstract IDictionary<string, object> GetRealTimeData();

		/// <summary>
		/// Stops derived polling loops that check IsActive; Poll itself does not check it.
		/// </summary>
		public virtual void Dispose()
		{
			this.IsActive = false;
		}

		private readonly DupMessageFilter _filter = new DupMessageFilter();
	}
}
