/*
 * Pulls WebEx usage history for nine subtypes (meetings, attendees, recordings, and event, support
 * and training sessions and attendees) and uploads each result as a zipped document with time-mark
 * metadata. Poll reads page and batch sizes from config and runs phase 1 for every subtype. Phase
 * 2 runs only when phase 1 reports that every subtype has caught up. Each phase first reloads
 * _timeMarkData from the last stored document. PollHistory then picks a query and the XPath of the
 * last record's time, after which PollPhase1 advances that subtype's mark through a bounded
 * window, while PollPhase2 fetches everything from the mark up to now without moving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;
using Sellano.Common;
using System.Xml.Serialization;
using System.Xml.XPath;
using ikvm.extensions;
using Newtonsoft.Json;
using System.Globalization;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// System, HttpIntf, GetLastDocument, ExtractMetadataFromDoc, PollInPages and UploadDocument
    /// are called without a qualifier and are not declared here, so they come from
    /// WebexDataCollector.
    /// </summary>
    public sealed class WebexCdrDataCollector : WebexDataCollector
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Subtype names select a query in PollHistory and, with TimeMark appended, name the
        /// subtype's entry in _timeMarkData; for example, Meeting gives the key MeetingTimeMark.
        /// </summary>
        private const string SubTypeMeeting = "Meeting";
        private const string SubTypeAttendee = "Attendee";
        private const string SubTypeRecord = "Record";
        private const string SubTypeSupportSession = "SupportSession";
        private const string SubTypeSupportAttendee = "SupportAttendee";
        private const string SubTypeTrainingSession = "TrainingSession";
        private const string SubTypeTrainingAttendee = "TrainingAttendee";
        private const string SubTypeEventSession = "EventSession";
        private const string SubTypeEventAttendee = "EventAttendee";

        private const string TimeMark = "TimeMark";
        /// <summary>
        /// Days added to the stored mark to get the end of a phase 1 window; it is re-read from
        /// van.webex.query.dateRange (default 90) on every PollPhase1 call.
        /// </summary>
        private int _dateRange;

        /// <summary>
        /// GetLastTimeMark parses with its own copy of this pattern, so both must change together
        /// or stored marks stop parsing.
        /// </summary>
        private const string WebexDateFormat = "MM/dd/yyyy HH:mm:ss";

        /// <summary>
        /// Marks for all subtypes, keyed by subtype plus TimeMark. The dictionary is replaced at
        /// the start of each phase and updated by PollPhase1, and the whole of it is serialized as
        /// the metadata of every upload, so each document carries every subtype's mark, not only
        /// its own.
        /// </summary>
        private IDictionary<string, String> _timeMarkData;

        /// <summary>
        /// Records per request; Poll overwrites it from van.webex.query.pageSize before any query,
        /// so the initializer only holds until then.
        /// </summary>
        private int _pageSize = 100;
        
        /// <summary>
        /// Limit passed to PollInPages in phase 1 only; phase 2 passes Int32.MaxValue instead.
        /// </summary>
        private int _batchSize = 1000;

        // WebEx report refresh delay is up to 24 hours.
        private int _timeMarkMargin = 24;

        internal WebexCdrDataCollector(ViSystem system) : base(system)
        {
            HttpIntf.Timeout = 300000;  // 5 minutes
        }

        /// <summary>
        /// Returns false only when some subtype has not caught up in phase 1, and phase 2 is then
        /// skipped. Any exception, including a non-integer size setting rejected by int.Parse, is
        /// logged and yields true, the same result as success.
        /// </summary>
        public override bool Poll()
        {
            try
            {
                _pageSize = int.Parse(Helper.GetConfigValue("van.webex.query.pageSize", "100"));
                _batchSize = int.Parse(Helper.GetConfigValue("van.webex.query.batchSize", "1000"));

                var finishPhase1 = Poll(1);

                if (!finishPhase1)
                    return false;

                // The result is not used; in phase 2, PollHistory returns true for every subtype
                // anyway.
                Poll(2);

                return true;
            }
            catch (Exception x)
            {
                Logger.Error(x, "Failed to poll WebEx system {0} #{1}", System.name, System.id);

                return true;
            }
        }

        /// <summary>
        /// Runs one phase over all nine subtypes and returns true only when each call returned
        /// true.
        /// </summary>
        private bool Poll(int phase)
        {
            #region Global timemark

            // The dictionary is rebuilt from the stored document at the start of each phase, so
            // phase 2 reads the marks that document holds, not the in-memory dictionary left over
            // from phase 1.
            var doc = GetLastDocument();

            _timeMarkData = ExtractMetadataFromDoc(doc);

            #endregion Global timemark

            var finishMeeting = PollHistory(SubTypeMeeting, phase);
            // The call sits before && so it still runs after an earlier subtype returned false;
            // swapping the operands would short-circuit and skip the remaining subtypes for this
            // poll.
            finishMeeting = PollHistory(SubTypeAttendee, phase) && finishMeeting;

            finishMeeting = PollHistory(SubTypeRecord, phase) && finishMeeting;

            finishMeeting = PollHistory(SubTypeEventSession, phase) && finishMeeting;
            finishMeeting = PollHistory(SubTypeEventAttendee, phase) && finishMeeting;

            finishMeeting = PollHistory(SubTypeSupportSession, phase) && finishMeeting;
            finishMeeting = PollHistory(SubTypeSupportAttendee, phase) && finishMeeting;

            finishMeeting = PollHistory(SubTypeTrainingSession, phase) && finishMeeting;
            finishMeeting = PollHistory(SubTypeTrainingAttendee, phase) && finishMeeting;

            return finishMeeting;
        }

        /// <summary>
        /// The query body comes from config, with the literal below as default. In it, {0} and {1}
        /// take the window start and end, and {2} and {3} take the paging start and maximum, so
        /// literal braces in a configured query must be doubled for String.Format. An unknown
        /// subtype logs a warning and counts as finished.
        /// </summary>
        private bool PollHistory(string subType, int phase)
        {
            string command, timemarkPath;

            switch (subType)
            {
                case SubTypeMeeting:
                    command = Helper.GetConfigValue(
                        "van.webex.meetingHistory.query",
                        @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstmeetingusageHistory'>
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><!--orderBy>CONFNAME</orderBy--><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
            <inclAudioOnly>TRUE</inclAudioOnly>
            </bodyContent>");

                    // Results are ordered by STARTTIME ascending, so the last record's start time
                    // is the latest one in the batch; PollPhase1 stores it as the next mark when
                    // the window was not read to the end.
                    timemarkPath = "/message/body/bodyContent/meetingUsageHistory[last()]/meetingStartTime";
                    break;

                case SubTypeAttendee:
                    command = Helper.GetConfigValue(
                        "van.webex.attendeeHistory.query",
                        @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstmeetingattendeeHistory'>
              <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
              <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
              <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
              <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
              <inclAudioOnly>TRUE</inclAudioOnly>
            </bodyContent>");

                    timemarkPath = "/message/body/bodyContent/meetingAttendeeHistory[last()]/joinTime";
                    break;

                case SubTypeRecord:
                    command = Helper.GetConfigValue(
                        "van.webex.recordHistory.query",
                        @"<bodyContent xsi:type=""java:com.webex.service.binding.ep.LstRecording""><createTimeScope><createTimeStart>{0}</createTimeStart><createTimeEnd>{1}</createTimeEnd></createTimeScope><listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum></listControl><returnSessionDetails>true</returnSessionDetails></bodyContent>");
                    // Recordings are windowed and marked by creation time rather than by session
                    // end time.
                    timemarkPath = "/message/body/bodyContent/recording[last()]/createTime";
                    break;

                case SubTypeEventSession:
                    command = Helper.GetConfigValue(
                        "van.webex.eventSessionHistory.query",
                        @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsteventsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum><listMethod>AND</listMethod></listControl>
            <order>
                <!--orderBy>CONFNAME</orderBy><orderAD>ASC</orderAD>
                <orderBy>CONFID</orderBy><orderAD>ASC</orderAD-->
                <orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>");

                    timemarkPath = "/message/body/bodyContent/eventSessionHistory[last()]/sessionStartTime";
                    break;

                case SubTypeEventAttendee:
                    command = Helper.GetConfigValue(
                        "van.webex.eventAttendeeHistory.query",
                        @"<bodyContent xsi:type=
           'java:com.webex.service.binding.history.LsteventattendeeHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum><listMethod>AND</listMethod>
            </listControl>
            <order>
                <!--orderBy>ATTENDEENAME</orderBy><orderAD>ASC</orderAD>
                <orderBy>CONFID</orderBy><orderAD>ASC</orderAD-->
                <orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>");

                    timemarkPath = "/message/body/bodyContent/eventAttendeeHistory[last()]/startTime";
                    break;

                case SubTypeSupportSession:
                    command = Helper.GetConfigValue(
                        "van.webex.supportSessionHistory.query",
                        @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstsupportsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><orderBy>SESSIONSTARTTIME</orderBy><orderAD>ASC</orderAD></order>
        </bodyContent>");

                    timemarkPath = "/message/body/bodyContent/supportSessionHistory[last()]/sessionStartTime";
                    break;

                case SubTypeSupportAttendee:
                    command = Helper.GetConfigValue(
                        "van.webex.supportAttendeeHistory.query",
                        @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LstsupportattendeeHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
        </bodyContent>");

                    timemarkPath = "/message/body/bodyContent/supportAttendeeHistory[last()]/startTime";
                    break;

                case SubTypeTrainingSession:
                    command = Helper.GetConfigValue(
                        "van.webex.trainingSessionHistory.query",
                        @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsttrainingsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod>
            </listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>");

                    timemarkPath = "/message/body/bodyContent/trainingSessionHistory[last()]/sessionStartTime";
                    break;

                case SubTypeTrainingAttendee:
                    command = Helper.GetConfigValue(
                        "van.webex.trainingAttendeeHistory.query",
                        @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsttrainingattendeeHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod>
            </listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>");

                    timemarkPath = "/message/body/bodyContent/trainingAttendeeHistory[last()]/startTime";
                    break;

                default:
                    Logger.Warn("Unsupported subtype {0}", subType);
                    return true;
            }

            // Phase 1 reports whether the subtype has caught up; phase 2 always counts as done.
            if (phase == 1)
            {
                return PollPhase1(subType, command, timemarkPath);
            }

            PollPhase2(subType, command);
            return true;
        }

        /// <summary>
        /// Fetches one window starting at the stored mark, uploads it and moves the mark forward.
        /// Returns true when the subtype is within margin + 1 hours of now: either no fetch was
        /// needed, or the fetch read to the end of a window that ends that close to now.
        /// </summary>
        private bool PollPhase1(string subType, string baseCommand, string nextTimemarkPath)
        {
            Logger.Debug("Start polling Phase 1 for {0}", subType);

            // Both values are re-read for each subtype; a non-integer value throws, and the catch
            // in Poll ends the poll.
            _timeMarkMargin = int.Parse(Helper.GetConfigValue("van.webex.timemark.margin", "24"));
            _dateRange = int.Parse(Helper.GetConfigValue("van.webex.query.dateRange", "90"));

            var lastTimeMark = GetLastTimeMark(subType);
            // now is captured once, so the skip check, the window clamp and the finish check all
            // use the same instant.
            var now = DateTime.UtcNow;

            var span = now - lastTimeMark;

            // Example with a 24-hour margin: a mark 20 hours old gives 20 < 25, so nothing is
            // fetched or uploaded and the mark stays as it is.
            if (span.TotalHours < _timeMarkMargin + 1)
            {
                // Time span from last time mark to now is negligible.
                return true;
            }

            DateTime startTimeToRequest;

            if (string.IsNullOrEmpty(_dateRange.toString()))
                startTimeToRequest = now.AddHours(-_timeMarkMargin);
            else
                startTimeToRequest = lastTimeMark.AddDays(_dateRange);

            // The window end is the mark plus _dateRange days; it is pulled back to now minus the
            // margin when it would be less than margin hours old. Example with margin 24 and range
            // 90: a mark 100 days old gives an end 10 days ago (240 hours old), which is kept; a
            // mark 60 days old gives an end 30 days ahead (negative age), which is replaced by now
            // minus 24 hours.
            var endAge = now - startTimeToRequest;

            if (endAge.TotalHours < _timeMarkMargin)
                startTimeToRequest = now.AddHours(-_timeMarkMargin);

            // timeMarkStart is the stored mark; timeMarkEnd comes from startTimeToRequest, which
            // holds the window end.
            var timeMarkStart = WebexDateString(lastTimeMark);
            var timeMarkEnd = WebexDateString(startTimeToRequest);

            // The using block disposes the writer even if the fetch or the upload throws.
            using (var doc = new ZipDocumentWriter(subType + "HistoryData"))
            {
                // The window bounds fill {0} and {1}, while the paging slots {2} and {3} are
                // refilled with the literal text {0} and {1}, leaving a template with only paging
                // placeholders.
                var commandTemplate = String.Format(baseCommand, timeMarkStart, timeMarkEnd, "{0}", "{1}");

                Logger.Debug("Poll (Phase 1) {0}History from: {1} to: {2}. ", subType, timeMarkStart, timeMarkEnd);

                bool endOfResponse;
                // Phase 1 caps the fetch at _batchSize; endOfResponse is read below as whether the
                // window was exhausted, and res supplies the last record for the next mark.
                var res = PollInPages(doc, commandTemplate, _batchSize, _pageSize, out endOfResponse);

                // A null response is treated as having nothing more to read, so the mark jumps to
                // the window end.
                if (res == null)
                {
                    endOfResponse = true;

                    Logger.Debug("Null Response received for {0}History. [From: {1} to: {2}].", subType, timeMarkStart, timeMarkEnd);
                }

                if (endOfResponse)
                {
                    _timeMarkData[subType + TimeMark] = WebexDateString(startTimeToRequest);
                }
                else
                {
                    // The server's string is stored unchanged and later parsed with the MM/dd/yyyy
                    // HH:mm:ss pattern; if it has any other layout, GetLastTimeMark falls back to
                    // its default.
                    var nextTimeMark = XPathUtil.GetString(res.CreateNavigator(), nextTimemarkPath);

                    Logger.Debug("Determined next timemark for {0} History: {1}", subType, nextTimeMark);

                    _timeMarkData[subType + TimeMark] = nextTimeMark;
                }

                var metadata = StringDataUtil.ComposeData(_timeMarkData);

                Logger.Debug("Uploading {0}History document.", subType);

                // Every fetch is uploaded, whether or not the subtype has caught up, under the
                // system name and subtype without the snapshot: prefix that phase 2 uses.
                UploadDocument(System.name + ":" + subType + "History", metadata, doc.Close());

                #region Finish criteria

                // Example with margin 24: an end clamped to now minus 24 hours gives 24 < 25, so a
                // fully read window finishes; an unclamped end 10 days ago does not, and the next
                // poll fetches the following window.
                var finishMeeting = endOfResponse && // End of response.
                                    (now - startTimeToRequest).TotalHours < _timeMarkMargin + 1; // Time between last document and now is short enough.

                #endregion Finish criteria

                return finishMeeting;
            }
        }

        /// <summary>
        /// Fetches everything from the stored mark up to now with no batch limit and uploads it
        /// under a snapshot: name. It leaves _timeMarkData unchanged, so the same recent range is
        /// fetched again on every poll until phase 1 moves the mark.
        /// </summary>
        private void PollPhase2(string subType, String baseCommand)
        {
            Logger.Debug("Start polling Phase 2 for {0}", subType);

            var lastTimeMark = GetLastTimeMark(subType);
            var now = DateTime.UtcNow;
            var timeMarkStart = WebexDateString(lastTimeMark);
            var timeMarkEnd = WebexDateString(now);

            using (var doc = new ZipDocumentWriter(subType + "HistoryData"))
            {
                var commandTemplate = String.Format(baseCommand, timeMarkStart, timeMarkEnd, "{0}", "{1}");

                Logger.Debug("Poll (Phase 2) {0}History from: {1} to: {2}. ", subType, timeMarkStart, timeMarkEnd);

                bool endOfResponse;
                PollInPages(doc, commandTemplate, Int32.MaxValue, _pageSize, out endOfResponse);

                var metadata = StringDataUtil.ComposeData(_timeMarkData);

                UploadDocument("snapshot:" + System.name + ":" + subType + "History", metadata, doc.Close());
            }
        }

        #region Time mark

        /// <summary>
        /// Returns the stored mark for subType parsed as UTC, or 91 days before now when no mark is
        /// stored or it cannot be parsed; only the parse failure is logged as an error.
        /// </summary>
        private DateTime GetLastTimeMark(string subType)
        {
            // If we have recent data, this is ignored
            var def = DateTime.UtcNow.AddDays(-91);
            // Initialized here so that the catch block can log whatever value was read before
            // parsing failed.
            string timemark = "";

            try
            {
                var frmt = "MM/dd/yyyy HH:mm:ss";
                var us = new CultureInfo("en-US");

                // This first lookup only feeds the debug log; the lookup below repeats it to
                // choose between parsing and the default.
                _timeMarkData.TryGetValue(subType + TimeMark, out timemark);

                Logger.Debug("Previous time mark saved for {0} history: {1}", subType, timemark);

                // ParseExact requires the exact layout with en-US formats, and SpecifyKind only
                // labels the value as UTC without shifting it.
                var timemarkUtc = _timeMarkData.TryGetValue(subType + TimeMark, out timemark)
                    ? DateTime.SpecifyKind(DateTime.ParseExact(timemark, frmt, us), DateTimeKind.Utc)
                    : def;

                return timemarkUtc;
            }
            catch (Exception x)
            {
                Logger.Error(x, "Unable to parse {0} timemark: {1} metadata for WebEx system {2} #{3}", subType, timemark, System.name, System.id);

                return def;
            }
        }

        /// <summary>
        /// With the invariant culture, the slashes and colons stay literal whatever the current
        /// culture, matching the en-US parse in GetLastTimeMark.
        /// </summary>
        private string WebexDateString(DateTime dateTime)
        {
            return dateTime.ToString(WebexDateFormat, CultureInfo.InvariantCulture);
        }

        #endregion Time mark
    }
}
