using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Collector.Exchange;
using Sellano.vAnalytics.VRS;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.Utils;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Polls room calendars in windows of _queryInterval days, from a saved time mark up to the
    /// current time, and uploads the meetings found as one compressed document per poll. Poll
    /// returns false while windows remain before the time it started.
    /// </summary>
    public class ExchgCalendarLogCollector : DataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string TimeMarkKey = "timeMark";
        private readonly EwsAdapter _adapter;
        private string _timeMark;
        private readonly string _documentLocalPath = AppDomain.CurrentDomain.BaseDirectory + @"logs\vAnalytics\CustomData\Local\";
        private readonly int _backQueryDays;
        private readonly int _queryInterval;
        private int _errorCount;
        private int _resourceCount;
        private double _errorThreshold;
        private readonly object _mainThreadLock;
        private Semaphore _semaphore;
        private readonly int _semaphoreMaxWidth;
        private readonly int _logInterval;
        private DateTime _lastLog;
        private readonly int _threadExpireInterval;
        private readonly HashSet<string> _unpolledResources;
        private readonly Dictionary<string, PollingResource> _pollingResources;
        private DateTime _currentStartTimeParam;
        private bool _queryExpired;
        private readonly int _batchSize = 100;
        private readonly string _fileName;
        private ResourceList _resourceList;

        /// <summary>
        /// Inner class to store throughout the time needed for polling a resource, and the cancellation token
        /// source used to cancel the polling thread
        /// </summary>
        private class PollingResource
        {
            public DateTime StartTime { get; set; }
            public CancellationTokenSource Source { get; set; }
        }

        public ExchgCalendarLogCollector(ViSystem system)
            : base(system)
        {
            var sysConfig = new SysConfig(this.System);
            _adapter = new EwsAdapter();
            _adapter.Init(sysConfig);
            _fileName = sysConfig.GetConfig("resourceListFile",
                AppDomain.CurrentDomain.BaseDirectory +
                @"logs\vAnalytics\Exchange\exchange.resources.txt");
            _resourceList = new ResourceList();
            _resourceList.Init(_fileName);

            _adapter.FailurePercentThreshold = !string.IsNullOrEmpty(sysConfig.GetConfigValue("failurePercentThreshold"))
                ? int.Parse(sysConfig.GetConfig("failurePercentThreshold", "20"))
                : int.Parse(sysConfig.GetConfig("van.exchg.failurePercentThreshold", "20"));
            _adapter.FailedMailboxes = new HashSet<string>();

            _batchSize = !string.IsNullOrEmpty(sysConfig.GetConfigValue("batchSize"))
                ? int.Parse(sysConfig.GetConfig("batchSize", _batchSize + ""))
                : int.Parse(sysConfig.GetConfig("van.exchg.batchSize", "100"));
            // Stored negated so AddDays goes back in time. For example, a setting of 30 becomes
            // -30, and a first poll starts at 00:00 UTC thirty days earlier.
            _backQueryDays = !string.IsNullOrEmpty(sysConfig.GetConfigValue("backQueryDays"))
                ? -int.Parse(sysConfig.GetConfig("backQueryDays", "30"))
                : -int.Parse(sysConfig.GetConfig("van.exchg.backQueryDays", "30"));
            // At least one day. A zero interval would leave start equal to endTimestamp, and the
            // window loop would never end.
            _queryInterval = Math.Max(1, int.Parse(sysConfig.GetConfig("van.exchg.queryInterval.days", "1")));
            _documentLocalPath = sysConfig.GetConfig("documentLocalPath", _documentLocalPath);
            _mainThreadLock = new Object();
            // At least one slot. A zero-width semaphore would block every worker on WaitOne, so
            // the window would never finish.
            _semaphoreMaxWidth = Math.Max(1, int.Parse(sysConfig.GetConfig("van.exchg.queryNumThreads", "3")));
            _logInterval = Math.Max(1, int.Parse(sysConfig.GetConfig("van.exchg.logInterval.minutes", "30")));
            _threadExpireInterval = Math.Max(1, int.Parse(sysConfig.GetConfig("van.exchg.threadExpireInterval.minutes", "120")));
            _unpolledResources = new HashSet<string>();
            _pollingResources = new Dictionary<string, PollingResource>();

            /**
             * Add an event handler, to be called in case of updates to the room resources file, in order to 
             * reload the room resources list.
             */
            _resourceList.OnResourceListUpdated += OnResourceListUpdate; //updated file
        }

        private void OnResourceListUpdate(object sender, EventArgs e)
        {
            // Dropping the list makes the next Poll rebuild it from _fileName.
            _resourceList = null;
        }

        public override TestConnectionStatus TestConnection()
        {
            return new TestConnectionStatus(true);
        }

        /// <summary>
        /// Poll calendar event logs from each room resource. Get the room resources from the room file, or all the room resources if the file doesn't exit.
        /// The design here is to utilize a "poll marker" in order to track the current progress of this collection, and to query for events that occurred
        /// since the last poll marker, until UtcNow or at most until the max batch size.
        /// </summary>
        /// <returns></returns>
        public override bool Poll()
        {
            //Record a time to update the progress log
            _lastLog = DateTime.UtcNow;

            // Failed mailboxes are tracked per poll, not across polls.
            _adapter.FailedMailboxes.Clear();

            if (_resourceList == null)
            {
                _resourceList = new ResourceList();
                _resourceList.Init(_fileName);
            }

            //Compose a collection of resources to poll, from the room resources file if it exists, or from the
            //pulled list of Exchange rooms
            List<string> roomResourcesList = _resourceList.List;

            // A null list from the file counts as empty, so rooms are then fetched from Apps.
            List<string> mailboxes = roomResourcesList ?? new List<string>();

            List<string> resources = new List<string>();
            if (mailboxes.Count == 0)
            {
                //Exchange external API connection to get the list of rooms
                ExchangeRoom[] roomList = _adapter.GetRoomListFromApps();

                if (roomList.Count() != 0)
                {
                    Logger.Debug("Found {0} rooms from Apps.", roomList.Count());
                    foreach (var room in roomList)
                    {
                        // Only rooms with at least one endpoint are polled.
                        if (room.EndpointsList.Count != 0)
                        {
                            resources.Add(room.EmailAddress);
                        }
                    }
                    Logger.Debug("Found {0} collaboration rooms to poll the meetings data.", resources.Count);
                }
                else
                {
                    Logger.Warn("Nothing to query: room list received from Apps is empty");
                    // Returning true without an upload leaves the time mark where it was.
                    return true;
                }
            }
            else
            {
                Logger.Info("Room resources file is found with {0} resources.", mailboxes.Count);
                resources.AddRange(mailboxes);
            }

            if (resources.Count == 0)
            {
                Logger.Warn("No collaboration rooms found, to poll the meetings data.");
                return true;
            }

            // _timeMark is set only while a run is unfinished. Once a run completes it is cleared,
            // and the mark is read back from the last uploaded document's metadata.
            string lastPollMarker = _timeMark;
            if (lastPollMarker == null)
            {
                Document lastDoc = GetLastDocument();
                if (lastDoc != null)
                {
                    var metaData = StringDataUtil.DecomposeData(lastDoc.metadata);
                    lastPollMarker = metaData.ContainsKey(TimeMarkKey) ? metaData[TimeMarkKey] : null;
                }
            }

            var startDate = string.IsNullOrEmpty(lastPollMarker) ? DateTime.UtcNow.AddDays(_backQueryDays).Date : DateTimeUtil.ParseAsUtc(lastPollMarker);

            return PollMeetingsTillNow(resources, startDate);
        }

        /// <summary>
        /// Query calendar event data from every resource in parallel, and upload the content as a compressed file
        /// </summary>
        /// <returns></returns>
        private bool PollMeetingsTillNow(List<string> list, DateTime start)
        {
            var meetingCount = 0;
            var docWriter = new ZipDocumentWriter("ExchgMeetings");
            Logger.Debug("Poll batch size defined as {0} records.", _batchSize);

            // The end is fixed on entry, so the loop stops even though time keeps moving.
            var end = DateTime.UtcNow;
            // The batch limit is checked only between windows, so a window is never split. With a
            // limit of 100 and windows of 80 and 60 meetings, both are written and 140 are
            // uploaded.
            while (start < end && meetingCount < _batchSize)
            {
                var endTimestamp = start.AddDays(_queryInterval);
                if (endTimestamp > end)
                    endTimestamp = end;
                // If this throws, nothing is uploaded and the time mark stays at the last uploaded
                // window.
                var meetings = QueryAndMergeParallel(list, start, endTimestamp);
                // A window in which a room's query expired is neither written nor passed, so the
                // next poll queries it again from its start.
                if (_queryExpired)
                    break;
                if (meetings.Count > 0)
                {
                    meetingCount += meetings.Count;
                    // Each non-empty window becomes one QueryResult element. Empty windows write
                    // nothing but still advance start.
                    docWriter.XmlWriter.WriteStartElement("QueryResult");
                    docWriter.XmlWriter.WriteAttributeString("start", start.ToString("o"));
                    docWriter.XmlWriter.WriteAttributeString("end", endTimestamp.ToString("o"));
                    foreach (var meeting in meetings)
                    {
                        var xmlString = XmlSerializerUtil.Serialize(meeting);
                        var xmldoc = new XmlDocument();
                        xmldoc.LoadXml(xmlString);
                        docWriter.Append(xmldoc.DocumentElement);
                    }
                    docWriter.XmlWriter.WriteEndElement();
                }
                start = endTimestamp;
            }

            var timeMark = start.ToString("o");
            var metaData = new Dictionary<string, string>()
            {
                {TimeMarkKey, timeMark}
            };

            byte[] data = docWriter.Close();
            // The document is uploaded even with no meetings, so its metadata still carries the
            // advanced time mark.
            UploadDocument("ExchgCalendarLog", StringDataUtil.ComposeData(metaData), meetingCount > 0 ? data : null);
            Logger.Debug("Uploaded ExchgCalendarLog document.");

            var completed = start >= end;
            // An unfinished run keeps the mark in memory, so the next Poll resumes without reading
            // the document back.
            _timeMark = completed ? null : timeMark;
            return completed;
        }
        /// <summary>
        /// Query calendar event data from every room resource serially (non-parallel)
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private List<Meeting> QueryAndMergeSerial(IReadOnlyCollection<string> resourceIds, DateTime start, DateTime end)
        {
            var set = new List<Meeting>();

            _errorCount = 0;
            _resourceCount = resourceIds.Count;
            _errorThreshold = _resourceCount * _adapter.FailurePercentThreshold / 100.0;

            //Execute each query sequentially and add the results to the result set
            foreach (var id in resourceIds)
            {
                QueryAndMergeSingle(id, start, end, set);
                if (_errorCount > _errorThreshold)
                {
                    throw new Exception(string.Format("Too many errors: {0} out of {1} queries failed", _errorCount, _resourceCount));
                }
            }

            var list = new List<Meeting>(set); //to list for faster sorting
            list.Sort(MeetingStartTimeComparer.Instance);

            return list;
        }

        /// <summary>
        /// Query calendar event data from every room resource in parallel
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private List<Meeting> QueryAndMergeParallel(IReadOnlyCollection<string> resourceIds, DateTime start, DateTime end)
        {
            Logger.Debug("Beginning concurrent query of Exchange calendar data between interval {0} ~ {1}", start, end);
            var set = new List<Meeting>();

            //Initialize the error count, error threshold, and flag. Note that these must be read in the main thread,
            //and are here initialized outside of the critical section
            _errorCount = 0;
            _resourceCount = resourceIds.Count;
            // The threshold is compared with a strict greater-than. With 40 rooms at 20%, the
            // threshold is 8.0 and the ninth failure throws.
            _errorThreshold = _resourceCount * _adapter.FailurePercentThreshold / 100.0;
            //Instantiate a semaphore that holds the desired number of threads
            lock (_pollingResources)
            {
                _semaphore = new Semaphore(_semaphoreMaxWidth, _semaphoreMaxWidth);
            }

            //Record the start time of the current polling request, so releases from stale requests are ignored
            _currentStartTimeParam = start;
            _queryExpired = false;

            //Critical section 1: Initialize the unpolled resources list
            lock (_unpolledResources)
            {
                _unpolledResources.Clear();
                foreach (var res in resourceIds)
                {
                    _unpolledResources.Add(res);
                }
            }
            //Critical section 2: Initialize the resources list
            lock (_pollingResources)
            {
                _pollingResources.Clear();
            }

            //Queue a work item for each query
            foreach (var id in resourceIds)
            {
                // Every work item gets its own start and end. The result list is shared and is
                // locked in QueryAndMergeSingle.
                ThreadPool.QueueUserWorkItem(QueryAndMergeCritical, new object[] { id, start, end, set, _semaphore });
            }

            //Continue until all queued work is complete
            while (_unpolledResources.Count > 0)
            {
                //Enter critical section 3: wait until completion signal
                lock (_mainThreadLock)
                {
                    //Log the status and time since last log update
                    if (DateTime.UtcNow > _lastLog.AddMinutes(_logInterval))
                    {
                        Logger.Debug("Continuing concurrent query of Exchange calendar data between interval {0} ~ {1}...{2} resources remaining", start, end, _unpolledResources.Count);
                        //Critical section 4: log current Polling Resources and waiting times - note that this critical section is nested within 
                        //the outer critical section 3, so must never attempt to acquire the outer critical section later (it will cause a deadlock because acquiring the 
                        //mainThreadLock will not return until it can acquire the lock for this critical section)
                        string msg = "Currently polling resources:";
                        var now = DateTime.UtcNow;
                        lock (_pollingResources)
                        {
                            foreach (KeyValuePair<string, PollingResource> pair in _pollingResources)
                            {
                                var minutes = (now - pair.Value.StartTime).TotalMinutes;
                                msg += string.Format(" {0} for {1} minutes;", pair.Key, minutes);
                            }
                        }
                        Logger.Debug(msg);
                        _lastLog = DateTime.UtcNow;
                    }

                    //Stop all queries that have taken more than the class failure threshold
                    //i.e. it's faster to retry these resources in a future poll
                    var expired = new List<string>();
                    //Critical section 5: Cancel threads that have polled too long, so they are retried in a future poll marker
                    lock (_pollingResources)
                    {
                        // Expired ids are only collected here. Removing them inside this foreach
                        // would invalidate the dictionary enumerator.
                        foreach (KeyValuePair<string, PollingResource> pair in _pollingResources)
                        {
                            if (DateTime.UtcNow > pair.Value.StartTime.AddMinutes(_threadExpireInterval))
                            {
                                string resource = pair.Key;
                                Logger.Debug("Expiration of thread polling resource {0} for interval {1} ~ {2}. Requesting cancellation...", resource, start, end);
                                expired.Add(resource);
                                _queryExpired = true;
                                // Cancellation does not count toward _errorCount, because
                                // QueryAndMergeSingle catches OperationCanceledException
                                // separately.
                                pair.Value.Source.Cancel();

                            }
                        }
                    }
                    //Release resources for expired threads
                    foreach (var id in expired)
                    {
                        // Releasing here lets the wait loop finish without waiting for the
                        // cancelled worker. The worker's own later release then finds no entry and
                        // frees no second slot.
                        ReleaseResource(id, start);
                    }

                    //Check to see if too many errors have occurred and if so, cancel all work, throw an exception
                    if (_errorCount > _errorThreshold)
                    {
                        throw new Exception(string.Format("Too many errors: {0} out of {1} queries failed", _errorCount, _resourceCount));
                    }
                    //Wait until a thread signals that it has completed
                    Monitor.Wait(_mainThreadLock, TimeToWaitMs());
                }
            }

            Logger.Debug("Ending concurrent query of Exchange calendar data between interval {0} ~ {1}", start, end);

            var list = new List<Meeting>(set); //to list for faster sorting
            list.Sort(MeetingStartTimeComparer.Instance);

            return list;
        }

        /// <summary>
        /// Return the smallest of (the log interval, each polling thread's expire interval) less the time since each corresponds last activity/start, respectively
        /// Never less than five milliseconds
        /// </summary>
        /// <returns></returns>
        private int TimeToWaitMs()
        {
            // Example: with a 30-minute log interval last logged 10 minutes ago, 20 minutes
            // remain. A query started 119 minutes ago with a 120-minute expiry leaves 1 minute, so
            // the wait is 60000 ms.
            TimeSpan logTimeSpan = new TimeSpan(0, _logInterval, 0);
            TimeSpan since = logTimeSpan - (DateTime.UtcNow - _lastLog);
            int lessTime = (int)since.TotalMilliseconds;

            TimeSpan expireTimeSpan = new TimeSpan(0, _threadExpireInterval, 0);
            lock (_pollingResources)
            {
                foreach (var resource in _pollingResources.Values)
                {
                    since = expireTimeSpan - (DateTime.UtcNow - resource.StartTime);
                    lessTime = Math.Min(lessTime, (int)since.TotalMilliseconds);
                }
            }

            // Deadlines already passed give negative values, which are raised to 5 ms.
            return lessTime < 5 ? 5 : lessTime;
        }

        /// <summary>
        /// Query and merge a single resource and add it to the calendar events dictionary Concurrent facade method
        /// </summary>
        /// <param name="state"></param>
        private void QueryAndMergeCritical(object state)
        {
            //For logging, need to set the system ID on this new thread
            var loggingContext = ServerLoggingTarget.CurrentContext;
            // Thread pool threads are reused, so the previous context is saved and restored in
            // finally.
            ServerLoggingTarget.CurrentContext = this.System.id;

            var param = (object[])state;
            var id = (string)param[0];
            var start = (DateTime)param[1];
            var end = (DateTime)param[2];
            var set = (List<Meeting>)param[3];
            var semaphore = (Semaphore)param[4];
            var source = new CancellationTokenSource();

            try
            {
                //Wait for the semaphore to allow this task to proceed
                semaphore.WaitOne();

                Logger.Debug("Beginning concurrent query of resource {0} for events between interval {1} ~ {2}...", id, start, end);

                //Register this resource as polled
                //Critical section 6: add this resource to the polling list so its cancellation token can be cancelled in future polls (when expired)
                lock (_pollingResources)
                {
                    // Ids in one window must be distinct, because Dictionary.Add throws on a
                    // repeated key.
                    if (semaphore == _semaphore)
                    {
                        _pollingResources.Add(id, new PollingResource() { StartTime = DateTime.UtcNow, Source = source });
                    }
                }

                QueryAndMergeSingle(id, start, end, set, source.Token);
            }
            finally
            {
                // The finally block runs even when the query throws, so the resource always leaves
                // the unpolled set.
                Logger.Debug("Ending concurrent query of resource {0} for events between interval {1} ~ {2}", id, start, end);

                //Release the unpolled and polling resources
                lock (_pollingResources)
                {
                    if (semaphore == _semaphore)
                    {
                        ReleaseResource(id, start);
                    }
                    else if (!source.IsCancellationRequested) // an expired query's slot was freed by the main loop
                    {
                        try
                        {
                            semaphore.Release();
                        }
                        catch (SemaphoreFullException e)
                        {
                            Logger.Error(e, "Attempted to release a full semaphore");
                        }
                    }
                }

                //Restore the logging context on this thread
                ServerLoggingTarget.CurrentContext = loggingContext;

                //Sleep for five seconds to prevent sudden bursts of queries
                Thread.Sleep(5000);

                //Release the main thread, so it can fetch the next G threads to poll
                lock (_mainThreadLock)
                {
                    // Wakes the main loop to recheck the remaining count, errors and expiries.
                    Monitor.PulseAll(_mainThreadLock);
                }
            }
        }

        /// <summary>
        /// Release a resource from all polling lists, and free up the semaphore
        /// </summary>
        /// <param name="id"></param>
        /// <param name="startParam"></param>
        private void ReleaseResource(string id, DateTime startParam)
        {
            //Ignore requests to release a resources for a stale polling request
            //(e.g. new polling request has been resumed after this polling request timed out)
            if (startParam != _currentStartTimeParam)
            {
                // Stale releases must not touch the current window's sets or its semaphore.
                Logger.Warn("Attempted to release resource {0} for start time {1}, which does not match current start time {2}. Dismissing...", id, startParam, _currentStartTimeParam);
                return;
            }

            //Critical section : Remove the unpolled and polling resources
            lock (_unpolledResources)
            {
                if (_unpolledResources.Contains(id))
                {
                    _unpolledResources.Remove(id);
                }
            }
            //Critical section : Remove the unpolled and polling resources
            lock (_pollingResources)
            {
                // An entry exists only from registration until its first release. This makes the
                // semaphore freed once per started query, whether by the worker or by the expiry
                // path.
                if (_pollingResources.ContainsKey(id))
                {
                    _pollingResources.Remove(id);
                    //Free up a slot on the semaphore
                    try
                    {
                        _semaphore.Release();
                    }
                    catch (SemaphoreFullException e)
                    {
                        // Releasing past the maximum count throws SemaphoreFullException. It is
                        // logged rather than thrown to the worker.
                        Logger.Error(e, "Attempted to release a full semaphore");
                    }
                }
            }
        }

        /// <summary>
        /// Query and merge a single resource and add it to the calendar events dictionary.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="set"></param>
        private void QueryAndMergeSingle(string id, DateTime start, DateTime end, List<Meeting> set, object token = null)
        {
            try
            {
                Logger.Debug("Query resource {0} for events between interval {1} ~ {2}", id, start, end);
                var meetings = _adapter.Query(id, start, end, token);
                var meetingCount = meetings.Count;
                Logger.Debug("Completed query resource {0} for events between interval {1} ~ {2}. Found {3} meetings.", id, start, end, meetingCount);
                //Critical section: add the meetings to the shared result list
                lock (set)
                {
                    foreach (var loopMeeting in meetings)
                    {
                        set.Add(loopMeeting);
                    }
                }
            }
            //Do not report cancelled work as an error
            catch (OperationCanceledException)
            {
                Logger.Warn("Canceled query resource {0} for events between interval {1} ~ {2}", id, start, end);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed query resource {0} for events between interval {1} ~ {2}", id, start, end);
                // Workers increment concurrently while the main loop reads the count.
                Interlocked.Increment(ref _errorCount);
            }
        }
    }

    /// <summary>
    /// List.Sort is unstable, so meetings with equal start times may come out in any order.
    /// </summary>
    public class MeetingStartTimeComparer : IComparer<Meeting>
    {
        public static MeetingStartTimeComparer Instance = new MeetingStartTimeComparer();

        public int Compare(Meeting x, Meeting y)
        {
            return x.Start.CompareTo(y.Start);
        }
    }

}
