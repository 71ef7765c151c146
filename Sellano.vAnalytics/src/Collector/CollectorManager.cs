/*
 * Keeps a schedule of data collectors for each configured system and for two collectors that
 * belong to no system, and runs a separate real-time polling loop. Init must run first: it sets
 * _service, logs in and starts RealTimePolling on an AsyncTask. Each RunBySchedule call reloads
 * config on the first call or when the service reports a refresh. It rebuilds collector entries at
 * most once per 60 seconds, then runs every due entry, either inline or on the thread pool.
 * _runningCollectors has its own lock; _rtCollectors is both the lock and the monitor that wakes
 * the real-time loop.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.RealTime;
using Sellano.vAnalytics.RealTime.Presence;

#endregion

namespace Sellano.vAnalytics.Collector
{
	public class CollectorManager : IDisposable
	{
		// ReSharper disable once SuspiciousTypeConversion.Global
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Created eagerly when the class is first used; with the private constructor this is the
		/// only instance.
		/// </summary>
		private static readonly CollectorManager SingletonInstance = new CollectorManager();
		public static CollectorManager Instance { get { return SingletonInstance; } }

		/// <summary>
		/// Assigned only in Init, so any path that reads config before Init has run finds it null.
		/// </summary>
		private ServiceWrapper _service;
		private TimeZoneInfo _timeZone;

		/// <summary>
		/// When false, RunBySchedule still refreshes config but returns before running any
		/// scheduled entry.
		/// </summary>
		private bool _pollingEnabled;

		public bool RealTimePollEnabled { get; set; }
		public int RealTimePollIntervalMs { get; set; }
		public TimeSpan IntervalSendKeyFrame { get; set; }
		private bool _realTimePollRunning;

		/// <summary>
		/// A unique id per system per collector class.
		/// </summary>
		internal class CollectorEntry
		{
			/// <summary>
			/// The first calculation anchors on Schedule.First instead of Next, and sets
			/// NextRunTime equal to LastRunTime, so a new entry is due as soon as that first slot
			/// passes.
			/// </summary>
			private bool _firstTime = true;

			public ViSystem System { get { return Collector.System; } }
			public DataCollector Collector;

			public ScheduleSpec Schedule;

			public DateTime LastRunTime;
			public DateTime NextRunTime;

			/// <summary>
			/// After the first call, it skips slots more than 10 seconds in the past. Example with
			/// a 60 s schedule: LastRunTime 12:00:00 and now 12:05:03 give 12:01, 12:02 and so on,
			/// stopping at 12:05:00, which is only 3 s back, so the entry is due at once instead of
			/// replaying missed slots.
			/// </summary>
			public void CalculateNextRunTime(TimeZoneInfo timezone)
			{
				if (_firstTime)
				{
					LastRunTime = Schedule.First(timezone);
					NextRunTime = LastRunTime;
					_firstTime = false;
				}
				else
				{
					NextRunTime = Schedule.Next(LastRunTime, timezone);

					// Try to fix the issue that it's never exact on the 10s mark (mid-conf and ended-conf polling will align with this)
					while ((NextRunTime - DateTime.Now).TotalSeconds < -10d)
						NextRunTime = Schedule.Next(NextRunTime, timezone);
				}
			}

			/// <summary>
			/// Keeps the later of the two times as the base. RunBySchedule stamps LastRunTime with
			/// the actual start, which is after the due NextRunTime, so the next slot is usually
			/// computed from when the run really started.
			/// </summary>
			public void SetNextRuntime(TimeZoneInfo timezone)
			{
				if (NextRunTime > LastRunTime)
					LastRunTime = NextRunTime;
				CalculateNextRunTime(timezone);
			}

			/// <summary>
			/// Equality and hashing use only system id and document type, so _runningCollectors
			/// treats two distinct entry objects for the same system and type as one key.
			/// </summary>
			private string Id { get { return System.id + ":" + Collector.DocumentType; } }

			public override int GetHashCode()
			{
				return Id.GetHashCode();
			}

			public override bool Equals(Object obj)
			{
				return Id.Equals(((CollectorEntry)obj).Id);
			}
		}

		/// <summary>
		/// Entries are added, replaced and removed on the RunBySchedule path and iterated there
		/// without a lock.
		/// </summary>
		private readonly List<CollectorEntry> _collectors = new List<CollectorEntry>();
		/// <summary>
		/// Holds entries queued in parallel mode. The value is the stored entry, so RunBySchedule
		/// can read the LastRunTime of the instance that is actually running.
		/// </summary>
		private readonly Dictionary<CollectorEntry, CollectorEntry> _runningCollectors = new Dictionary<CollectorEntry, CollectorEntry>();

		/// <summary>
		/// Also serves as the lock object and the Wait/Pulse monitor for RealTimePolling.
		/// </summary>
		private readonly List<RealTimeCollector> _rtCollectors = new List<RealTimeCollector>();

		/// <summary>
		/// Suppressing logs during the first times
		/// </summary>
		private bool _startup = true;
		private CollectorManager() { }

		/// <summary>
		/// The real-time loop starts here, but it waits because RealTimePollEnabled stays false
		/// until RefreshConfig reads it.
		/// </summary>
		public void Init()
		{
			_service = ServiceWrapper.Instance;
			_service.Login();
			EndpointPresenceManager.Instance.Init();
			AsyncTask task = new AsyncTask(RealTimePolling);
			task.StartTask();
		}

		private void RefreshConfig()
		{
			_service.UpdateServiceReferences();

			// time zone
			_timeZone = TimeZoneInfo.Local;
			string tzId = _service.GetConfigValue("windows.tz.id", null);
			if (tzId != null)
			{
				_timeZone = TimeZoneInfo.FindSystemTimeZoneById(tzId);
			}

			// historical polling
			bool prev = _pollingEnabled;
			// Only the exact lowercase string "true" enables polling; any other value, including
			// "True", disables it.
			_pollingEnabled = "true".Equals(_service.GetConfigValue("van.polling.enabled", "true"));
			if (_pollingEnabled)
			{
				// enable
				if (!prev || _startup)
				{
					Logger.Debug("Historical polling enabled");
				}
			}
			else // _pollingEnabled == false
			{
				// disable
				if (prev || _startup)
				{
					Logger.Debug("Historical polling disabled");
				}
			}

			// real time polling interval
			try
			{
				// A value of "5" is raised to 10 ms. A value Convert.ToInt32 cannot parse throws
				// and falls back to 1000 ms.
				RealTimePollIntervalMs = Convert.ToInt32(_service.GetConfigValue("van.rdr.intervalMs", "1000"));
				// don't let them go crazy
				RealTimePollIntervalMs = Math.Max(RealTimePollIntervalMs, 10);
			}
			catch (Exception)
			{
				RealTimePollIntervalMs = 1000;
			}

			// key frame interval
			try
			{
				// Example: "3" becomes 10 seconds, and an unparsable value gives 600 seconds.
				int sec = Convert.ToInt32(_service.GetConfigValue("van.rdr.keyFrame.intervalSec", "600"));
				// don't let them go crazy
				sec = Math.Max(sec, 10);
				IntervalSendKeyFrame = new TimeSpan(0, 0, sec);
			}
			catch (Exception)
			{
				IntervalSendKeyFrame = new TimeSpan(0, 0, 600);
			}

			// real time polling
			bool rtPrev = RealTimePollEnabled;
			RealTimePollEnabled = "true".Equals(_service.GetConfigValue("van.rdr.enabled", "true"));
			if (RealTimePollEnabled)
			{
				// enable
				if (!rtPrev || _startup)
				{
					if (!_startup)
					{
						Logger.Debug("Enabling real time polling");
					}
					// On the first RefreshConfig, _collectors is still empty because entries are
					// only built by the UpdateAdditionalConfig call below, so no systems are found
					// here. Real-time collectors then come from CreateCollectors.
					NotifyRealTimeEnabled();
					Logger.Debug("Real time polling enabled");
				}
			}
			else // RealTimePollEnabled == false
			{
				// disable
				if (rtPrev || _startup)
				{
					if (!_startup)
					{
						Logger.Debug("Disabling real time polling");
					}

					RemoveAllRealTimeCollectors();
					Logger.Debug("Real time polling disabled");
				}
			}

			CollectorFactory.CheckAdditionalCollectors(_service.GetConfigValue("van.custom.collector.assembly", null));

			string bypassList = _service.GetConfigValue("van.proxy.bypass.list", null);
			if (bypassList != null)
			{
				Logger.Info("Proxy bypass list: {0}", bypassList);
				// Entries are split on commas only; surrounding spaces are passed through as they
				// are.
				ProxyUtility.SetBypassList(bypassList.Split(','));
			}

			// Note: this UpdateAdditionalConfig call must be at very last part of RefreshConfig method
			UpdateAdditionalConfig(forceUpdate: true);
		}

		private DateTime _lastUpdateAdditionalConfigTime;
		/// <summary>
		/// Unless forced, this runs at most once per 60 seconds. Example: last update at 12:00:00,
		/// so a call at 12:00:45 returns and one at 12:01:01 proceeds.
		/// </summary>
		private void UpdateAdditionalConfig(bool forceUpdate)
		{
			if (!forceUpdate && (_lastUpdateAdditionalConfigTime.AddSeconds(60) > DateTime.Now))
				return;

			// System-agnostic entries are checked before per-system entries. Endpoints are updated
			// only while real-time polling is on.
			CheckSystemAgnosticCollectors();
			UpdateSystemCollectors();

			if (RealTimePollEnabled)
			{
				EndpointPresenceManager.Instance.UpdateEndpoints();
			}

			_lastUpdateAdditionalConfigTime = DateTime.Now;
		}

		/// <summary>
		/// PulseAll wakes RealTimePolling if it is blocked in Monitor.Wait, so newly enabled
		/// polling starts without waiting out the 60 s timeout.
		/// </summary>
		private void NotifyRealTimeEnabled()
		{
			lock (_rtCollectors)
			{
				// create systems NOT remove systems
				CreateRealTimeCollectors(GetEnabledSystems());
				Monitor.PulseAll(_rtCollectors);
			}
			EndpointPresenceManager.Instance.NotifyRealTimeEnabled();
		}

		/// <summary>
		/// Systems are derived from scheduled entries, so a system appears only if it has at least
		/// one entry, a non-null System and a positive id; each id is listed once.
		/// </summary>
		private IEnumerable<ViSystem> GetEnabledSystems()
		{
			//Use a dictionary to get a single vmr Key by system
			var dictionary = new Dictionary<long, ViSystem>();
			foreach (CollectorEntry collector in _collectors)
			{
				ViSystem system = collector.System;
				if (system != null && system.id > 0 && !dictionary.ContainsKey(system.id))
				{
					dictionary[system.id] = system;
				}
			}
			return dictionary.Values.ToArray();
		}

		private ViSystem[] GetSystems()
		{
			try
			{
				return _service.GetAllSystems();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the first system whose type matches, or null when none matches or the service
		/// call throws.
		/// </summary>
		public ViSystem GetSystem(String collectorType)
		{
			try
			{
				ViSystem[] systems = _service.GetAllSystems();
				return systems.FirstOrDefault(c => c.type == collectorType);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void ValidateAllSystemConfigurations()
		{
			ViSystem[] systems = GetSystems();
			if (systems == null || systems.Length == 0)
			{
				return;
			}
			string[] errors = new string[systems.Length];
			var errorIndex = 0;
			foreach (ViSystem system in systems)
			{
				if (system.pollEnabled)
				{
					Exception testException = null;
					// When the test throws, this default object gets Status = false, so the
					// failure is logged together with the exception message.
					var result = new TestConnectionStatus();

					try
					{
						result = CollectorFactory.TestConnectionToSystem(system, CollectorFactory.TestTypes.All);
					}
					catch (Exception ex)
					{
						result.Status = false;
						testException = ex;
					}

					if (!result.Status)
					{
						Logger.Error(testException, "Failed to validate system {0} #{1}", system.name, system.id);
						errors[errorIndex] = string.Join(", ", result.ErrorMessages) + (testException != null ? "; ex: " + testException.Message : "");
						++errorIndex;
					}
				}
			}
		}
		

		/// <summary>
		/// Each updated system loses all its entries and real-time collectors before being rebuilt,
		/// so changed settings always get fresh collector instances.
		/// </summary>
		private void UpdateSystemCollectors()
		{
			SystemDataContainer container = _service.GetSystemsUpdated();
			if (container.ViSystem != null && container.ViSystem.Length > 0)
			{
				foreach (ViSystem system in container.ViSystem)
				{
					RemoveCollectorForSystem(system.id);
				}
				CreateCollectors(container.ViSystem);
			}

			if (!String.IsNullOrEmpty(container.deletedSystemIds))
			{
				var sysIds = container.deletedSystemIds.Split(',');
				foreach (var sysId in sysIds)
				{
					// An id that is not a number throws here; the exception is not caught and
					// leaves UpdateAdditionalConfig.
					long sysIdLong = Int32.Parse(sysId);
					RemoveCollectorForSystem(sysIdLong);
				}
			}
		}

		/// <summary>
		/// A failure for one system is logged and the rest still proceed. Real-time collectors are
		/// then built for every system in the array, including any whose scheduled collectors
		/// failed.
		/// </summary>
		private void CreateCollectors(ViSystem[] systems)
		{
			foreach (ViSystem system in systems)
			{
				try
				{
					List<DataCollector> dataCollectors = CollectorFactory.CreateCollectorsForSystem(system);
					if (dataCollectors.Count == 0)
					{
						Logger.Warn("Nothing to poll for {0} #{1}", system.name, system.id);
					}
					foreach (DataCollector dataCollector in dataCollectors)
					{
						UpdateEntry(system, dataCollector);
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Failed to create collectors for system {0} #{1}", system.name, system.id);
				}
			}

			if (RealTimePollEnabled)
			{
				CreateRealTimeCollectors(systems);
			}
		}

		private void CreateRealTimeCollectors(IEnumerable<ViSystem> systems)
		{
			// Converts the sequence to an array only once, so it is not enumerated twice.
			ViSystem[] systemArray = systems as ViSystem[] ?? systems.ToArray();
			lock (_rtCollectors)
			{
				// add systems
				foreach (ViSystem system in systemArray)
				{
					// Tags log output with the system id for the duration of this system's work
					// and restores the previous context afterwards, even on error.
					object ctx = ServerLoggingTarget.CurrentContext;
					try
					{
						ServerLoggingTarget.CurrentContext = system.id;
						Logger.Debug("Removing all real time collectors for {0} #{1}", system.name, system.id);
						// Removing first means a system never ends up with two sets of real-time
						// collectors.
						RemoveRealTimeCollectorsForSystem(system.id);
						Logger.Debug("Creating real time collector instances for {0} #{1}", system.name, system.id);
						var rtDataCollectors = RealTimeCollectorFactory.CreateCollectorsForSystem(system);
						if (rtDataCollectors.Count == 0)
						{
							Logger.Warn("Nothing to poll (real time) for {0} #{1}", system.name, system.id);
						}
						else
						{
							_rtCollectors.AddRange(rtDataCollectors);
							Logger.Info("Added real time polling for {0} #{1}", system.name, system.id);
						}
					}
					catch (Exception ex)
					{
						Logger.Error(ex, "Failed to create real time collectors for system {0} #{1}", system.name, system.id);
					}
					finally
					{
						ServerLoggingTarget.CurrentContext = ctx;
					}
				}
			}
		}

		/// <summary>
		/// Looks for the config key "&lt;DocumentType&gt;.poll.schedule" and uses only the first
		/// match. If the value is "skip", or the key is absent, no entry is created and the
		/// "schedule is not set" warning is logged. A matching existing entry gets the new
		/// collector and schedule; otherwise a new entry is added. A parse failure is logged as
		/// disabled.
		/// </summary>
		private void UpdateEntry(ViSystem viSystem, DataCollector collector)
		{
			object ctx = ServerLoggingTarget.CurrentContext;
			try
			{
				ServerLoggingTarget.CurrentContext = viSystem.id;

				String configKey = collector.DocumentType + ".poll.schedule";
				if (viSystem.configValues != null)
				{
					foreach (ConfigValue config in viSystem.configValues)
					{
						if (configKey != config.key)
							continue;

						if (config.value == "skip")
							break;

						ScheduleSpec spec = ScheduleSpec.Parse(config.value);
						foreach (CollectorEntry collectorEntry in _collectors)
						{
							if (collectorEntry.System.id == viSystem.id &&
								collectorEntry.Collector.DocumentType == collector.DocumentType)
							{
								collectorEntry.Schedule = spec;
								collectorEntry.Collector = collector;
								Logger.Info("{0} updated for {1} #{2}", collector.DocumentType, viSystem.name, viSystem.id);
								collectorEntry.CalculateNextRunTime(_timeZone);
								return;
							}
						}

						// add new collector
						CollectorEntry newEntry = new CollectorEntry
						{
							Collector = collector,
							Schedule = spec
						};
						newEntry.CalculateNextRunTime(_timeZone);
						_collectors.Add(newEntry);
						Logger.Info("Added {0} polling for {1} #{2}", collector.DocumentType, viSystem.name, viSystem.id);
						return;
					}
				}

				Logger.Warn("{0} disabled for {1} #{2} because its schedule is not set", collector.DocumentType, viSystem.name, viSystem.id);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "{0} disabled for {1} #{2} due to error", collector.DocumentType, viSystem.name, viSystem.id);
			}
			finally
			{
				ServerLoggingTarget.CurrentContext = ctx;
			}
		}

		/// <summary>
		/// Disposes every matching collector before removing the entries, then drops the system's
		/// real-time collectors too.
		/// </summary>
		private void RemoveCollectorForSystem(long sysId)
		{
			object ctx = ServerLoggingTarget.CurrentContext;
			try
			{
				ServerLoggingTarget.CurrentContext = sysId;

				foreach (CollectorEntry collectorEntry in _collectors)
				{
					if (collectorEntry.System.id == sysId)
					{
						DataCollector dataCollector = collectorEntry.Collector;
						Logger.Info("Removing {0} polling for {1} #{2}", dataCollector.DocumentType, dataCollector.System.name, dataCollector.System.id);
						dataCollector.Dispose();
					}
				}
				_collectors.RemoveAll(e => e.System.id == sysId);

				RemoveRealTimeCollectorsForSystem(sysId);
			}
			finally
			{
				ServerLoggingTarget.CurrentContext = ctx;
			}
		}

		private void RemoveRealTimeCollectorsForSystem(long sysId)
		{
			lock(_rtCollectors)
			{
				// Iterates over a snapshot so that removing from _rtCollectors inside the loop is
				// allowed.
				foreach (RealTimeCollector rtCollector in _rtCollectors.ToList())
				{
					if (rtCollector.System.id == sysId)
					{
						rtCollector.Dispose();
						_rtCollectors.Remove(rtCollector);
						Logger.Info("Removed real time polling for {0} #{1}", rtCollector.System.name, rtCollector.System.id);
					}
				}
			}
		}

		private void RemoveAllRealTimeCollectors()
		{
			lock(_rtCollectors)
			{
				foreach (RealTimeCollector rtCollector in _rtCollectors)
				{
					object ctx = ServerLoggingTarget.CurrentContext;
					try
					{
						ServerLoggingTarget.CurrentContext = rtCollector.System.id;
						Logger.Info("Removed real time polling for {0} #{1}", rtCollector.System.name, rtCollector.System.id);
						rtCollector.Dispose();
					}
					finally
					{
						ServerLoggingTarget.CurrentContext = ctx;
					}
				}
				_rtCollectors.Clear();
			}
		}

		private void CheckSystemAgnosticCollectors()
		{
			CheckSystemAgnosticCollector("van.customData.pollingCycle");
			CheckSystemAgnosticCollector("van.appsData.pollingCycle");
		}
		/// <summary>
		/// Only the two keys passed by CheckSystemAgnosticCollectors are handled; any other key
		/// throws NotImplementedException.
		/// </summary>
		private void CheckSystemAgnosticCollector(string configKey)
		{
			Type collectorType;
			if ("van.customData.pollingCycle".Equals(configKey))
			{
				collectorType = typeof(CustomDataCollector);
			}
			else if ("van.appsData.pollingCycle".Equals(configKey))
			{
				collectorType = typeof(AppsDataCollector);
			}
			else
			{
				throw new NotImplementedException(
					String.Format("CheckSystemAgnosticCollector not implemented for configKey \"{0}\"", configKey));
			}

			String config = _service.GetConfigValue(configKey);
			// An empty or missing value drops every entry of this collector type.
			if (String.IsNullOrEmpty(config))
			{
				// remove collector
				_collectors.RemoveAll(e => e.Collector.GetType() == collectorType);
				return;
			}

			CollectorEntry entry = _collectors.Where(collectorEntry => collectorEntry.Collector.GetType() == collectorType).FirstOrDefault();
			if (entry != null)
			{
				// Compares the raw config string with Schedule.ToString(). If they are equal, the
				// entry and its timing are kept. Otherwise the entry is rebuilt and its timing
				// restarts from Schedule.First.
				if (config.Equals(entry.Schedule.ToString()))
					return;

				// recreate the entry
				_collectors.RemoveAll(e => e.Collector.GetType() == collectorType);
				Logger.Debug("Updating schedule for {0} polling: from {1} to {2}", collectorType, entry.Schedule, config);
			}
			
			CollectorEntry newEntry = new CollectorEntry()
			{
				Collector = CollectorFactory.GetSingletonCollector(collectorType),
				Schedule = ScheduleSpec.Parse(config)
			};
			newEntry.CalculateNextRunTime(_timeZone);
			_collectors.Add(newEntry);
			Logger.Info("Added {0} polling", collectorType);
		}

		public void RunBySchedule()
		{
			if (_startup || _service.Refresh())
			{
				RefreshConfig();
				_startup = false;
			}

			UpdateAdditionalConfig(forceUpdate: false);

			if (!_pollingEnabled)
				return;

			// Read on every call, so switching between inline and pooled execution takes effect on
			// the next pass.
			bool parallel = ("true" == ServiceWrapper.Instance.GetConfigValue("van.parallel.polling", "false"));

			foreach (CollectorEntry entry in _collectors)
			{
				if (entry.NextRunTime < DateTime.Now)
				{
					CollectorEntry existing;
					bool isRunning;
					lock (_runningCollectors)
					{
						isRunning = _runningCollectors.TryGetValue(entry, out existing);
					}
					if (isRunning)
					{
						// 1.01 days is about 24 h 14 min. A stale running mark is dropped, but the
						// entry still does not run in this pass; the next call can start it.
						if ((DateTime.Now - existing.LastRunTime).TotalDays > 1.01)
						{
							Logger.Error("Something is wrong because the collector is in running state for more than a day: {0}#{1}-{2} scheduled at {3}",
								existing.System.name, existing.System.id,
								existing.Collector.DocumentType, existing.NextRunTime.ToString("O"));
							lock (_runningCollectors)
							{
								_runningCollectors.Remove(existing);
							}
						}
						// Still running, so this entry is skipped for now
					}
					else
					{
						// Stamped before running. This value is what the staleness check measures
						// from and what SetNextRuntime uses as its base.
						entry.LastRunTime = DateTime.Now;
						if (parallel)
						{
							lock (_runningCollectors)
							{
								// Registered before queuing, so the next RunBySchedule pass sees
								// the entry as running. PooledTask removes it in finally, even if
								// ExecuteOne throws.
								_runningCollectors[entry] = entry;
							}
							// ThreadPool.QueueUserWorkItem is better than Thread.Start or AsyncTask because
							// no one references to dynamically created threads
							ThreadPool.QueueUserWorkItem(PooledTask, entry);											
						}
						else
						{
							ExecuteOne(entry);
						}
					}
				}
			}
		}

		private void PooledTask(object state)
		{
			CollectorEntry entry = (CollectorEntry)state;
			try
			{
				ExecuteOne(entry);
			}
			finally
			{
				lock (_runningCollectors)
				{
					_runningCollectors.Remove(entry);
				}
			}
		}

		/// <summary>
		/// If Poll returns false, the entry is retried 10 s later and the schedule is not advanced.
		/// If Poll throws, the error is logged and the schedule advances as on success.
		/// </summary>
		private void ExecuteOne(CollectorEntry entry)
		{
			object ctx = ServerLoggingTarget.CurrentContext;
			try
			{
				ServerLoggingTarget.CurrentContext = entry.System.id;
				try
				{
					Logger.Debug("Start polling {0} for {1} #{2}...",
						entry.Collector.DocumentType, entry.System.name, entry.System.id);

					DateTime startTime = DateTime.Now;
					bool shouldKeepRunning = entry.Collector.Poll();

					double totalSeconds = (DateTime.Now - startTime).TotalSeconds;
					Logger.Debug("Finished polling {0} for {1} #{2} in {3} seconds",
						entry.Collector.DocumentType, entry.System.name, entry.System.id,
						totalSeconds.ToString("N1"));

					if (!shouldKeepRunning)
					{
						entry.NextRunTime = DateTime.Now.AddSeconds(10);
						return;
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "{0} polling error for {1} #{2}",
						entry.Collector.DocumentType, entry.System.name, entry.System.id);
				}
				entry.SetNextRuntime(_timeZone);
			}
			finally
			{
				ServerLoggingTarget.CurrentContext = ctx;
			}
		}

		/// <summary>
		/// Runs until Dispose clears _realTimePollRunning. When enabled, it queues every idle
		/// collector on the thread pool, then sleeps RealTimePollIntervalMs while still holding the
		/// lock.
		/// </summary>
		private void RealTimePolling()
		{
			_realTimePollRunning = true;
			while (_realTimePollRunning)
			{
				lock (_rtCollectors)
				{
					if (RealTimePollEnabled)
					{
						foreach (RealTimeCollector rtCollector in _rtCollectors)
						{
							// The flag is set here and cleared by PooledRealTimePoll, so a
							// collector is never queued again while its previous poll is pending
							// or running.
							if (!rtCollector.IsQueuedOrPolling)
							{
								Interlocked.Increment(ref _pollingCounter);
								rtCollector.IsQueuedOrPolling = true;
								ThreadPool.QueueUserWorkItem(PooledRealTimePoll, rtCollector);
							}
						}
						// The counter tracks polls that are queued or running; a value above the
						// collector count is only logged.
						if (_pollingCounter > _rtCollectors.Count)
						{
							Logger.Error("Polling count {0} > collector count {1}", _pollingCounter, _rtCollectors.Count);
						}
						Thread.Sleep(RealTimePollIntervalMs); // the rest of the threads go back to sleep for RealTimePollInterval
					}
					else
					{
						// Wait releases the lock. It returns on PulseAll from
						// NotifyRealTimeEnabled or Dispose, or after 60 s, and the loop then
						// re-checks both flags.
						Monitor.Wait(_rtCollectors, 60000);
					}
				}
			}
		}

		/// <summary>
		/// Static, so it is shared by every caller of PooledRealTimePoll and updated only through
		/// Interlocked.
		/// </summary>
		private static int _pollingCounter;

		private static void PooledRealTimePoll(object state)
		{
			RealTimeCollector realTimeCollector = (RealTimeCollector)state;
			try
			{
				realTimeCollector.Poll();
			}
			finally
			{
				realTimeCollector.IsQueuedOrPolling = false;
				Interlocked.Decrement(ref _pollingCounter);
			}
		}

		/// <summary>
		/// The pulse lets a loop blocked in Wait see the cleared flag; a loop that is sleeping
		/// exits after its current interval. Scheduled collectors are disposed and the list is
		/// emptied.
		/// </summary>
		public void Dispose()
		{
			_realTimePollRunning = false;
			lock (_rtCollectors)
			{
				Monitor.PulseAll(_rtCollectors);
			}
			foreach (CollectorEntry collectorEntry in _collectors)
			{
				collectorEntry.Collector.Dispose();
			}
			_collectors.Clear();
		}
	}
}
