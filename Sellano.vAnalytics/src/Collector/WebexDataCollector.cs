/*
 * Collects data from a WebEx site through its XML service: each command body is wrapped in a
 * request envelope, posted, and the reply is uploaded. Poll runs a fixed sequence: site settings
 * first, which also yield the meeting type IDs, then one request per meeting type, then the paged
 * user summary listing, then the API version. TestConnection checks credentials and reachability
 * with the version and site commands. Every request goes through GetApiResponse;
 * PersistentGetApiResponse adds retries, and ParseResponse turns the reply status into a document,
 * a null, or an exception. PollInPages drives list commands whose body keeps {0}/{1} placeholders
 * for start index and page size, and appends each page to a zip writer.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Takes Url, System, HttpIntf and UploadDocument from HttpUrlDataCollector. The fields below
    /// are shared by all calls on an instance, so the paging counter and the last request text
    /// reflect whichever call ran most recently.
    /// </summary>
    public class WebexDataCollector : HttpUrlDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Placeholders: {0} user name, {1} password, {2} site name, {3} command body. The envelope
        /// declares the xsi and serv prefixes, so command bodies can use xsi:type and
        /// serv:startFrom without declaring them.
        /// </summary>
        private const string RequestTemplate =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><serv:message xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:serv=\"http://www.webex.com/schemas/2002/06/service\" xsi:schemaLocation=\"http://www.webex.com/schemas/2002/06/service http://www.webex.com/schemas/2002/06/service/service.xsd\"><header><securityContext><webExID>{0}</webExID><password>{1}</password><siteName>{2}</siteName><partnerID>webexpartner</partnerID></securityContext></header><body>{3}</body></serv:message>";

        private const string GetApiVersionCommand =
            "<bodyContent xsi:type=\"java:com.webex.service.binding.ep.GetAPIVersion\"></bodyContent>";

        private const string GetSiteCommand =
            "<bodyContent xsi:type=\"java:com.webex.service.binding.site.GetSite\" /><!--returnSettings><eventCenter>true</eventCenter></returnSetting-->";

        /// <summary>
        /// Set once in the constructor from the base Url; every request is posted here.
        /// </summary>
        private readonly string _apiUrl;
        /// <summary>
        /// Filled by GetSiteData from the site reply and read by Poll right after it, so
        /// GetSiteData must run first.
        /// </summary>
        private List<string> _meetingTypeIds;
        /// <summary>
        /// Paging counter that PollInPages resets to zero on entry and lowers by each page's
        /// returned count; it decides the done flag.
        /// </summary>
        private int _remainingRecords;
        /// <summary>
        /// Extra attempts after the first. PersistentGetApiResponse makes _numApiRetries + 1 calls
        /// in total.
        /// </summary>
        private readonly int _numApiRetries;
        /// <summary>
        /// Masked copy of the last request, with the password replaced by asterisks. ParseResponse
        /// logs it beside a bad response, so the password stays out of the log.
        /// </summary>
        private string _lastRequestXml;

        #region Constructors

        /// <summary>
        /// Derives the endpoint from the system URL and reads the retry count from configuration,
        /// falling back to 3.
        /// </summary>
        internal WebexDataCollector(ViSystem system)
            : base(system)
        {
            // Configure API URL.
            _apiUrl = string.Format("{0}/WBXService/XMLService", Url.TrimEnd('/'));

            // A missing or non-numeric config value must not stop the collector from being built.
            // The error is logged and the default of 3 retries is used instead.
            try
            {
                _numApiRetries = Convert.ToInt32(Helper.GetConfigValue("van.webex.apiRetries", "3"));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unable to read / parse config key {0} for WebEx system {1} #{2}",
                    "van.webex.apiRetries", System.name, System.id);
                _numApiRetries = 3;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Runs the collection steps inside one try block. The first step that throws ends the run,
        /// but uploads already made stay in place and the method still returns true. GetSiteData
        /// comes first because it sets _meetingTypeIds, which the meeting type step needs. If the
        /// site has no meeting types, that step is skipped.
        /// </summary>
        public override bool Poll()
        {
            try
            {
                // Query Site Settings
                GetSiteData();

                // Query all meeting types.
                if (_meetingTypeIds.Count != 0)
                    GetMeetingTypeData(_meetingTypeIds);

                // Get users
                GetListSummaryUserData();

                // Query API version
                GetApiVersionData();
            }
            catch (Exception e)
            {
                Logger.Error(e, "API command failed for WebEx system {0} #{1}", System.name, System.id);
                // don't return false here, it's still valid to have collected some data.
            }
            return true;
        }

        /// <summary>
        /// Sends the version command without retries and then the site command. ParseResponse
        /// throws on a FAILURE status or any unknown status, so bad credentials or a bad site name
        /// lead to the catch block and a failed status.
        /// </summary>
        public override TestConnectionStatus TestConnection()
        {
            try
            {
                Logger.Trace("Poll API version information...");

                var response = GetApiResponse(GetApiVersionCommand);

                var apiVersionDoc = ParseResponse(response, GetApiVersionCommand);
                // After ParseResponse strips the namespace, the nodes are reachable by plain names
                // with no serv: prefix.
                var nav = apiVersionDoc.CreateNavigator().SelectSingleNode("/message/body/bodyContent");
                var apiVersion = XPathUtil.GetString(nav, "apiVersion");
                var release = XPathUtil.GetString(nav, "release");

                Logger.Debug("System supports API version: {0} & release: {1}", apiVersion + " " + release);

                Logger.Trace("Test connection by polling site information...");

                //test connection by running site query
                response = GetApiResponse(GetSiteCommand);

                // This parse is kept for its side effect: it throws if the site query did not
                // succeed. The parsed document itself is not used.
                var query = ParseResponse(response, GetSiteCommand);

                return new TestConnectionStatus(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Test WebEx connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                return new TestConnectionStatus(false, "Unable to connect to WebEx. Please confirm that the WebEx address and username and password are correct. In addition please make sure the WebEx user account has site admin view only privileges.\r\n\r\nPort requirements: TCP port 443 outbound from collector to WebEx Cloud");
            }
        }

        /// <summary>
        /// Retries only when an exception is thrown. A null from ParseResponse (an empty reply or
        /// no records found) counts as an answer and is returned at once. With 3 retries the calls
        /// go 3→2→1→0: four attempts in all, each failure after the first waits one second, and the
        /// fourth failure is rethrown with its original stack.
        /// </summary>
        private XmlDocument PersistentGetApiResponse(string apiCommand)
        {
            var tryNum = _numApiRetries;

            while (true)
            {
                try
                {
                    return ParseResponse(GetApiResponse(apiCommand), apiCommand);
                }
                catch (Exception ex)
                {
                    if (tryNum <= 0)
                    {
                        Logger.Debug("Out of retries. Rethrowing...");
                        throw; // Out of tries, rethrow!
                    }

                    --tryNum;

                    Logger.Warn(ex, "API call failed. Trying again. Number of retries left: {0}", tryNum);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Builds the full envelope and posts it. It returns the raw reply text and does not check
        /// its status; callers that need a status check pass the text to ParseResponse.
        /// </summary>
        private string GetApiResponse(string apiCommand)
        {
            // According to documentation, WebX service API can be obtained from the URL subdomain, so strip this sine it's redundant.
            string siteName = System.host;
            // The site name is the first label of the host. For example, "abc.example.com" becomes
            // "abc". A host with no dot, or one that starts with a dot (index 0), is used whole.
            int firstIndex = siteName.IndexOf('.');
            if (firstIndex > 0)
                siteName = siteName.Substring(0, firstIndex);

            // Escape special chars in user name and password.
            var escapedUsername = XmlStringUtil.EscapeSpecialCharacters(System.username);
            var escapedPassword = XmlStringUtil.EscapeSpecialCharacters(System.password);

            var xmlRequest = string.Format(RequestTemplate, escapedUsername, escapedPassword, siteName, apiCommand);
            // A second copy of the same envelope with the password masked, used only for trace
            // logging and for _lastRequestXml.
            var loggedRequest = string.Format(RequestTemplate, escapedUsername, "********", siteName, apiCommand);

            Logger.Trace("Submit request: {0}", loggedRequest);
            _lastRequestXml = loggedRequest;

            return HttpIntf.Post(_apiUrl, xmlRequest);
        }

        /// <summary>
        /// Maps the reply to one of three results. A SUCCESS status gives the namespace-free
        /// document. An empty reply, or a FAILURE whose reason contains "no record found", gives
        /// null. Any other outcome throws. Callers and PollInPages treat null as "nothing to read",
        /// so the two null cases must stay distinct from errors.
        /// </summary>
        protected XmlDocument ParseResponse(string responseXml, string apiCommand)
        {
            // An empty reply counts as "no data" for every command except the user summary
            // listing. For that listing, an empty reply falls through to the throw below, so
            // PersistentGetApiResponse retries it.
            if (string.IsNullOrEmpty(responseXml) && !apiCommand.Contains("LstsummaryUser"))
            {
                Logger.Debug("Could not parse the response. Null or empty response received for an API query : {0}.", apiCommand);
                return null;
            }

            if (string.IsNullOrEmpty(responseXml))
                throw new Exception("Null or empty XML response.");

            try
            {
                // Remove namespace and rename to meet XML to parent object naming conventions.
                var responseDoc = XmlStringUtil.LoadAndRemoveNamespace(responseXml);
                var nav = responseDoc.CreateNavigator();
                // The status is read from the header. Its value decides which branch below runs.
                var status = XPathUtil.GetString(nav, "message/header/response/result");

                // Check status. If it's not success we should communicate with a valid error.
                if (status.Equals("SUCCESS"))
                    return responseDoc;

                // A FAILURE with both a reason and a sub-error reason is reported with the
                // sub-error id and reason. Otherwise the top-level exception id and reason are
                // used.
                if (status.Equals("FAILURE"))
                {
                    var exceptionId = XPathUtil.GetString(nav, "message/header/response/exceptionID");
                    var reason = XPathUtil.GetString(nav, "message/header/response/reason");
                    var subReason = XPathUtil.GetString(nav, "message/header/response/subErrors/subError/reason");
                    var subExceptionId = XPathUtil.GetString(nav, "message/header/response/subErrors/subError/exceptionID");
                    // Special case when the only reason for the error is no matching records. Do not treat this as an error, just return null.
                    if (!string.IsNullOrEmpty(reason) && reason.Contains("no record found"))
                    {
                        Logger.Debug("API call responded with 'no record found'. Response : {0}", responseXml);
                        return null;
                    }
                    // The "no record found" check above runs first, so an empty result is never
                    // reported as an error even when sub-errors are present.
                    if (!string.IsNullOrEmpty(reason) && !string.IsNullOrEmpty(subReason))
                        throw new Exception("API call responded with an error: " + subExceptionId + " " + subReason);
                    throw new Exception("API call failed with an exception Id:" + exceptionId + " and reason: " + reason);
                }

                // Any status other than SUCCESS or FAILURE, including an empty one, is treated as
                // an error.
                throw new Exception("Unknown query result status: " + status);
            }
            catch
            {
                // Covers the exceptions thrown above as well as XML load failures. The raw reply
                // and the masked request are logged before the exception is rethrown unchanged.
                Logger.Debug("Error in API response: {0}\nRequest XML: {1}", responseXml, _lastRequestXml);
                throw;
            }
        }

        /// <summary>
        /// Pages through every record: passing int.MaxValue as the batch size makes PollInPages
        /// narrow the limit to the reported total. The done flag is discarded.
        /// </summary>
        protected XmlDocument PollAllInPages(ZipDocumentWriter writer, string cmd, int pageSize)
        {
            bool done;
            return PollInPages(writer, cmd, int.MaxValue, pageSize, out done);
        }

        /// <summary>
        /// The cmd string must contain {0} for the start index and {1} for the page size. Every
        /// successful page's document element is appended to writer. The method returns the last
        /// page's document, or null when the run ends on an empty page. done is true once the
        /// remaining-record count reaches zero or below, or when an empty page ends the run.
        /// </summary>
        protected XmlDocument PollInPages(ZipDocumentWriter writer, string cmd, int batchSize, int pageSize, out bool done)
        {
            var totalWrote = 0;
            var startingPageWith = 0;
            _remainingRecords = 0;
            var batchIndex = 0;
            var total = 0;

            // if batch size is set to int.MaxValue, i.e. collect everything, allow to have a different
            // default size, but don't allow user changing the default page size. 
            var defaultBatchSize = int.Parse(Helper.GetConfigValue("van.webex.query.batchSize", "1000"));

            XmlDocument responseDoc = null;

            while (true)
            {
                Logger.Trace("Fetch next {0} records starting from an index: {1}", pageSize, startingPageWith);

                // For example, with pageSize 50 the first request asks for 50 records starting at
                // index 0.
                var pageCommand = string.Format(cmd, startingPageWith, pageSize);

                responseDoc = PersistentGetApiResponse(pageCommand);

                // batchIndex counts requested slots, not records received. It is used only to
                // bound how far empty pages are skipped.
                batchIndex += pageSize;

                // Empty page on a history-style command: keep stepping forward by pageSize until
                // batchIndex reaches batchSize. For example, with batch 1000 and page 100, up to
                // 10 empty pages are skipped before the run gives up and returns null.
                if (responseDoc == null && !pageCommand.Contains("LstsummaryUser"))
                {
                    if (batchSize.Equals(int.MaxValue))
                        batchSize = defaultBatchSize;

                    Logger.Debug("No data found for a paging range : {0}-{1}. Continue with next page poll, until the batch size of {2} is reached."
                        , startingPageWith, batchIndex, batchSize);

                    if (batchSize > batchIndex)
                    {
                        startingPageWith += pageSize;
                        continue;
                    }

                    done = true;
                    return null;
                }

                // A "no record found" reply to the user listing ends the listing.
                if (responseDoc == null)
                {
                    done = true;
                    return null;
                }

                var matchingRecords =
                    responseDoc.CreateNavigator().SelectSingleNode("/message/body/bodyContent/matchingRecords");
                // The reply reports how many records it holds, the index it started at and the
                // overall total. Convert.ToInt32 turns a null string into 0.
                var returned = Convert.ToInt32(XPathUtil.GetString(matchingRecords, "returned"));
                var startFrom = Convert.ToInt32(XPathUtil.GetString(matchingRecords, "startFrom"));
                total = Convert.ToInt32(XPathUtil.GetString(matchingRecords, "total"));

                Logger.Trace("Retrieved {0} records out of {1} starting from {2}", returned, total, startFrom);

                var originalBatchSize = total;

                // Add responses to the writer.
                writer.Append(responseDoc.DocumentElement);

                totalWrote += returned;

                // On the first page the counter starts as total - returned; after that, each page
                // subtracts its own count. Example: total 120 with pages of 50, 50 and 20 gives
                // 70, then 20, then 0.
                _remainingRecords = _remainingRecords == 0 ? total - returned : _remainingRecords - returned;
                // The next request starts where this reply ended, based on the reported startFrom
                // and not on the value that was asked for. Example: startFrom 1 with 50 returned
                // gives 51 next.
                startingPageWith = returned + startFrom;

                // Since originalBatchSize equals total, any batch size other than the configured
                // default is replaced by the total. This lets an unlimited batch finish after
                // every record is read, while a batch equal to the default stays as a fixed cap.
                if (batchSize != defaultBatchSize)
                {
                    if (batchSize.Equals(int.MaxValue) || batchSize != originalBatchSize)
                        batchSize = total; // Limit to the total so polling stops once everything is fetched.
                }

                // Example with total 120, pages of 50 and replies starting at 1: the start index
                // moves 51 → 101 → 121, and the loop stops because 121 > 120. With a fixed cap of
                // 1000 and total 5000, the loop stops once 1000 records are written, leaving done
                // false.
                if (startingPageWith > total || totalWrote >= batchSize)
                    break;
            }

            if (_remainingRecords <= 0)
                done = true;
            else
            {
                Logger.Trace("Fetched {0} out of {1}. Remaining records to fetch: {2}", totalWrote, total, _remainingRecords);
                done = false;
            }
            return responseDoc;
        }

        /// <summary>
        /// Uploads the raw version reply text as-is, without ParseResponse or retries.
        /// </summary>
        private void GetApiVersionData()
        {
            var response = GetApiResponse(GetApiVersionCommand);
            UploadDocument(string.Format("{0}:version", System.name), null, response);
        }

        /// <summary>
        /// The reply must be a SUCCESS document. A null from ParseResponse would fail at
        /// CreateNavigator, and that error ends Poll.
        /// </summary>
        private void GetSiteData()
        {
            Logger.Debug("Polling site information...");

            var response = PersistentGetApiResponse(GetSiteCommand);

            var writer = new ZipDocumentWriter("SiteInformation");
            // Collects every meetingTypeID child under the site's meeting type metadata. Poll
            // feeds this list to GetMeetingTypeData.
            _meetingTypeIds = XPathUtil.GetChildNodeValues(response.CreateNavigator(),
                "/message/body/bodyContent/siteInstance/metaData/meetingTypes", "meetingTypeID");
            writer.Append(response.DocumentElement);
            // The writer is appended to once and closed, and its closed output is what gets
            // uploaded.
            var siteAndMeeting = writer.Close();

            UploadDocument(string.Format("{0}:GetSite", System.name), null, siteAndMeeting);
            Logger.Debug("Site information uploaded.");
        }

        /// <summary>
        /// Makes one retried GetMeetingType request per ID, gathers all replies in a single
        /// "MeetingTypes" writer, and uploads them as one document once every ID is fetched.
        /// </summary>
        private void GetMeetingTypeData(IEnumerable<string> typeIds)
        {
            Logger.Debug("Polling meetingTypes...");
            var writer = new ZipDocumentWriter("MeetingTypes");
            foreach (var typeId in typeIds)
            {
                var command = string.Format("<bodyContent xsi:type=\"java:com.webex.service.binding.meetingtype.GetMeetingType\"><meetingTypeID>{0}</meetingTypeID></bodyContent>", typeId);

                var responseDoc = PersistentGetApiResponse(command);

                writer.Append(responseDoc.DocumentElement);
            }
            var currentMeetingType = writer.Close();
            UploadDocument(string.Format("{0}:GetMeetingType", System.name), null, currentMeetingType);
            Logger.Debug("MeetingTypes information uploaded.");
        }

        private void GetListSummaryUserData()
        {
            Logger.Debug("Polling ListSummaryUser ...");
            // Page size comes from configuration with a default of 50. A non-numeric value makes
            // int.Parse throw.
            var pageSize = int.Parse(Helper.GetConfigValue("van.webex.user.query.pageSize", "50"));
            var writer = new ZipDocumentWriter("UserSummary");
            // start from {0} to account for batch size polling
            var listSummaryUserCmd = string.Format("<bodyContent xsi:type=\"java:com.webex.service.binding.user.LstsummaryUser\"><listControl><serv:startFrom>{0}</serv:startFrom><serv:maximumNum>{1}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl><order><orderBy>UID</orderBy><orderAD>ASC</orderAD></order><dataScope><regDateStart>{2}</regDateStart><regDateEnd>{3}</regDateEnd></dataScope></bodyContent>",
                "{0}", "{1}", WebexCommands.RegistrationTimeRange[0], WebexCommands.RegistrationTimeRange[1]);
            // The returned document is not needed here; every page is already in the writer.
            PollAllInPages(writer, listSummaryUserCmd, pageSize);
            var allUsers = writer.Close();
            UploadDocument(string.Format("{0}:ListSummaryUser", System.name), null, allUsers);
            Logger.Debug("ListSummaryUser completed.");
        }

        /// <summary>
        /// Makes one retried GetUser request per ID and uploads all replies together. The writer is
        /// closed before upload and disposed when the using block ends.
        /// </summary>
        private void GetUser(IEnumerable<string> userIds)
        {
            Logger.Debug("Polling each user information...");

            using (var writer = new ZipDocumentWriter("UserDetail"))
            {
                foreach (var userId in userIds)
                {
                    var command = string.Format("<bodyContent xsi:type=\"java:com.webex.service.binding.user.GetUser\"><webExId>{0}</webExId></bodyContent>", userId);
                    var responseDoc = PersistentGetApiResponse(command);
                    writer.Append(responseDoc.DocumentElement);
                }

                var allUsers = writer.Close();
                UploadDocument(string.Format("{0}:GetUser", System.name), null, allUsers);
                Logger.Debug("User information uploaded.");
            }
        }

        // Not yet supported fully.
        public string ListMeetingUsageHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];
            var endTime = WebexCommands.StartTimeRange[1];

            // The time range is joined in by concatenation, so the {0}/{1} in listControl stay for
            // PollInPages to fill.
            var request =
                @"<bodyContent xsi:type='java:com.webex.service.binding.history.LstmeetingusageHistory'>
            <endTimeScope><sessionEndTimeStart>" +
                beginTime + "</sessionEndTimeStart><sessionEndTimeEnd>" + endTime +
                @"</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{0}</serv:startFrom><serv:maximumNum>{1}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><!--orderBy>CONFNAME</orderBy--><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
            <inclAudioOnly>TRUE</inclAudioOnly>
            </bodyContent>";
            Console.WriteLine("Query for meetings between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("MeetingUsage");
            // Batch and page size are both 1000, so when the configured default is also 1000 the
            // run reads at most one full page.
            var response = PollInPages(writer, request, 1000, 1000, out done);

            if (response != null)
            foreach (var node in response.ChildNodes)
            {
                XmlStringUtil.CleanupXml(node.ToString());
            }

            return "";
        }

        public string ListMeetingattendeeHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];
            var endTime = WebexCommands.StartTimeRange[1];

            // Two-stage formatting: the times fill {0} and {1}, while {2} and {3} receive the
            // literal text "{0}" and "{1}". The result keeps paging placeholders for PollInPages.
            // Example: "…{2}…{3}" becomes "…{0}…{1}".
            var command =
                string.Format(@"<bodyContent xsi:type='java:com.webex.service.binding.history.LstmeetingattendeeHistory'>
              <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
              <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
              <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
              <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
              <inclAudioOnly>TRUE</inclAudioOnly>
            </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for attendees between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("MeetingAttendee");
            // Pages of 100 with a batch of 1000 read up to ten pages when the configured default
            // batch size is 1000.
            PollInPages(writer, command, 1000, 100, out done);
            return "";
        }

        public string ListEventSessionHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];

            var endTime = WebexCommands.StartTimeRange[1];

            var command =
                string.Format(@"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsteventsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum><listMethod>AND</listMethod></listControl>
            <order>
                <!--orderBy>CONFNAME</orderBy><orderAD>ASC</orderAD>
                <orderBy>CONFID</orderBy><orderAD>ASC</orderAD-->
                <orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for meetings between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("EventSession");
            var response = PollInPages(writer, command, 1000, 1000, out done);
            // Returns the XML of the last page fetched, or an empty string when paging ended on an
            // empty page.
            return response == null ? "" : response.OuterXml;
        }

        public string ListEventAttendeeHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];

            var endTime = WebexCommands.StartTimeRange[1];

            var command =
                string.Format(@"<bodyContent xsi:type=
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
        </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for attendees between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("EventAttendee");
            PollInPages(writer, command, 1000, 100, out done);
            return "";
        }

        public string ListSupportSessionHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];

            var endTime = WebexCommands.StartTimeRange[1];

            // This listing orders by SESSIONSTARTTIME, unlike the other history queries, which use
            // STARTTIME.
            var command =
                string.Format(@"<bodyContent xsi:type='java:com.webex.service.binding.history.LstsupportsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><orderBy>SESSIONSTARTTIME</orderBy><orderAD>ASC</orderAD></order>
        </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for meetings between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("SupportSession");
            PollInPages(writer, command, 1000, 1000, out done);
            return "";
        }

        public string ListSupportAttendeeHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];

            var endTime = WebexCommands.StartTimeRange[1];

            var command =
                string.Format(@"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LstsupportattendeeHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
        </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for attendees between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("SupportAttendee");
            PollInPages(writer, command, 1000, 100, out done);
            return "";
        }

        public string ListTrainingSessionHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];

            var endTime = WebexCommands.StartTimeRange[1];

            var command =
                string.Format(@"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsttrainingsessionHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod>
            </listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for meetings between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("TrainingSession");
            PollInPages(writer, command, 1000, 1000, out done);
            return "";
        }

        public string ListTrainingAttendeeHistory()
        {
            bool done;
            var beginTime = WebexCommands.StartTimeRange[0];

            var endTime = WebexCommands.StartTimeRange[1];

            var command =
                string.Format(@"<bodyContent xsi:type=
            'java:com.webex.service.binding.history.LsttrainingattendeeHistory'>
            <!--startTimeScope><sessionStartTimeStart>{0}</sessionStartTimeStart><sessionStartTimeEnd>{1}</sessionStartTimeEnd></startTimeScope-->
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod>
            </listControl>
            <order><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD>
            </order>
        </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for attendees between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("TrainingAttendee");
            PollInPages(writer, command, 1000, 100, out done);
            return "";
        }

        /// <summary>
        /// Uses the record access time range as creation time bounds and pages in steps of 100
        /// until the reported total is reached. The pages stay in a writer that is never uploaded
        /// here.
        /// </summary>
        public string ListRecording()
        {
            var start = WebexCommands.RecordAccessTimeRange[0];
            var end = WebexCommands.RecordAccessTimeRange[1];
            var command =
                string.Format(
                    "<bodyContent xsi:type=\"java:com.webex.service.binding.ep.LstRecording\"><createTimeScope><createTimeStart>{0}</createTimeStart><createTimeEnd>{1}</createTimeEnd></createTimeScope><listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum></listControl><returnSessionDetails>true</returnSessionDetails></bodyContent>",
                    start, end, "{0}", "{1}");
            Console.WriteLine("Query for records between: " + start + " and " + end);
            var writer = new ZipDocumentWriter("Recordings");
            PollAllInPages(writer, command, 100);
            return "";
        }

        public string ListRecordAccessHistory()
        {
            bool done;
            var start = WebexCommands.RecordAccessTimeRange[0];

            var end = WebexCommands.RecordAccessTimeRange[1];

            // Uses the same placeholder scheme as the other history queries, ordered by RECORDID,
            // with up to ten pages of 100.
            var command =
                string.Format(@"<bodyContent xsi:type='java:com.webex.service.binding.history.LstrecordaccessHistory'>
                <creationTimeScope><creationTimeStart>{0}</creationTimeStart><creationTimeEnd>{1}</creationTimeEnd></creationTimeScope>
                <listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum></listControl>
                <order><orderBy>RECORDID</orderBy><orderAD>ASC</orderAD></order>
            </bodyContent>", start, end, "{0}", "{1}");
            Console.WriteLine("Query for records between: " + start + " and " + end);
            var writer = new ZipDocumentWriter("Recordings");
            PollInPages(writer, command, 1000, 100, out done);
            return "";
        }

        /// <summary>
        /// Walks forward in 90-day windows through recursion. Each call queries one window into its
        /// own writer. If the window has ended (endTime is not after now) and returned data, the
        /// method calls itself with the next 90 days starting at endTime. The chain stops at the
        /// first window that reaches past the current time or ends on an empty page.
        /// </summary>
        public string ListMeetingUsageHistoryByInterval(DateTime beginTime, DateTime endTime)
        {
            bool done;
            // The DateTime values fill {0}/{1} through their default string form, and {2}/{3}
            // become the paging placeholders.
            var request = string.Format(@"<bodyContent xsi:type='java:com.webex.service.binding.history.LstmeetingusageHistory'>
            <endTimeScope><sessionEndTimeStart>{0}</sessionEndTimeStart><sessionEndTimeEnd>{1}</sessionEndTimeEnd></endTimeScope>
            <listControl><serv:startFrom>{2}</serv:startFrom><serv:maximumNum>{3}</serv:maximumNum><serv:listMethod>AND</serv:listMethod></listControl>
            <order><!--orderBy>CONFNAME</orderBy--><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order>
            <inclAudioOnly>TRUE</inclAudioOnly>
            </bodyContent>", beginTime, endTime, "{0}", "{1}");
            Console.WriteLine("Query for meetings between: " + beginTime + " and " + endTime);
            var writer = new ZipDocumentWriter("MeetingUsage");

            var response = PollInPages(writer, request, 1000, 100, out done);
            if (endTime <= DateTime.Now)
                if (response != null)
                {
                    ListMeetingUsageHistoryByInterval(endTime, endTime.AddDays(90));
                }
            return "";
        }

        public string ListSummaryMeetings()
        {
            bool done;
            var exportAllData = 0;

            var range = 1000;

            // Only the {2}/{3} slots in this template are used: they become the paging
            // placeholders. The listing is ordered by host, conference name and start time.
            var command = string.Format("<bodyContent xsi:type=\"java:com.webex.service.binding.meeting.LstsummaryMeeting\"> <listControl><startFrom>{2}</startFrom><maximumNum>{3}</maximumNum><listMethod>OR</listMethod></listControl><order><orderBy>HOSTWEBEXID</orderBy><orderAD>ASC</orderAD><orderBy>CONFNAME</orderBy><orderAD>ASC</orderAD><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order></bodyContent>",
                exportAllData, range, "{0}", "{1}");

            var writer = new ZipDocumentWriter("SummaryMeetings");
            PollInPages(writer, command, 1000, 100, out done);

            // Closing the writer yields zipped output. It is unzipped and decoded as UTF-8 so the
            // collected pages can be queried again.
            var response = writer.Close();
            var xmlResponse = Encoding.UTF8.GetString(ZipUtil.UnZip(response));
            var nav = XPathUtil.Load(xmlResponse);
            // The path starts at SummaryMeetings, the name the writer was created with, and then
            // descends into each appended reply.
            var meetingKeylist = XPathUtil.GetChildNodeValues(nav, "SummaryMeetings/message/body/bodyContent/meeting", "meetingKey");
            // Takes the meetingKey of the last meeting in document order. The list must have at
            // least one entry for this index to be valid.
            var meetingKeyVal = meetingKeylist[meetingKeylist.Count - 1];

            ListMeetingAttendee(meetingKeyVal);
            return "";
        }

        /// <summary>
        /// Sends a single attendee request for the given meeting key and returns the raw reply
        /// text, without paging or a status check.
        /// </summary>
        public string ListMeetingAttendee(string meetingKey)
        {
            const string request =
                "<bodyContent\r\n            xsi:type='java:com.webex.service.binding.attendee.LstMeetingAttendee'> <meetingKey>{0}</meetingKey>\r\n        </bodyContent>";
            var command = string.Format(request, meetingKey, "{0}");

            var responseRawXML = GetApiResponse(command);
            return responseRawXML;
        }

        /// <summary>
        /// Sends the same attendee request with a fixed key written into the body and returns the
        /// raw reply text.
        /// </summary>
        public string ListMeetingAttendee()
        {
            const string request =
                "<bodyContent\r\n            xsi:type='java:com.webex.service.binding.attendee.LstMeetingAttendee'> <meetingKey>623137123</meetingKey>\r\n        </bodyContent>";


            var responseRawXML = GetApiResponse(request);
            return responseRawXML;
        }

        //ListAllSession
        public string ListOpenSessions()
        {
            // Asks for open sessions across four service types in one request and returns the raw
            // reply text.
            const string request =
                @"<bodyContent xsi:type=""java:com.webex.service.binding.ep.LstOpenSession""><serviceType>EventCenter</serviceType><serviceType>MeetingCenter</serviceType><serviceType>TrainingCenter</serviceType><serviceType>SupportCenter</serviceType></bodyContent>";

            var responseRawXML = GetApiResponse(request);
            return responseRawXML;
        }

        //ListSummaryEvents
        public string ListSummaryEvent()
        {
            const string request =
                "<bodyContent xsi:type=\"java:com.webex.service.binding.event.LstsummaryEvent\"><listControl><startFrom>{0}</startFrom><maximumNum>{1}</maximumNum><listMethod>OR</listMethod></listControl><order><orderBy>HOSTWEBEXID</orderBy><orderAD>ASC</orderAD><orderBy>EVENTNAME</orderBy><orderAD>ASC</orderAD><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order><dateScope><startDateStart>03/10/2014 00:00:00</startDateStart></dateScope></bodyContent>";

            // Fills the placeholders once with start 0 and maximum 50, so only a single page is
            // requested and its raw text returned.
            var command = string.Format(request, "0", "50");

            var responseRawXML = GetApiResponse(command);
            return responseRawXML;
        }


        //ListAllSessions
        public string ListSummarySession()
        {
            // A single fixed request with start 1 and maximum 50. It returns the raw reply text,
            // without paging or a status check.
            const string request =
                @"<bodyContent xsi:type=""java:com.webex.service.binding.ep.LstsummarySession""><listControl><startFrom>1</startFrom><maximumNum>50</maximumNum><listMethod>OR</listMethod></listControl><order><orderBy>HOSTWEBEXID</orderBy><orderAD>ASC</orderAD><orderBy>CONFNAME</orderBy><orderAD>ASC</orderAD><orderBy>STARTTIME</orderBy><orderAD>ASC</orderAD></order><serviceTypes><serviceType>EventCenter</serviceType><serviceType>MeetingCenter</serviceType><serviceType>TrainingCenter</serviceType></serviceTypes><invited>true</invited></bodyContent>";

            var responseRawXML = GetApiResponse(request);
            return responseRawXML;
        }

        public string GetMeeting()
        {
            // The meeting key is fixed. The reply is returned as raw text, without ParseResponse.
            var meetingKey = "629779638";

            var command = string.Format(
                @"<bodyContent xsi:type=""java:com.webex.service.binding.meeting.GetMeeting""><meetingKey>{0}</meetingKey></bodyContent>",
                meetingKey);
            var responseRawXML = GetApiResponse(command);
            return responseRawXML;
        }

        #endregion
    }

}
