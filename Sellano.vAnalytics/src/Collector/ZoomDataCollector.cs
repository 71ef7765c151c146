/*
 * Collects data from a Zoom account through an adapter and uploads each result as an XML document
 * tagged with delta metadata. Poll reads the metadata stored with the last uploaded document and
 * keeps only the five timestamp keys. It then uploads meetings page by page, then webinars and CRC
 * port usage from their stored timestamps, then zoom rooms, users and groups as plain snapshots.
 * The shared _metadata dictionary must be filled by Poll before any upload method runs. Each
 * upload carries the dictionary as it stands at that moment, so the next poll resumes from the
 * latest stored timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Collector.Models;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector
{
    public sealed class ZoomDataCollector : UrlDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string MetadataMeetings = "Meetings";
        private const string MetadataWebinars = "Webinars";
        private const string MetadataCrcPortUsage = "CrcPortUsage";
        private const string MetadataDailyReport = "DailyReport";
        private const string MetadataAccountReport = "AccountReport";
        private readonly IZoomAdapter _zoomAdapter;
        /// <summary>
        /// Delta state keyed by the Metadata* constants, with values in milliseconds counted from
        /// DateTime.MinValue. It is replaced on every Poll and is null until the first Poll.
        /// </summary>
        private IDictionary<string, string> _metadata;

        internal ZoomDataCollector(ViSystem system) : base(system)
        {
            // The retry count defaults to 3 when the system has no such config entry.
            var numRetries = system.GetConfig("van.zoom.apiRetries", 3);
            var apiOveruseDelay = system.GetConfig("van.zoom.apiOveruseDelay.ms", ZoomAdapter.DefaultApiOveruseDelayMs);
            // The adapter is built once per collector from the system's URL and credentials, and
            // polling runs with the persistent API enabled.
            _zoomAdapter = new ZoomAdapter(Url, system.username, system.password)
            {
                ApiOveruseDelayMs = apiOveruseDelay, EnablePersistentApi = true, NumApiRetries = numRetries
            };
        }

        public override TestConnectionStatus TestConnection()
        {
            // The persistent API is switched off before the test call. The cast works because the
            // constructor always assigns a ZoomAdapter.
            try
            {
                ((ZoomAdapter)_zoomAdapter).EnablePersistentApi = false;
                // We chose to test using the zoomRoom REST API since it is 
                // a very light weight API using (parameterized) start and 
                // today as args (any 1 week time frame will do since its
                // not being collected
                var testResponse = _zoomAdapter.GetZoomRooms(DateTime.UtcNow.AddDays(-7), DateTime.UtcNow, false);
                // A null response counts as a failed API call even though no exception was raised.
                return testResponse != null ? new TestConnectionStatus(true) :
                    new TestConnectionStatus(false, new TestConnectionError
                        {
                            Code = TestConnectionStatus.ErrorCode.ApiCallError
                        }
                    );
            }
            catch (ZoomApiException zaex)
            {
                Logger.Error(zaex, "Test connection failed for system {0} #{1}, {2}",
                    System.name, System.id, zaex.Message);

                // A ZoomApiException whose Code is 200 is reported as Unauthorized. Any other code
                // is reported with the exception message only.
                if (zaex.Code == 200)
                    return new TestConnectionStatus(false, new TestConnectionError(zaex.Message,
                        TestConnectionStatus.ErrorCode.Unauthorized));
                else
                    return new TestConnectionStatus(false, zaex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}",
                    System.name, System.id, ex.Message);
                return new TestConnectionStatus(false, ex.Message);
            }
        }

        public override bool Poll()
        {
            // The last uploaded document carries the metadata written by the previous poll, and
            // that metadata holds the start timestamps.
            var doc = GetLastDocument();

            try
            {
                _metadata = ExtractMetadataFromDoc(doc);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Zoom Data collector for system {0} #{1} failed to parse metadata",
                    System.name, System.id);
                // The exception is rethrown because without metadata every delta query below would
                // have no start point.
                throw;
            }

            // Unknown keys are dropped here so that only the delta timestamps are carried into the
            // uploads that follow.
            CleanMetadata();

            // Every upload below catches and logs its own failure, so one failing document does
            // not stop the rest. Later uploads carry the timestamps advanced by earlier ones.
            UploadMeetings();
            QueryAndUploadDocument("webinars", MetadataWebinars);
            QueryAndUploadDocument("crcPortUsage", MetadataCrcPortUsage);
            QueryAndUploadDocument("zoomRooms");
            QueryAndUploadDocument("users");
            QueryAndUploadDocument("groups");

            return true;
        }

        private void UploadMeetings()
        {
            try
            {
                var fromDate = MetadataTimeForKey(MetadataMeetings);

                // pageCount starts at 1 so that the first page is always fetched. It is then
                // replaced by the response's PageCount. With PageCount 3, pages 1, 2 and 3 are
                // fetched; with PageCount 0 the loop stops after page 1.
                for (int docIdx = 1, pageCount = 1; docIdx <= pageCount; docIdx++)
                {
                    var response = _zoomAdapter.GetMeetingsPageWithQos(fromDate, DateTime.UtcNow,
                        ZoomMeetingActivityType.PastMeeting, docIdx);

                    // The running maximum restarts from the query start on every page. The stored
                    // value is therefore the latest meeting end time found in the current page, or
                    // fromDate if that page has none later.
                    var metadataFromDate = fromDate;

                    foreach (var meeting in response.Meetings)
                    {
                        if (meeting.EndTime.HasValue && meeting.EndTime > metadataFromDate)
                        {
                            metadataFromDate = meeting.EndTime.Value;
                        }
                    }

                    // The timestamp is stored before the upload so this page's document already
                    // carries the advanced value.
                    _metadata[MetadataMeetings] = MetadataValueFromDateTime(metadataFromDate);

                    UploadDocument($"{System.name}:{"meetings"}",
                        StringDataUtil.ComposeData(_metadata),
                        ZoomAdapter.SerializeToXml(response, "result"));

                    // If any page throws, the remaining pages are skipped. Pages already uploaded
                    // keep the metadata they were sent with.
                    pageCount = response.PageCount;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", "meetings");
            }
        }

        /// <summary>
        /// Snapshot documents with no delta timestamp. Their uploads still carry the current
        /// metadata.
        /// </summary>
        private void QueryAndUploadDocument(string docName)
        {
            try
            {
                string doc;
                switch (docName)
                {
                    case "zoomRooms":
                        var now = DateTime.UtcNow;
                        // Zoom rooms are queried over a fixed window covering the last 24 hours.
                        var cvfRooms = _zoomAdapter.GetZoomRooms(now.AddDays(-1), now, true);
                        doc = ZoomAdapter.SerializeToXml(cvfRooms, "result");
                        break;
                    case "users":
                        var cvfUsers = _zoomAdapter.GetUsers(true);
                        doc = ZoomAdapter.SerializeToXml(cvfUsers, "result");
                        break;
                    case "groups":
                        var cvfGroups = _zoomAdapter.GetGroups(true);
                        doc = ZoomAdapter.SerializeToXml(cvfGroups, "result");
                        break;
                    default:
                        // An unknown name is logged and nothing is uploaded.
                        Logger.Error("ZoomDataCollector.QueryAndUploadDocument does not implement polling for document \"{0}\". Returning...", docName);
                        return;
                }
                UploadDocument($"{System.name}:{docName}",
                    StringDataUtil.ComposeData(_metadata),
                    doc);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", docName);
            }
        }

        /// <summary>
        /// Delta documents: the start is read from metadataKey, moved forward from the returned
        /// records, stored back, and sent with the upload.
        /// </summary>
        private void QueryAndUploadDocument(string docName, string metadataKey)
        {
            try
            {
                var fromDate = MetadataTimeForKey(metadataKey);

                string doc;

                switch (metadataKey)
                {
                    case MetadataWebinars:
                        var cvfWebinars = _zoomAdapter.GetWebinars(fromDate, DateTime.UtcNow, ZoomMeetingActivityType.PastMeeting, true);

                        foreach (var webinar in cvfWebinars.Webinars)
                        {
                            // The start moves to the latest webinar end time. For example, with a
                            // stored 10:00 and webinars ending at 11:00 and 12:30, the new start
                            // is 12:30.
                            if (webinar.EndTime.HasValue && webinar.EndTime > fromDate)
                            {
                                fromDate = webinar.EndTime.Value;
                            }
                        }

                        doc = ZoomAdapter.SerializeToXml(cvfWebinars, "result");
                        break;
                    case MetadataCrcPortUsage:
                        var now = DateTime.UtcNow;
                        var cvfCrcPortUsage = _zoomAdapter.GetCrcPortUsage(fromDate, now);

                        foreach(var usage in cvfCrcPortUsage.CrcPortsUsage)
                        {
                            if(usage.Date.HasValue)
                            {
                                // Moves the start to the day after the latest reported usage date
                                // that has already ended, so the next query begins after that day.
                                var dateX = usage.Date.Value.AddDays(1);
                                // A usage dated today gives a next day after now and is ignored,
                                // so today's usage is queried again on the next poll.
                                if(dateX > fromDate && dateX <= now)
                                {
                                    fromDate = dateX;
                                }
                            }
                        }

                        doc = ZoomAdapter.SerializeToXml(cvfCrcPortUsage, "result");
                        break;
                    default:
                        Logger.Error("ZoomDataCollector.QueryAndUploadDocument does not implement polling for document \"{0}\". Returning...", docName);
                        return;
                }

                // The value is written even when no record moved it. With no stored tag, the start
                // is DateTime.MinValue, which is stored as "0" and read back as MinValue again.
                _metadata[metadataKey] = MetadataValueFromDateTime(fromDate);

                UploadDocument($"{System.name}:{docName}",
                    StringDataUtil.ComposeData(_metadata),
                    doc);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", docName);
            }
        }

        /// <summary>
        /// The daily report is fetched for the current UTC year and month. The account report is
        /// fetched from the stored start until now.
        /// </summary>
        private void QueryAndUploadReportDocument(string docName, string metadataKey)
        {
            try
            {
                var fromDate = MetadataTimeForKey(metadataKey);

                string doc;

                switch (metadataKey)
                {
                    case MetadataDailyReport:
                        var cvfDailyReport = _zoomAdapter.GetDailyReport(DateTime.UtcNow.Year, DateTime.UtcNow.Month);
                        doc = ZoomAdapter.SerializeToXml(cvfDailyReport, "result");
                        break;
                    case MetadataAccountReport:
                        var cvfAccountReports = _zoomAdapter.GetAccountReports(fromDate, DateTime.UtcNow);
                        doc = ZoomAdapter.SerializeToXml(cvfAccountReports, "result");
                        break;
                    default:
                        Logger.Error("ZoomDataCollector.QueryAndUploadReportDocument does not implement polling for document \"{0}\". Returning...", docName);
                        return;
                }

                // fromDate is never advanced here, so the stored value is the same one that was
                // read.
                _metadata[metadataKey] = MetadataValueFromDateTime(fromDate);

                UploadDocument($"{System.name}:{docName}",
                    StringDataUtil.ComposeData(_metadata),
                    doc);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", docName);
            }
        }

        /// <summary>
        /// Keeps only the five known timestamp keys.
        /// </summary>
        private void CleanMetadata()
        {
            // The keys are copied with ToList because removing entries while enumerating the live
            // Keys collection would throw.
            foreach (var key in _metadata.Keys.ToList())
            {
                if (!MetadataMeetings.Equals(key) && !MetadataWebinars.Equals(key)
                    && !MetadataCrcPortUsage.Equals(key) && !MetadataDailyReport.Equals(key)
                    && !MetadataAccountReport.Equals(key))
                {
                    _metadata.Remove(key);
                }
            }
        }

        /// <summary>
        /// Turns a stored millisecond value into a UTC DateTime. A missing, empty or unparseable
        /// value, or one that overflows, yields DateTime.MinValue, which makes the query cover the
        /// whole archive.
        /// </summary>
        private DateTime MetadataTimeForKey(string key)
        {
            try
            {
                if (_metadata.ContainsKey(key) && !string.IsNullOrEmpty(_metadata[key]))
                {
                    var timestamp = _metadata[key];
                    var milliseconds = Convert.ToInt64(timestamp);

                    // "1000" becomes 10,000,000 ticks, which is one second after
                    // DateTime.MinValue. The Kind is set to Utc so that comparisons with the
                    // UtcNow-based values stay consistent.
                    return DateTime.SpecifyKind(new DateTime(milliseconds * TimeSpan.TicksPerMillisecond),
                        DateTimeKind.Utc);
                }

                // If no tag is present fall back to collecting whole archive
                Logger.Warn("Unable to derive delta timestamp metadata for key {0} for Zoom system {1} #{2}",
                    key, System.name, System.id);
                return DateTime.MinValue;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error in extracting start DateTime for key {0} for Zoom system {1} #{2}",
                    key, System.name, System.id);
                return DateTime.MinValue;
            }
        }

        private static string MetadataValueFromDateTime(DateTime dt)
        {
            // This is the inverse of MetadataTimeForKey. Ticks below a whole millisecond are
            // truncated, so 15,000 ticks gives "1".
            return (dt.Ticks / TimeSpan.TicksPerMillisecond).ToString();
        }
    }
}
