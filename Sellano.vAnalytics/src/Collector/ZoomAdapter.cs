/*
 * Wraps a remote metrics, reporting and user API over form-encoded POST requests, turning each
 * endpoint into a typed call and the paged endpoints into whole result sets or lazily produced
 * batches. Adapters are cached per URL, key and secret, so all callers with the same credentials
 * share one instance, its delay settings and its counters. The public listing methods go through a
 * per-endpoint request builder, then SendApiRequest, then GetApiResponse. GetApiResponse holds a
 * lock, spaces calls by a minimum gap and an overuse back-off, counts outcomes as real-time or
 * historical, and turns error bodies into typed exceptions. Responses are parsed as JSON or XML,
 * detected from their first character.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using NLog;
using Newtonsoft.Json;

using Sellano.Common;
using Sellano.vAnalytics.Collector.Models;
using Sellano.vAnalytics.Utils;

namespace Sellano.vAnalytics.Collector
{
    public class ZoomAdapter : IZoomAdapter
    {
        /// <summary>
        /// Shared by all adapters; carries per-item detail failures that are skipped, overuse
        /// retries and the periodic call statistics.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// ZoomDataFormat is sent as the data_type form field on every request and is also the
        /// fallback parser when a response body gives no hint of its format.
        /// </summary>
        private const string ZoomDataFormatJson = "JSON";
        private const string ZoomDataFormatXml  = "XML";
        private const string ZoomDataFormat     = ZoomDataFormatXml;
        /// <summary>
        /// Standard "u" pattern, which renders a DateTime as yyyy-MM-dd HH:mm:ssZ; every from/to
        /// request parameter uses it.
        /// </summary>
        private const string ZoomDateTimeFormat = "u";

        /// <summary>
        /// Keyed by GenerateUniqueId; a plain dictionary with no lock of its own, filled on first
        /// request for a given URL, key and secret.
        /// </summary>
        private static readonly Dictionary<string, ZoomAdapter> ZoomAdapters = new Dictionary<string, ZoomAdapter>();

        /// <summary>
        /// Limit, in minutes, on the gap between two consecutive list-page requests in the batch
        /// iterators; passing it ends the iteration with ZoomApiPagingTimeoutException.
        /// </summary>
        private const int ZoomPagingTimeoutMinutes = 14;
        /// <summary>
        /// Default pause after an overuse error, applied both before the next request and between
        /// retries in persistent mode.
        /// </summary>
        public const int DefaultApiOveruseDelayMs = 5 * 1000;
        /// <summary>
        /// Default minimum gap between the end of one response and the start of the next request.
        /// </summary>
        public const int DefaultApiThrottlingDelayMs = 100;
        public const int DefaultApiPageSize = 100;
        public const int DefaultApiLogInfoIntervalMinutes = 30;
        /// <summary>
        /// Error code in a parsed error body that marks request-rate overuse, as opposed to any
        /// other API error.
        /// </summary>
        private const int ErrorCodeApiOveruse = 403;

        /// <summary>
        /// Both timestamps start at DateTime.MinValue, so the first request is never delayed. The
        /// response time is written under the lock; the overuse time is written after the lock is
        /// released.
        /// </summary>
        private DateTime _lastApiResponseDateTime;
        private DateTime _lastApiOveruseDateTime;

        private readonly string _apiUrl;
        private readonly string _apiKey;
        private readonly string _apiSecret;
        private readonly HttpInterface _httpIntf;

        /// <summary>
        /// Start of the current statistics window; LogZoomApiMetrics logs and resets the counters
        /// once the window is ApiLogInfoIntervalMinutes long.
        /// </summary>
        private DateTime _lastLogInfoTimestamp;
        /// <summary>
        /// Totals for all calls in the current window. Each call also bumps exactly one matching
        /// counter in either the real-time set or the historical set, chosen by
        /// IsInvocationRealtime.
        /// </summary>
        private ulong _numApiCalls;
        private ulong _numApiSuccesses;
        private ulong _numApiFailures;
        private ulong _numApiThrottlingFailures;
        private ulong _numApiDayThrottlingFailures;

        private ulong _numApiCallsRealtime;
        private ulong _numApiSuccessesRealtime;
        private ulong _numApiFailuresRealtime;
        private ulong _numApiThrottlingFailuresRealtime;
        private ulong _numApiDayThrottlingFailuresRealtime;

        private ulong _numApiCallsHistorical;
        private ulong _numApiSuccessesHistorical;
        private ulong _numApiFailuresHistorical;
        private ulong _numApiThrottlingFailuresHistorical;
        private ulong _numApiDayThrottlingFailuresHistorical;

        /// <summary>
        /// Classifies the current call by walking the call stack from the innermost frame outward.
        /// The first frame whose declaring type name contains "RealTimeCollector" makes the call
        /// real-time; reaching a type named exactly "DataCollector" first stops the search and
        /// makes it historical. Frames with no declaring type are passed over, and no frames at all
        /// also means historical.
        /// </summary>
        private static bool IsInvocationRealtime()
        {
            var st = new StackTrace();
            StackFrame[] stackFrames = st.GetFrames();
            if (stackFrames == null)
            {
                return false;
            }

            foreach (StackFrame sf in stackFrames)
            {
                Type declaringType = sf.GetMethod().DeclaringType;
                if (declaringType == null)
                {
                    continue;
                }

                string name = declaringType.Name;

                if (name.Contains("RealTimeCollector"))
                {
                    return true; // found RealTimeCollector - it's realtime
                }
                if (name.Equals("DataCollector"))
                {
                    break;
                }
            }

            return false; // can't find anything - it's historical
        }

        /// <summary>
        /// Returns the cached adapter for this URL, key and secret, creating it on first use.
        /// Because instances are shared, changing a property such as ApiPageSize on one caller's
        /// adapter changes it for every caller with the same three values.
        /// </summary>
        public static ZoomAdapter GetZoomAdapter(string url, string apiKey, string apiSecret)
        {
            string uniqueApiId = GenerateUniqueId(url, apiKey, apiSecret);
            if (!ZoomAdapters.ContainsKey(uniqueApiId))
            {
                ZoomAdapters[uniqueApiId] = new ZoomAdapter(url, apiKey, apiSecret);
            }
            return ZoomAdapters[uniqueApiId];
        }

        private static string GenerateUniqueId(string url, string apiKey, string apiSecret)
        {
            // Joins the three values with semicolons, for example "u", "k" and "s" give "u;k;s",
            // so any change to any one of them yields a separate adapter.
            return string.Format("{0};{1};{2}", url, apiKey, apiSecret);
        }

        /// <summary>
        /// True by default; when true, every request goes through PersistentGetApiResponse and
        /// overuse errors are retried instead of thrown.
        /// </summary>
        public bool EnablePersistentApi { get; set; }
        public int ApiOveruseDelayMs { get; set; }
        public int ApiThrottlingDelayMs { get; set; }
        /// <summary>
        /// Sent as page_size on every paged endpoint; the PageCount that the server returns depends
        /// on it.
        /// </summary>
        public int ApiPageSize { get; set; }

        /// <summary>
        /// A value of zero or less turns the periodic statistics logging off.
        /// </summary>
        public int ApiLogInfoIntervalMinutes { get; set; }

        /// <summary>
        /// Serializes the throttling check, the HTTP post and the response timestamp across all
        /// threads that use this adapter instance.
        /// </summary>
        private readonly object _zoomApiLock = new object();

        private ZoomAdapter(string url, string apiKey, string apiSecret)
        {
            // An empty or null URL falls back to the default host. Trailing slashes are trimmed
            // because every API method path starts with "/", so "host/" would otherwise produce
            // "host//v1/...".
            _apiUrl = string.IsNullOrEmpty(url) ? "https://api.zoom.us" : url.TrimEnd('/');
            _apiKey = apiKey;
            _apiSecret = apiSecret;
            // The content type matches the key=value&... body that SendApiRequest builds.
            _httpIntf = new HttpInterface { ContentType = "application/x-www-form-urlencoded; charset=utf-8" };
            EnablePersistentApi = true;

            ApiOveruseDelayMs = DefaultApiOveruseDelayMs;
            ApiThrottlingDelayMs = DefaultApiThrottlingDelayMs;
            ApiPageSize = DefaultApiPageSize;
            ApiLogInfoIntervalMinutes = DefaultApiLogInfoIntervalMinutes;

            // Starts the first statistics window at construction time, so the first log line
            // appears one interval after creation.
            _lastLogInfoTimestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Reads every page of meetings in the window. Page 1's response object becomes the
        /// accumulator: its page metadata is kept, its meeting list is copied out and emptied, and
        /// then the copied list and each later page are filtered and appended. pageCount is
        /// refreshed from each page, so the loop follows the server's latest count; PageCount 3 on
        /// page 1 means pages 2 and 3 are then fetched.
        /// </summary>
        public ZoomGetMeetingsListResponse GetMeetings(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, bool detailed)
        {
            const int pageNumber = 1;
            ZoomGetMeetingsListResponse result = GetMeetingsList(from, to, meetingType, pageNumber);
            int pageCount = result.PageCount;
            List<ZoomDetailedMeeting> shallowMeetings = result.Meetings.ToList();
            // The list is emptied before the append because AppendMeetingsToResult writes into
            // this same list; the shallow copy made just above is what gets filtered.
            result.Meetings.Clear();
            AppendMeetingsToResult(ref result, shallowMeetings, from, to, meetingType, detailed, false);

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetMeetingsListResponse meetingsPage = GetMeetingsList(from, to, meetingType, i);
                AppendMeetingsToResult(ref result, meetingsPage.Meetings, from, to, meetingType, detailed, false);
                pageCount = meetingsPage.PageCount;
            }

            return result;
        }

        /// <summary>
        /// Fetches one page and replaces each in-range meeting with its full participant detail
        /// plus per-participant QoS. Meetings whose detail request fails stay in their shallow
        /// form.
        /// </summary>
        public ZoomGetMeetingsListResponse GetMeetingsPageWithQos(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, int pageNumber)
        {
            ZoomGetMeetingsListResponse meetings = GetMeetingsList(from, to, meetingType, pageNumber);
            List<ZoomDetailedMeeting> shallowMeetings = meetings.Meetings.ToList();
            meetings.Meetings.Clear();
            AppendMeetingsToResult(ref meetings, shallowMeetings, from, to, meetingType, true, true);
            return meetings;
        }

        /// <summary>
        /// Lazy iterator that polls meeting pages for pollFrom..to but keeps only meetings that
        /// ended in (filterFrom, to], enriches each with details and QoS, and yields batches. The
        /// same response object is yielded every time and is cleared right after the consumer
        /// resumes, so a consumer must copy or finish with a batch before asking for the next one.
        /// For example, batchSize 50 and 120 kept meetings give batches of 50, 50 and 20.
        /// </summary>
        public IEnumerable<ZoomGetMeetingsListResponse> GetDetailedMeetingsInBatches(DateTime pollFrom, DateTime filterFrom, DateTime to, ZoomMeetingActivityType meetingType, int batchSize)
        {
            ZoomGetMeetingsListResponse result = null;
            // Not running until the first Restart, so the check before page 1 always sees zero
            // elapsed. After that it measures time since the last list page returned, which
            // includes QoS calls and the time the consumer spends between batches.
            Stopwatch requestStopwatch = new Stopwatch();

            int pollPageCount = 1;
            int pollPageNumber = 1;
            string timeoutExceededMessage = null;

            for (; pollPageNumber <= pollPageCount; ++pollPageNumber)
            {
                // break if there are results
                if (requestStopwatch.Elapsed.Minutes >= ZoomPagingTimeoutMinutes)
                {
                    // Before failing, any meetings already collected are handed out, so only the
                    // pages not yet fetched are lost; the exception is thrown when the consumer
                    // next advances the iterator.
                    if (result != null && result.Meetings.Any())
                    {
                        yield return result;
                    }

                    timeoutExceededMessage = string.Format("Zoom API paging timeout exceeded. Breaking meetings polling. Elapsed minutes: {0}. Timeout value: {1}", requestStopwatch.Elapsed.Minutes, ZoomPagingTimeoutMinutes);
                    throw new ZoomApiPagingTimeoutException(timeoutExceededMessage, Environment.StackTrace);
                }

                // pollFrom may be earlier than filterFrom, which lets the listing catch meetings
                // that started before the filter window and ended inside it.
                ZoomGetMeetingsListResponse meetingsPage = GetMeetingsList(pollFrom, to, meetingType, pollPageNumber);
                requestStopwatch.Restart();
                pollPageCount = meetingsPage.PageCount;
                List<ZoomDetailedMeeting> shallowMeetings = meetingsPage.Meetings.ToList();

                if (result == null)
                {
                    // The first page becomes the accumulator and keeps that page's metadata; later
                    // pages only update PageNumber, so a batch reports the most recent page it
                    // drew from.
                    result = meetingsPage;
                    result.Meetings.Clear();
                }
                else
                {
                    result.PageNumber = pollPageNumber;
                }

                // results for the page
                foreach (ZoomDetailedMeeting m in shallowMeetings)
                {
                    // Keeps only end times in (filterFrom, to]: a meeting ending exactly at
                    // filterFrom is dropped, and one ending exactly at to is kept.
                    if (m.EndTime <= filterFrom || m.EndTime > to)
                    {
                        continue;
                    }

                    // GetMeetingQos returns null when the detail request fails, in which case the
                    // shallow listing entry is used instead.
                    ZoomDetailedMeeting detailedMeeting = GetMeetingQos(m.Uuid, meetingType) ?? m;
                    // Duplicates are matched with ZoomMeetingsEqualityComparer against the current
                    // batch only, so the same meeting can still appear again in a later batch
                    // after a clear.
                    if (!result.Meetings.Contains(detailedMeeting, new ZoomMeetingsEqualityComparer()))
                    {
                        result.Meetings.Add(detailedMeeting);
                    }

                    // yield page results if its capacity has reached
                    if (result.Meetings.Count == batchSize)
                    {
                        // The check is for exact equality right after an add, so a batchSize of
                        // zero or less never triggers and everything comes out in the final yield.
                        yield return result;
                        result.Meetings.Clear();
                    }
                }
            }

            // yield page results if they're not empty
            if (result != null && result.Meetings.Any())
            {
                // Emits the remainder; nothing is yielded when no meeting passed the filter.
                yield return result;
            }
        }

        /// <summary>
        /// Same flow as GetDetailedMeetingsInBatches, but for webinars: each kept webinar is
        /// replaced by its detail response when one is returned, and no QoS requests are made. The
        /// shared response object is again cleared after each yield, with the same page-gap timeout
        /// and the same (filterFrom, to] end-time filter.
        /// </summary>
        public IEnumerable<ZoomGetWebinarsListResponse> GetDetailedWebinarsInBatches(DateTime pollFrom, DateTime filterFrom, DateTime to, ZoomMeetingActivityType meetingType, int batchSize)
        {
            ZoomGetWebinarsListResponse result = null;
            Stopwatch requestStopwatch = new Stopwatch();

            int pollPageCount = 1;
            int pollPageNumber = 1;
            string timeoutExceededMessage = null;

            for (; pollPageNumber <= pollPageCount; ++pollPageNumber)
            {
                // break if there are results
                if (requestStopwatch.Elapsed.Minutes >= ZoomPagingTimeoutMinutes)
                {
                    if (result != null && result.Webinars.Any())
                    {
                        yield return result;
                    }

                    timeoutExceededMessage = string.Format("Zoom API paging timeout exceeded. Breaking webinars polling. Elapsed minutes: {0}. Timeout value: {1}", requestStopwatch.Elapsed.Minutes, ZoomPagingTimeoutMinutes);
                    throw new ZoomApiPagingTimeoutException(timeoutExceededMessage, Environment.StackTrace);
                }

                ZoomGetWebinarsListResponse webinarsPage = GetWebinarsList(pollFrom, to, meetingType, pollPageNumber);
                requestStopwatch.Restart();
                pollPageCount = webinarsPage.PageCount;
                List<ZoomDetailedWebinar> shallowWebinars = webinarsPage.Webinars.ToList();

                if (result == null)
                {
                    result = webinarsPage;
                    result.Webinars.Clear();
                }
                else
                {
                    result.PageNumber = pollPageNumber;
                }

                // results for the page
                foreach (ZoomDetailedWebinar w in shallowWebinars)
                {
                    if (w.EndTime <= filterFrom || w.EndTime > to)
                    {
                        continue;
                    }

                    ZoomDetailedWebinar detailedWebinar = w;
                    try
                    {
                        // A failed detail request is logged and the shallow webinar is kept; a
                        // null response or a null WebinarDetails also falls back to the shallow
                        // entry.
                        ZoomGetWebinarDetailResponse detailResponse = GetWebinarDetail(w.Uuid, meetingType);
                        if (detailResponse != null)
                        {
                            detailedWebinar = detailResponse.WebinarDetails ?? w;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Unable to query details for webinar with UUID \"{0}\". Skipping...", w.Uuid);
                    }

                    // Webinars are compared as meetings, through the meeting equality comparer,
                    // and only within the current batch.
                    if (!result.Webinars.Contains<ZoomDetailedMeeting>(detailedWebinar, new ZoomMeetingsEqualityComparer()))
                    {
                        result.Webinars.Add(detailedWebinar);
                    }

                    // yield page results if its capacity has reached
                    if (result.Webinars.Count == batchSize)
                    {
                        yield return result;
                        result.Webinars.Clear();
                    }
                }
            }

            // yield page results if they're not empty
            if (result != null && result.Webinars.Any())
            {
                yield return result;
            }
        }

        /// <summary>
        /// Returns full meeting details whose participants carry QoS data, or null when the detail
        /// request itself fails. Each participant gets its own QoS request; a failed request leaves
        /// that participant without QoS and moves on. Participants are changed in place, inside the
        /// detail object that is returned.
        /// </summary>
        private ZoomDetailedMeeting GetMeetingQos(string meetingUuid, ZoomMeetingActivityType meetingType)
        {
            ZoomGetMeetingDetailResponse meetingDetailResponse;
            try
            {
                meetingDetailResponse = GetMeetingDetails(meetingUuid, meetingType);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to query details for meeting with UUID \"{0}\". Skipping...", meetingUuid);
                return null;
            }

            foreach (ZoomParticipant participant in meetingDetailResponse.MeetingDetails.Participants)
            {
                ZoomGetMeetingQoSResponse meetingQoSResponse;
                try
                {
                    meetingQoSResponse = GetMeetingQoS(meetingUuid, meetingType, participant.UserId);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex,
                                 "Unable to query meeting QoS for participant with user ID \"{0}\", meeting ID \"{1}\". Skipping...",
                                 participant.UserId, meetingUuid);
                    continue;
                }

                // Expects at most one user entry per participant query, as SingleOrDefault
                // requires.
                ZoomMeetingUser userQosResult = meetingQoSResponse.Users.SingleOrDefault();

                // simplify nested result if it's not empty
                if (userQosResult != null && userQosResult.UserQos != null && userQosResult.UserQos.Any())
                {
                    // QoS samples and version are copied onto the participant only when at least
                    // one sample came back, so an empty reply leaves existing values alone.
                    participant.UserQos = userQosResult.UserQos;
                    participant.Version = userQosResult.Version;
                }
            }

            return meetingDetailResponse.MeetingDetails;
        }

        /// <summary>
        /// Appends in-range meetings from one page to result.Meetings. Without detailed they are
        /// added as listed; with detailed each is replaced by its paged participant detail, falling
        /// back to the shallow entry if that fails. With addQoS, each participant also gets a QoS
        /// request.
        /// </summary>
        private void AppendMeetingsToResult(
            ref ZoomGetMeetingsListResponse result,
            IEnumerable<ZoomDetailedMeeting> shallowMeetings,
            DateTime from, DateTime to,
            ZoomMeetingActivityType meetingType,
            bool detailed,
            bool addQoS)
        {
            foreach (ZoomDetailedMeeting m in shallowMeetings)
            {
                // skip meetings that are completely out of the time range
                if (m.EndTime <= from || m.EndTime > to)
                {
                    // With from 10:00 and to 11:00, a meeting ending at 10:00 is skipped and one
                    // ending at 11:00 is kept.
                    continue;
                }

                if (!detailed)
                {
                    result.Meetings.Add(m);
                    continue;
                }

                ZoomGetMeetingDetailResponse mtgDetailResult;
                try
                {
                    mtgDetailResult = GetMeetingDetails(m.Uuid, meetingType);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to query details for meeting with UUID \"{0}\". Skipping...", m.Uuid);
                    result.Meetings.Add(m);
                    continue;
                }

                // The QoS step repeats GetMeetingQos's participant loop, but works on the detail
                // fetched here, so it needs no extra detail request.
                if (addQoS)
                {
                    foreach (ZoomParticipant participant in mtgDetailResult.MeetingDetails.Participants)
                    {
                        ZoomGetMeetingQoSResponse participantQosResult;
                        try
                        {
                            participantQosResult = GetMeetingQoS(m.Uuid, meetingType, participant.UserId);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex,
                                         "Unable to query meeting QoS for participant with user ID \"{0}\", meeting ID \"{1}\". Skipping...",
                                         participant.UserId, m.Uuid);
                            continue;
                        }

                        ZoomMeetingUser userQosResult = participantQosResult.Users.SingleOrDefault();

                        // simplify nested result if it's not empty
                        if (userQosResult != null && userQosResult.UserQos != null && userQosResult.UserQos.Any())
                        {
                            participant.UserQos = userQosResult.UserQos;
                            participant.Version = userQosResult.Version;
                        }
                    }
                }

                // The detailed meeting takes the place of the shallow one, so the result never
                // holds both for the same meeting.
                result.Meetings.Add(mtgDetailResult.MeetingDetails);
            }
        }

        /// <summary>
        /// Pages through a meeting's participant list and merges every page's participants into
        /// page 1's MeetingDetails, which then holds the whole list; pageCount is read from the
        /// detail object and refreshed from each page.
        /// </summary>
        public ZoomGetMeetingDetailResponse GetMeetingDetails(string meetingId, ZoomMeetingActivityType meetingType)
        {
            const int pageNumber = 1;
            ZoomGetMeetingDetailResponse result = GetMeetingDetail(meetingId, meetingType, pageNumber);
            int pageCount = result.MeetingDetails.PageCount;

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetMeetingDetailResponse meetingDetailResponsePage = GetMeetingDetail(meetingId, meetingType, i);
                result.MeetingDetails.Participants.AddRange(meetingDetailResponsePage.MeetingDetails.Participants);
                pageCount = meetingDetailResponsePage.MeetingDetails.PageCount;
            }

            return result;
        }

        /// <summary>
        /// Webinar counterpart of GetMeetings: page 1's response is the accumulator, and each
        /// page's in-range webinars are appended, in detailed form when requested.
        /// </summary>
        public ZoomGetWebinarsListResponse GetWebinars(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, bool detailed)
        {
            const int pageNumber = 1;
            ZoomGetWebinarsListResponse result = GetWebinarsList(from, to, meetingType, pageNumber);
            int pageCount = result.PageCount;
            List<ZoomDetailedWebinar> shallowWebinars = result.Webinars.ToList();
            result.Webinars.Clear();
            AppendWebinarsToResult(ref result, shallowWebinars, from, to, meetingType, detailed);

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetWebinarsListResponse webinarsPage = GetWebinarsList(from, to, meetingType, i);
                AppendWebinarsToResult(ref result, webinarsPage.Webinars, from, to, meetingType, detailed);
                pageCount = webinarsPage.PageCount;
            }

            return result;
        }

        /// <summary>
        /// Fetches a single page with detailed set to true. The webinar append step only swaps in
        /// detail responses; it makes no per-participant QoS requests.
        /// </summary>
        public ZoomGetWebinarsListResponse GetWebinarsPageWithQos(DateTime from, DateTime to, ZoomMeetingActivityType activityType, int pageNumber)
        {
            ZoomGetWebinarsListResponse webinars = GetWebinarsList(from, to, activityType, pageNumber);
            List<ZoomDetailedWebinar> shallowWebinars = webinars.Webinars.ToList();
            webinars.Webinars.Clear();
            AppendWebinarsToResult(ref webinars, shallowWebinars, from, to, activityType, true);
            return webinars;
        }

        /// <summary>
        /// Filters webinars by end time in (from, to] and appends them to result.Webinars, detailed
        /// when asked. A detail failure keeps the shallow webinar, so every in-range item is added
        /// exactly once either way.
        /// </summary>
        private void AppendWebinarsToResult(ref ZoomGetWebinarsListResponse result, IEnumerable<ZoomDetailedWebinar> shallowWebinars, DateTime from, DateTime to, ZoomMeetingActivityType meetingType, bool detailed)
        {
            foreach (ZoomDetailedWebinar w in shallowWebinars)
            {
                // skip webinars that are completely out of the time range
                if (w.EndTime <= from || w.EndTime > to)
                {
                    continue;
                }

                if (!detailed)
                {
                    result.Webinars.Add(w);
                    continue;
                }

                try
                {
                    ZoomGetWebinarDetailResponse webinarDetailResult = GetWebinarDetail(w.Uuid, meetingType);
                    result.Webinars.Add(webinarDetailResult.WebinarDetails);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to query details for webinar with UUID \"{0}\". Skipping...", w.Uuid);
                    result.Webinars.Add(w);
                }
            }
        }

        /// <summary>
        /// With detailed set to false the room detail request is never made, so the
        /// MinValue/MaxValue range only fills the signature and never reaches a request.
        /// </summary>
        public ZoomGetZoomRoomsListResponse GetAllZoomRoomsList()
        {
            return GetZoomRooms(DateTime.MinValue, DateTime.MaxValue, false);
        }

        /// <summary>
        /// Pages through all rooms, and when detailed, asks for each room's detail over from..to.
        /// Rooms are not filtered by time; from and to only bound the detail request.
        /// </summary>
        public ZoomGetZoomRoomsListResponse GetZoomRooms(DateTime from, DateTime to, bool detailed)
        {
            const int pageNumber = 1;
            ZoomGetZoomRoomsListResponse result = GetZoomRoomsList(pageNumber);
            int pageCount = result.PageCount;
            List<ZoomRoom> shallowZoomRooms = result.ZoomRooms.ToList();
            result.ZoomRooms.Clear();
            AppendZoomRoomsToResult(ref result, shallowZoomRooms, from, to, detailed);

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetZoomRoomsListResponse zoomRoomsPage = GetZoomRoomsList(i);
                AppendZoomRoomsToResult(ref result, zoomRoomsPage.ZoomRooms, from, to, detailed);
                pageCount = zoomRoomsPage.PageCount;
            }

            return result;
        }

        /// <summary>
        /// A room whose detail request fails is kept in its shallow listing form, so the result
        /// always has one entry per listed room.
        /// </summary>
        private void AppendZoomRoomsToResult(ref ZoomGetZoomRoomsListResponse result, IEnumerable<ZoomRoom> shallowZoomRooms, DateTime from, DateTime to, bool detailed)
        {
            foreach (ZoomRoom z in shallowZoomRooms)
            {
                if (!detailed)
                {
                    result.ZoomRooms.Add(z);
                    continue;
                }

                try
                {
                    ZoomGetZoomRoomDetailResponse roomDetailResult = GetZoomRoomDetail(z.Id, from, to);
                    result.ZoomRooms.Add(roomDetailResult.ZoomRoomDetails);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to query details for zoom room with ID \"{0}\". Skipping...", z.Id);
                    result.ZoomRooms.Add(z);
                }
            }
        }

        /// <summary>
        /// Pages through every user, using page 1's response as the accumulator; with detailed,
        /// each user is replaced by the user/get detail, or kept shallow if that request fails.
        /// </summary>
        public ZoomGetUsersListResponse GetUsers(bool detailed)
        {
            const int pageNumber = 1;
            ZoomGetUsersListResponse result = GetUsersList(pageNumber);
            int pageCount = result.PageCount;
            List<ZoomUser> shallowUsers = result.Users.ToList();
            result.Users.Clear();
            AppendUsersToResult(ref result, shallowUsers, detailed);

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetUsersListResponse usersPage = GetUsersList(i);
                AppendUsersToResult(ref result, usersPage.Users, detailed);
                pageCount = usersPage.PageCount;
            }

            return result;
        }

        private void AppendUsersToResult(ref ZoomGetUsersListResponse result, IEnumerable<ZoomUser> shallowUsers, bool detailed)
        {
            foreach (ZoomUser u in shallowUsers)
            {
                if (!detailed)
                {
                    result.Users.Add(u);
                    continue;
                }

                try
                {
                    ZoomGetUserDetailResponse userDetailResult = GetUserDetail(u.Id);
                    result.Users.Add(userDetailResult.UserDetails);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to query details for user with ID \"{0}\". Skipping...", u.Id);
                    result.Users.Add(u);
                }
            }
        }

        /// <summary>
        /// The group list is one unpaged request; with includeGroupMembers, each group then gets a
        /// fully paged member request whose members are appended to that group's own Members list.
        /// </summary>
        public ZoomGetGroupsListResponse GetGroups(bool includeGroupMembers)
        {
            ZoomGetGroupsListResponse result = GetGroups();

            if (includeGroupMembers)
            {
                foreach (ZoomGroup group in result.Groups)
                {
                    ZoomGetGroupMembersListResponse groupMembers = GetGroupMembers(group.GroupId);
                    group.Members.AddRange(groupMembers.Members);
                }
            }

            return result;
        }

        /// <summary>
        /// Members from pages 2 onward are appended to page 1's response, which is returned with
        /// page 1's metadata.
        /// </summary>
        public ZoomGetGroupMembersListResponse GetGroupMembers(string groupId)
        {
            const int pageNumber = 1;
            ZoomGetGroupMembersListResponse result = GetGroupMembersList(groupId, pageNumber);
            int pageCount = result.PageCount;

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetGroupMembersListResponse groupMembersPage = GetGroupMembersList(groupId, i);
                result.Members.AddRange(groupMembersPage.Members);
                pageCount = groupMembersPage.PageCount;
            }

            return result;
        }

        /// <summary>
        /// Merges every page's user entries into page 1's response; pageCount is refreshed from
        /// each page as it arrives.
        /// </summary>
        public ZoomGetAccountReportResponse GetAccountReports(DateTime from, DateTime to)
        {
            const int pageNumber = 1;
            ZoomGetAccountReportResponse result = GetAccountReport(from, to, pageNumber);
            int pageCount = result.PageCount;

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetAccountReportResponse accountReportPage = GetAccountReport(from, to, i);
                foreach (ZoomAccountReportUserEntry account in accountReportPage.Users)
                {
                    result.Users.Add(account);
                }
                pageCount = accountReportPage.PageCount;
            }

            return result;
        }

        /// <summary>
        /// Same paging pattern as GetAccountReports, merging TelephonyUsage entries from every
        /// page.
        /// </summary>
        public ZoomGetAudioReportResponse GetAudioReports(DateTime from, DateTime to)
        {
            const int pageNumber = 1;
            ZoomGetAudioReportResponse result = GetAudioReport(from, to, pageNumber);
            int pageCount = result.PageCount;

            for (int i = pageNumber + 1; i <= pageCount; ++i)
            {
                ZoomGetAudioReportResponse audioReportPage = GetAudioReport(from, to, i);
                foreach (ZoomAudioReportUserEntry account in audioReportPage.TelephonyUsage)
                {
                    result.TelephonyUsage.Add(account);
                }
                pageCount = audioReportPage.PageCount;
            }

            return result;
        }

        /// <summary>
        /// Reads one raw page of the meeting listing for the window. The activity type enum goes
        /// out as its integer value, and the returned PageCount drives the callers' paging loops.
        /// </summary>
        public ZoomGetMeetingsListResponse GetMeetingsList(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/develop/api/metrics/meetings#
                {"from", from.ToString(ZoomDateTimeFormat)},
                {"to", to.ToString(ZoomDateTimeFormat)},
                {"type", ((int)meetingType).ToString()},
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            string response = SendApiRequest("/v1/metrics/meetings", requestParameters);
            // XML is requested through ZoomDataFormat, but Deserialize still detects a JSON body
            // from its first character.
            var result = Deserialize<ZoomGetMeetingsListResponse>(response, ZoomDataFormat);
            return result;
        }

        private ZoomGetMeetingDetailResponse GetMeetingDetail(string meetingId, ZoomMeetingActivityType meetingType, int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/develop/api/metrics/meetingdetail#
                {"meeting_id", meetingId},
                {"type", ((int)meetingType).ToString()},
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            // The same body is parsed twice: once as the response envelope, and once as a meeting,
            // so the detail fields at the root land on the meeting model stored in MeetingDetails.
            string response = SendApiRequest("/v1/metrics/meetingdetail", requestParameters);
            var result = Deserialize<ZoomGetMeetingDetailResponse>(response, ZoomDataFormat);
            if (result != null)
            {
                // Only reached when the envelope parsed; a null envelope is returned as is, and
                // callers that dereference MeetingDetails then fail inside their own try blocks.
                result.MeetingDetails = Deserialize<ZoomDetailedMeeting>(response, ZoomDataFormat);
            }

            return result;
        }

        public ZoomGetWebinarsListResponse GetWebinarsList(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/develop/api/metrics/webinars#
                {"from", from.ToString(ZoomDateTimeFormat)},
                {"to", to.ToString(ZoomDateTimeFormat)},
                {"type", ((int)meetingType).ToString()},
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            // Same parameter set as the meeting listing, sent to the webinar listing endpoint.
            string response = SendApiRequest("/v1/metrics/webinars", requestParameters);
            var result = Deserialize<ZoomGetWebinarsListResponse>(response, ZoomDataFormat);
            return result;
        }

        private ZoomGetWebinarDetailResponse GetWebinarDetail(string meetingId, ZoomMeetingActivityType meetingType)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/develop/api/metrics/webinardetail#
                {"meeting_id", meetingId},
                {"type", ((int)meetingType).ToString()},
            };

            // Not paged; the envelope and the webinar model are both parsed from the same body, as
            // in GetMeetingDetail.
            string response = SendApiRequest("/v1/metrics/webinardetail", requestParameters);
            var result = Deserialize<ZoomGetWebinarDetailResponse>(response, ZoomDataFormat);
            if (result != null)
            {
                result.WebinarDetails = Deserialize<ZoomDetailedWebinar>(response, ZoomDataFormat);
            }

            return result;
        }

        private ZoomGetZoomRoomsListResponse GetZoomRoomsList(int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/developer/api/metrics/zoomrooms#
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            // Only paging parameters are sent; the room listing takes no time range.
            string response = SendApiRequest("/v1/metrics/zoomrooms", requestParameters);
            var result = Deserialize<ZoomGetZoomRoomsListResponse>(response, ZoomDataFormat);
            return result;
        }

        private ZoomGetZoomRoomDetailResponse GetZoomRoomDetail(string roomId, DateTime from, DateTime to)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/developer/api/metrics/zoomroomdetail#
                {"id", roomId},
                {"from", from.ToString(ZoomDateTimeFormat)},
                {"to", to.ToString(ZoomDateTimeFormat)},
            };

            // The room detail is the only room request bound to a time range; the parsed envelope
            // is returned without a second pass.
            string response = SendApiRequest("/v1/metrics/zoomroomdetail", requestParameters);
            var result = Deserialize<ZoomGetZoomRoomDetailResponse>(response, ZoomDataFormat);
            return result;
        }

        public ZoomGetUsersListResponse GetUsersList(int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/developer/api/user/list#
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            // Raw single page of users; GetUsers handles the paging.
            string response = SendApiRequest("/v1/user/list", requestParameters);
            var result = Deserialize<ZoomGetUsersListResponse>(response, ZoomDataFormat);
            return result;
        }

        private ZoomGetUserDetailResponse GetUserDetail(string userId)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/developer/api/user/get#
                {"id", userId},
            };

            // The user model is parsed from the same body as the envelope and stored in
            // UserDetails.
            string response = SendApiRequest("/v1/user/get", requestParameters);
            var result = Deserialize<ZoomGetUserDetailResponse>(response, ZoomDataFormat);
            if (result != null)
            {
                result.UserDetails = Deserialize<ZoomUser>(response, ZoomDataFormat);
            }

            return result;
        }

        public ZoomGetCrcPortUsageResponse GetCrcPortUsage(DateTime from, DateTime to)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/developer/api/metrics/crc#
                {"from", from.ToString(ZoomDateTimeFormat)},
                {"to", to.ToString(ZoomDateTimeFormat)},
            };

            // One unpaged request over the given window.
            string response = SendApiRequest("/v1/metrics/crc", requestParameters);
            var result = Deserialize<ZoomGetCrcPortUsageResponse>(response, ZoomDataFormat);
            return result;
        }

        private ZoomGetGroupsListResponse GetGroups()
        {
            // api params doc: https://zoom.us/develop/api/group/list
            string response = SendApiRequest("/v1/group/list", null);
            // Sent with no extra parameters, so the body carries only the key, secret and data
            // type.
            var result = Deserialize<ZoomGetGroupsListResponse>(response, ZoomDataFormat);
            return result;
        }

        private ZoomGetGroupMembersListResponse GetGroupMembersList(string groupId, int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/develop/api/group/member/list#
                {"id", groupId},
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            string response = SendApiRequest("/v1/group/member/list", requestParameters);
            var result = Deserialize<ZoomGetGroupMembersListResponse>(response, ZoomDataFormat);
            return result;
        }

        public ZoomGetDailyReportResponse GetDailyReport(int year, int month)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/develop/api/report/getdailyreport#
                {"year", year.ToString()},
                {"month", month.ToString()},
            };

            // Year and month go out as plain integers; the response is not paged.
            string response = SendApiRequest("/v1/report/getdailyreport", requestParameters);
            var result = Deserialize<ZoomGetDailyReportResponse>(response, ZoomDataFormat);
            return result;
        }

        public ZoomGetAccountReportResponse GetAccountReport(DateTime from, DateTime to, int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/develop/api/report/getaccountreport#
                {"from", from.ToString(ZoomDateTimeFormat)},
                {"to", to.ToString(ZoomDateTimeFormat)},
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            // Raw single page of the account report; GetAccountReports merges the pages.
            string response = SendApiRequest("/v1/report/getaccountreport", requestParameters);
            var result = Deserialize<ZoomGetAccountReportResponse>(response, ZoomDataFormat);
            return result;
        }

        public ZoomGetAudioReportResponse GetAudioReport(DateTime from, DateTime to, int pageNumber)
        {
            var requestParameters = new Dictionary<string, string>
            {
                {"from", from.ToString(ZoomDateTimeFormat)},
                {"to", to.ToString(ZoomDateTimeFormat)},
                {"page_size", ApiPageSize.ToString()},
                {"page_number", pageNumber.ToString()},
            };

            // Raw single page of the audio report; GetAudioReports merges the pages.
            string response = SendApiRequest("/v1/report/getaudioreport", requestParameters);
            var result = Deserialize<ZoomGetAudioReportResponse>(response, ZoomDataFormat);
            return result;
        }

        /// <summary>
        /// Without userId the request covers the whole meeting; with one, the reply is limited to
        /// that participant, which is how the QoS loops use it.
        /// </summary>
        public ZoomGetMeetingQoSResponse GetMeetingQoS(string meetingId, ZoomMeetingActivityType meetingType, string userId = null)
        {
            var requestParameters = new Dictionary<string, string>
            {
                // api params doc: https://zoom.us/developer/api/metrics/qos#
                // note: if used for webinars, returns an authorization error
                {"meeting_id", meetingId},
                {"type", ((int)meetingType).ToString()},
            };

            if (!string.IsNullOrEmpty(userId))
            {
                requestParameters.Add("user_id", userId);
            }

            string response = SendApiRequest("/v1/metrics/qos", requestParameters);
            var result = Deserialize<ZoomGetMeetingQoSResponse>(response, ZoomDataFormat);
            return result;
        }

        /// <summary>
        /// Builds the form body: credentials and data type first, then each extra parameter as
        /// key=value with the value percent-encoded, so "12:00:00Z" is sent as "12%3A00%3A00Z". A
        /// null or empty parameter set adds nothing. The body is then sent once, or retried on
        /// overuse, depending on EnablePersistentApi.
        /// </summary>
        private string SendApiRequest(string apiMethod, Dictionary<string, string> requestParameters = null)
        {
            var postRequestBody = string.Format("api_key={0}&api_secret={1}&data_type={2}", _apiKey, _apiSecret, ZoomDataFormat);
            if (requestParameters != null && requestParameters.Any())
            {
                postRequestBody += "&" + string.Join("&", requestParameters.Select(r => string.Format("{0}={1}", r.Key, Uri.EscapeDataString(r.Value))));
            }

            if (!EnablePersistentApi)
            {
                return GetApiResponse(apiMethod, postRequestBody);
            }

            return PersistentGetApiResponse(apiMethod, postRequestBody);
        }

        /// <summary>
        /// Runs under the request lock at the start of each request, so it only fires when a call
        /// is made. Once the window has run ApiLogInfoIntervalMinutes, it logs the total, real-time
        /// and historical counters, zeroes all fifteen and starts a new window at the current time.
        /// </summary>
        private void LogZoomApiMetrics()
        {
            if(ApiLogInfoIntervalMinutes <= 0)
            {
                return;
            }

            DateTime currentTimestamp = DateTime.UtcNow;
            if (currentTimestamp < _lastLogInfoTimestamp.AddMinutes(ApiLogInfoIntervalMinutes))
            {
                return;
            }

            Logger.Debug("Since {0}, total Zoom API attempts = {1}, successes = {2}, failures {3}, failures due to API throttling = {4}, failures due to daily API throttling = {5}",
                         _lastLogInfoTimestamp.ToString("u"),
                         _numApiCalls, _numApiSuccesses, _numApiFailures, _numApiThrottlingFailures, _numApiDayThrottlingFailures);

            Logger.Debug("Since {0}, real time Zoom API attempts = {1}, successes = {2}, failures {3}, failures due to API throttling = {4}, failures due to daily API throttling = {5}",
                         _lastLogInfoTimestamp.ToString("u"),
                         _numApiCallsRealtime, _numApiSuccessesRealtime, _numApiFailuresRealtime, _numApiThrottlingFailuresRealtime, _numApiDayThrottlingFailuresRealtime);

            Logger.Debug("Since {0}, historical Zoom API attempts = {1}, successes = {2}, failures {3}, failures due to API throttling = {4}, failures due to daily API throttling = {5}",
                         _lastLogInfoTimestamp.ToString("u"),
                         _numApiCallsHistorical, _numApiSuccessesHistorical, _numApiFailuresHistorical, _numApiThrottlingFailuresHistorical, _numApiDayThrottlingFailuresHistorical);

            _numApiCalls = _numApiSuccesses = _numApiFailures = _numApiThrottlingFailures = _numApiDayThrottlingFailures = 0;
            _numApiCallsRealtime = _numApiSuccessesRealtime = _numApiFailuresRealtime = _numApiThrottlingFailuresRealtime = _numApiDayThrottlingFailuresRealtime = 0;
            _numApiCallsHistorical = _numApiSuccessesHistorical = _numApiFailuresHistorical = _numApiThrottlingFailuresHistorical = _numApiDayThrottlingFailuresHistorical = 0;

            _lastLogInfoTimestamp = currentTimestamp;
        }

        /// <summary>
        /// Sends one request and classifies its result. The realtime check runs before taking the
        /// lock because it walks the caller's stack. Inside the lock, it waits out the remaining
        /// throttling gap and overuse back-off, posts, and stamps the response time. After the
        /// lock, an error body raises ZoomApiDailyOveruseException, ZoomApiOveruseException or
        /// ZoomApiException; any other body is counted as a success.
        /// </summary>
        private string GetApiResponse(string apiMethod, string postRequestBody)
        {
            bool invocationRealtime = IsInvocationRealtime();

            var httpRequestString = _apiUrl + apiMethod;
            string httpResponseString = null;

            lock (_zoomApiLock)
            {
                LogZoomApiMetrics();

                DateTime now = DateTime.UtcNow;

                int responseDelay = 0, overuseDelay = 0;
                // Each delay is what remains of its window. With a 100 ms gap and the last
                // response 30 ms ago, responseDelay is 70; with a 5000 ms back-off and the last
                // overuse 1200 ms ago, overuseDelay is 3800. The sleep uses the larger value,
                // 3800.
                if (now < _lastApiResponseDateTime.AddMilliseconds(ApiThrottlingDelayMs))
                {
                    TimeSpan sinceLastResponse = now - _lastApiResponseDateTime;
                    responseDelay = ApiThrottlingDelayMs - Convert.ToInt32(sinceLastResponse.TotalMilliseconds);
                }
                if (now < _lastApiOveruseDateTime.AddMilliseconds(ApiOveruseDelayMs))
                {
                    TimeSpan sinceLastOveruseResponse = now - _lastApiOveruseDateTime;
                    overuseDelay = ApiOveruseDelayMs - Convert.ToInt32(sinceLastOveruseResponse.TotalMilliseconds);
                }

                int totalDelay = Math.Max(responseDelay, overuseDelay);
                if (totalDelay > 0)
                {
                    Thread.Sleep(totalDelay);
                }

                // Attempts are counted after the wait and before the post, so a post that throws
                // still counts as an attempt without counting as a failure.
                ++_numApiCalls;
                if (invocationRealtime)
                {
                    ++_numApiCallsRealtime;
                }
                else
                {
                    ++_numApiCallsHistorical;
                }

                try
                {
                    httpResponseString = _httpIntf.Post(httpRequestString, postRequestBody);
                }
                catch (WebException wex)
                {
                    // Only HTTP 429 (Too Many Requests) with a non-empty body is recovered; that
                    // body goes on to the error parsing below. Any other status, a missing
                    // response or an empty body rethrows the original WebException.
                    var httpResponse = (HttpWebResponse)wex.Response;
                    if (httpResponse == null || httpResponse.StatusCode != (HttpStatusCode)429)
                    {
                        throw;
                    }
                    using (Stream content = httpResponse.GetResponseStream())
                    {
                        // The stream is rewound when possible, in case the body had already been
                        // read.
                        if (content.CanSeek) content.Position = 0;
                        var responseString = new StreamReader(content).ReadToEnd();
                        if (!string.IsNullOrEmpty(responseString))
                        {
                            httpResponseString = responseString;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                // Set only when a body was obtained; a rethrown exception leaves the previous
                // timestamp, so the next gap is measured from the last good response.
                _lastApiResponseDateTime = DateTime.UtcNow;
            }

            // Every body, successful or not, is first parsed as an error envelope; an error counts
            // only when it carries a non-empty message, otherwise the body is returned as data.
            var responseError = Deserialize<ZoomErrorResponse>(httpResponseString, ZoomDataFormat);
            if (responseError != null && responseError.ResponseError != null)
            {
                var err = responseError.ResponseError;
                if (!string.IsNullOrEmpty(err.Message))
                {
                    // The overuse code sets the back-off timestamp that delays the next request. A
                    // message containing "day" is treated as the daily quota and any other as the
                    // short-term rate limit; each increments its own counters before throwing.
                    if (err.Code == ErrorCodeApiOveruse)
                    {
                        _lastApiOveruseDateTime = DateTime.UtcNow;

                        if (!string.IsNullOrEmpty(err.Message) && err.Message.Contains("day"))
                        {
                            ++_numApiDayThrottlingFailures;
                            if (invocationRealtime)
                            {
                                ++_numApiDayThrottlingFailuresRealtime;
                            }
                            else
                            {
                                ++_numApiDayThrottlingFailuresHistorical;
                            }

                            throw new ZoomApiDailyOveruseException(err.Message, err.Code, Environment.StackTrace);
                        }

                        ++_numApiThrottlingFailures;
                        if (invocationRealtime)
                        {
                            ++_numApiThrottlingFailuresRealtime;
                        }
                        else
                        {
                            ++_numApiThrottlingFailuresHistorical;
                        }

                        throw new ZoomApiOveruseException(err.Message, err.Code, Environment.StackTrace);
                    }

                    ++_numApiFailures;
                    if(invocationRealtime)
                    {
                        ++_numApiFailuresRealtime;
                    }
                    else
                    {
                        ++_numApiFailuresHistorical;
                    }

                    // Any other coded error with a message counts as a plain failure and is thrown
                    // to the caller.
                    throw new ZoomApiException(err.Message, err.Code, Environment.StackTrace);
                }
            }

            // Success counters move only after the error check, so they count parsed, error-free
            // bodies rather than completed posts.
            ++_numApiSuccesses;
            if(invocationRealtime)
            {
                ++_numApiSuccessesRealtime;
            }
            else
            {
                ++_numApiSuccessesHistorical;
            }

            return httpResponseString;
        }

        /// <summary>
        /// Keeps repeating the request until it returns anything other than an overuse error. Both
        /// overuse kinds are logged and retried after at least one second, for example 5000 ms with
        /// the default delay or 1000 ms when ApiOveruseDelayMs is 200. The loop has no attempt
        /// limit, and every other exception propagates to the caller.
        /// </summary>
        private string PersistentGetApiResponse(string apiMethod, string postRequestBody)
        {
            while (true)
            {
                string result;
                try
                {
                    result = GetApiResponse(apiMethod, postRequestBody);
                }
                catch (ZoomApiOveruseException ex)
                {
                    // "Too many requests per second OR day..."
                    string msg = ex is ZoomApiDailyOveruseException
                                     ? "Zoom API call {0} failed due to DAILY API overuse. Trying again soon."
                                     : "Zoom API call {0} failed due to API overuse. Trying again soon.";
                    Logger.Warn(ex, msg, apiMethod);
                    Thread.Sleep(Math.Max(1000, ApiOveruseDelayMs));
                    continue;
                }

                return result;
            }
        }

        private static T Deserialize<T>(string body, string dataformat)
        {
            // auto-detect JSON or XML
            if (!string.IsNullOrEmpty(body))
            {
                // A body starting with "{" is parsed as JSON and one starting with "<" as XML,
                // whatever format was asked for; any other start, or an empty or null body, falls
                // through to the dataformat argument, which here picks XML.
                if (body.StartsWith("{"))
                {
                    // JSON
                    return JsonConvert.DeserializeObject<T>(body);
                }

                if (body.StartsWith("<"))
                {
                    // XML
                    return DeserializeXml<T>(body);
                }
            }

            // fallback: go by the provided format
            if (!string.Equals(dataformat, ZoomDataFormatJson))
            {
                // default: XML
                return DeserializeXml<T>(body);
            }

            // JSON
            return JsonConvert.DeserializeObject<T>(body);
        }

        /// <summary>
        /// The serializer comes from XmlSerializerCache for the type and root element name; the
        /// default root is "result", which every response body is read with.
        /// </summary>
        private static T DeserializeXml<T>(string xml, string rootName = "result")
        {
            XmlSerializer serializer = XmlSerializerCache.GetXmlSerializer<T>(rootName);
            using (var stringReader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(stringReader);
            }
        }

        /// <summary>
        /// Writes an object as XML rooted at "result" by default, with no XML declaration, and maps
        /// the empty prefix to the empty namespace so no xmlns attributes are emitted; the output
        /// has the same shape DeserializeXml reads.
        /// </summary>
        public static string SerializeToXml<T>(T obj, string rootName = "result")
        {
            using (var stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    var serializerNamespaces = new XmlSerializerNamespaces();
                    serializerNamespaces.Add("", "");
                    XmlSerializer serializer = XmlSerializerCache.GetXmlSerializer<T>(rootName);
                    serializer.Serialize(xmlWriter, obj, serializerNamespaces);
                }

                return stringWriter.ToString();
            }
        }
    }
}
