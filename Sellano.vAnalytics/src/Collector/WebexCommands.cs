/*
 * Holds string templates for WebEx XML API requests: one envelope, many bodyContent fragments and
 * a few fixed time ranges. The envelope takes the user ID, password, site name and a body fragment
 * as {0} to {3}, and each fragment takes its own numbered String.Format arguments or none at all.
 * Several fragments use the serv prefix, which only the envelope declares, so they are valid XML
 * only once placed inside it. The history fragments have the same text as the default queries in
 * WebexCdrDataCollector, but that class uses its own literals and config overrides, so editing
 * them here does not change what it sends.
 */
using System;
using System.Globalization;
using ikvm.extensions;
using System.Xml.Serialization;
using Sellano.Common;
using System.Web;

namespace Sellano.vAnalytics.Collector
{
    static class WebexCommands
    {
        /// <summary>
        /// {0} is the WebEx ID, {1} the password, {2} the site name and {3} a bodyContent fragment.
        /// Values are inserted verbatim, so characters such as &lt; or &amp; must be escaped before
        /// formatting or the message is no longer well-formed XML.
        /// </summary>
        public const String XmlApiCommandTemplate = @"<?xml version=""1.0"" encoding=""UTF-8""?><serv:message xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:serv=""http://www.webex.com/schemas/2002/06/service"" xsi:schemaLocation=""http://www.webex.com/schemas/2002/06/service http://www.webex.com/schemas/2002/06/service/service.xsd""><header><securityContext><webExID>{0}</webExID><password>{1}</password><siteName>{2}</siteName><partnerID>webexpartner</partnerID></securityContext></header><body>{3}</body></serv:message>";

        /// <summary>
        /// Takes no arguments and can be placed into the envelope as is.
        /// </summary>
        public const string GetApiVersion = @"<bodyContent xsi:type=""java:com.webex.service.binding.ep.GetAPIVersion""></bodyContent>";

        /// <summary>
        /// The body is self-closing and requests no settings; the XML comment after it is ignored
        /// by parsers and adds nothing to the request.
        /// </summary>
        public const String GetSite = @"<bodyContent xsi:type=""java:com.webex.service.binding.site.GetSite"" /><!--returnSettings><eventCenter>true</eventCenter></returnSetting-->";

        /// <summary>
        /// {0} is the meeting type ID.
        /// </summary>
        public const String GetMeetingType = @"<bodyContent xsi:type=""java:com.webex.service.binding.meetingtype.GetMeetingType""><meetingTypeID>{0}</meetingTypeID></bodyContent>";

        /// <summary>
        /// {0} and {1} are the paging start and maximum count; {2} and {3} are the registration
        /// date bounds in MM/dd/yyyy HH:mm:ss, the form RegistrationTimeRange provides.
        /// </summary>
        public const String LstSummaryUser = @"<bodyContent xsi:type=""java:com.webex.service.binding.user.LstsummaryUser""><listControl><serv:startFrom>{0}</serv:startFrom><serv:maximumNum>{1}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl><order><orderBy>UID</orderBy><orderAD>ASC</orderAD></order><dataScope><regDateStart>{2}</regDateStart><regDateEnd>{3}</regDateEnd></dataScope></bodyContent>";
        /// <summary>
        /// {0} is the user's WebEx ID.
        /// </summary>
        public const String GetUser = @"<bodyContent xsi:type=""java:com.webex.service.binding.user.GetUser""><webExId>{0}</webExId></bodyContent>";

        /// <summary>
        /// {0} and {1} bound the session end time, {2} and {3} are the paging start and maximum,
        /// and audio-only sessions are included.
        /// </summary>
        public const string LstMeetingUsageHistory = @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstmeetingusageHistory'>
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><!--orderBy>CONFNAME</orderBy--><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
            <inclAudioOnly>TRUE</inclAudioOnly>
            </bodyContent>";

        /// <summary>
        /// Filters on session end time; the start-time scope sits inside an XML comment and is not
        /// sent.
        /// </summary>
        public const string LstMeetingAttendeeHistory = @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstmeetingattendeeHistory'>
              <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
              <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
              <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
              <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
              <inclAudioOnly>TRUE</inclAudioOnly>
            </bodyContent>";

        /// <summary>
        /// Filters by creation time and orders by RECORDID; its listControl children lack the serv
        /// prefix, unlike the meeting history queries.
        /// </summary>
        public const string LstRecordAccessHistory = @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstrecordaccessHistory'>
                <creationTimeScope><creationTimeStart>{0}</creationTimeStart><creationTimeEnd>{1}</creationTimeEnd></creationTimeScope>
                <listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum></listControl>
                <order><orderBy>RECORDID</orderBy><orderAD>ASC</orderAD></order>
            </bodyContent>";

        /// <summary>
        /// {0} and {1} bound the creation time, {2} and {3} are paging, and session details are
        /// requested for each recording.
        /// </summary>
        public const string LstRecording = @"<bodyContent xsi:type=""java:com.webex.service.binding.ep.LstRecording""><createTimeScope><createTimeStart>{0}</createTimeStart><createTimeEnd>{1}</createTimeEnd></createTimeScope><listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum></listControl><returnSessionDetails>true</returnSessionDetails></bodyContent>";

        /// <summary>
        /// Orders by STARTTIME only, because the CONFNAME and CONFID orderings are inside an XML
        /// comment.
        /// </summary>
        public const string LstEventSessionHistory = @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsteventsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum><listMethod>AND</listMethod></listControl>
            <order>
                <!--orderBy>CONFNAME</orderBy><orderAD>ASC</orderAD>
                <orderBy>CONFID</orderBy><orderAD>ASC</orderAD-->
                <orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>";

        /// <summary>
        /// Same layout as the event session query; the ATTENDEENAME and CONFID orderings are
        /// commented out.
        /// </summary>
        public const string LstEventAttendeeHistory = @"<bodyContent xsi:type=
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
        </bodyContent>";

        /// <summary>
        /// Orders by SESSIONSTARTTIME, where the other session queries use STARTTIME.
        /// </summary>
        public const string LstSupportSessionHistory = @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstsupportsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><orderBy>SESSIONSTARTTIME</orderBy><orderAD>ASC</orderAD></order>
        </bodyContent>";

        public const string LstSupportAttendeeHistory = @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LstsupportattendeeHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
        </bodyContent>";

        /// <summary>
        /// The training session and training attendee queries share one layout: end-time window in
        /// {0} and {1}, then serv-prefixed paging in {2} and {3}.
        /// </summary>
        public const string LstTrainingSessionHistory = @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsttrainingsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod>
            </listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>";

        public const string LstTrainingAttendeeHistory = @"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsttrainingattendeeHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod>
            </listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>";
        /// <summary>
        /// Takes no arguments and lists open sessions for four service types at once.
        /// </summary>
        public const String LstOpenSession = @"<bodyContent xsi:type=""java:com.webex.service.binding.ep.LstOpenSession""><serviceType>EventCenter</serviceType><serviceType>MeetingCenter</serviceType><serviceType>TrainingCenter</serviceType><serviceType>SupportCenter</serviceType></bodyContent>";

        /// <summary>
        /// {0} and {1} are paging; the OR list method and three orderings (host, name, start time)
        /// are fixed.
        /// </summary>
        public const String LstSummaryMeeting = @"<bodyContent xsi:type=""java:com.webex.service.binding.meeting.LstsummaryMeeting""> <listControl><startFrom>{0}</startFrom><maximumNum>{1}</maximumNum><listMethod>OR</listMethod></listControl><order><orderBy>HOSTWEBEXID</orderBy><orderAD>ASC</orderAD><orderBy>CONFNAME</orderBy><orderAD>ASC</orderAD><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order></bodyContent>";

        /// <summary>
        /// {0} is the meeting key.
        /// </summary>
        public const String LstMeetingAttendee = @"<bodyContent
            xsi:type='java:com.webex.service.binding.attendee.LstMeetingAttendee'> <meetingKey>{0}</meetingKey>
        </bodyContent>";
        /// <summary>
        /// Same request as LstMeetingAttendee but with a fixed key and no placeholder, so it can be
        /// sent without formatting.
        /// </summary>
        public const String LstMeetingAttendee1 = @"<bodyContent
            xsi:type='java:com.webex.service.binding.attendee.LstMeetingAttendee'> <meetingKey>623137123</meetingKey>
        </bodyContent>";

        /// <summary>
        /// Only paging is parameterized; the start of the date scope is fixed in the template text.
        /// </summary>
        public const String LstSummaryEvent = @"<bodyContent xsi:type=""java:com.webex.service.binding.event.LstsummaryEvent""><listControl><startFrom>{0}</startFrom><maximumNum>{1}</maximumNum><listMethod>OR</listMethod></listControl><order><orderBy>HOSTWEBEXID</orderBy><orderAD>ASC</orderAD><orderBy>EVENTNAME</orderBy><orderAD>ASC</orderAD><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order><dateScope><startDateStart>03/10/2014 00:00:00</startDateStart></dateScope></bodyContent>";
        /// <summary>
        /// Takes no arguments: paging is fixed at the first 50 records, three service types are
        /// listed, and invited is set to true.
        /// </summary>
        public const String LstSummarySession = @"<bodyContent xsi:type=""java:com.webex.service.binding.ep.LstsummarySession""><listControl><startFrom>1</startFrom><maximumNum>50</maximumNum><listMethod>OR</listMethod></listControl><order><orderBy>HOSTWEBEXID</orderBy><orderAD>ASC</orderAD><orderBy>CONFNAME</orderBy><orderAD>ASC</orderAD><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order><serviceTypes><serviceType>EventCenter</serviceType><serviceType>MeetingCenter</serviceType><serviceType>TrainingCenter</serviceType></serviceTypes><invited>true</invited></bodyContent>";
        /// <summary>
        /// {0} is the meeting key.
        /// </summary>
        public const String GetMeeting = @"<bodyContent xsi:type=""java:com.webex.service.binding.meeting.GetMeeting""><meetingKey>{0}</meetingKey></bodyContent>";

        /// <summary>
        /// Static fields are evaluated once when the class is first used, so the end of this range
        /// stays at that moment for the life of the process. ToString uses the invariant culture,
        /// so the separators are slashes whatever the current culture.
        /// </summary>
        public static string[] RegistrationTimeRange = { (new DateTime(1973, 1, 1)).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) };
        /// <summary>
        /// Fixed strings in 12-hour form with AM/PM, unlike the 24-hour MM/dd/yyyy HH:mm:ss layout
        /// of RegistrationTimeRange and the collector.
        /// </summary>
        public static string[] StartTimeRange = { "11/15/2015 11:00:00 PM", "11/16/2015 11:00:00 PM" };

        /// <summary>
        /// Local-time DateTime values rather than strings, running from one year back to the moment
        /// of class initialization; callers must format them before using them in a template.
        /// </summary>
        public static DateTime[] RecordAccessTimeRange = { DateTime.Now.AddYears(-1), DateTime.Now };
    }
}
