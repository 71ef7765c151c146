/*
 * Speaks the management console's HTTP protocol. Each public method builds a form or XML
 * MessageBatch body and posts it through CallApi. Success is reported as a bool, the reply is kept
 * in LastResponse and any failure is kept in LastException. Login must come first, because its
 * reply becomes ServerId, which every later request carries in its query string. Two counters
 * number the batches and the requests inside them.
 */
using System;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.RealTime
{
    public class DmaConnector : IDisposable
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        readonly string _dmaServer;
        readonly string _userId;
        readonly string _password;
        readonly PolycomHttpInterface _httpIntf;
        /// <summary>
        /// Advanced once per Request element sent. BeginConfigEditSession sends two requests and so
        /// advances it by two.
        /// </summary>
        int _requestIdCount = 1;
        /// <summary>
        /// Advanced once per MessageBatch, including the empty one from SendBlankMessage. Login and
        /// the logouts don't use it.
        /// </summary>
        int _sequenceCount = 1;

        public DmaConnector(string dmaServer, string user, string password)
        {
            _dmaServer = dmaServer;
            _userId = user;
            _password = password;
            _httpIntf = new PolycomHttpInterface();
            ServerId = "";
            LastResponse = "";
        }

        /// <summary>
        /// Holds the raw Login reply; empty before login and null after Dispose.
        /// </summary>
        public string ServerId { get; private set; }

        /// <summary>
        /// Overwritten by every CallApi, even when validation then rejects the reply.
        /// </summary>
        public string LastResponse { get; private set; }

        /// <summary>
        /// Set on each failure but not cleared on success, so it only describes the call that just
        /// returned false.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// Posts body to "{server}/console-service/{method}", where method may carry its own query
        /// string. Type "xml" sends application/xml; any other value sends form encoding. Any
        /// exception, including those thrown by ValidateLastResponse, is caught and logged, and the
        /// call returns false.
        /// </summary>
        private bool CallApi(string method, string body, string type = "xml")
        {
            try
            {
                var fullUrl = string.Format("{0}/console-service/{1}", _dmaServer, method);
                _httpIntf.ContentType = type == "xml" ? "application/xml" : "application/x-www-form-urlencoded";

                LastResponse = _httpIntf.Post(fullUrl, body);
                ValidateLastResponse();
            }
            catch (System.Net.WebException ex)
            {
                LastException = ex;
                // For a WebException the server's Response object is logged as well.
                Logger.Error(ex, "###Method: {0} ###CallAPI Web Exception: {1}", method, ex.Response);
                // The body is logged through StringUtil.CensorValue with a pattern matching
                // "password=" and the run of non-space characters after it, which covers the Login
                // form body.
                Logger.Error("###Body: {0}", StringUtil.CensorValue(body, @"(password=)(\S*)(\s*)"));
                return false;
            }
            catch (Exception ex)
            {
                LastException = ex;
                Logger.Error(ex, "###CallAPI Exception for method: {0}", method);
                Logger.Error("###Body: {0}", StringUtil.CensorValue(body, @"(password=)(\S*)(\s*)"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a reply that transport accepted but that signals failure into an exception, which
        /// CallApi reports as false.
        /// </summary>
        private void ValidateLastResponse()
        {
            if (string.IsNullOrWhiteSpace(LastResponse))
            {
                throw new Exception("Response is blank");
            }

            // A reply starting with CLOSED is thrown with its whole text as the message, which
            // DmaAdapter.GetSummaryData compares to "CLOSED INVALID_SESSION". An <Exception
            // element counts as failure unless it carries the CI_NAMING_EXCEPTION error code,
            // which passes as success.
            if (LastResponse.StartsWith("CLOSED") || 
                (LastResponse.Contains("<Exception") && !LastResponse.Contains("<ProximoErrorCode>CI_NAMING_EXCEPTION</ProximoErrorCode>")))
            {
                throw new Exception(LastResponse);
            }
        }

        /// <summary>
        /// Form-posts the credentials, which DmaAdapter has already URL-encoded. On success the
        /// whole reply body becomes ServerId. Neither counter changes.
        /// </summary>
        public bool Login()
        {
            var body = "username=" + _userId +
                       @"&previousFailures=0&maxFailures=3&clientId=flexClient&language=en%5Fus&password=" + _password;

            var result = CallApi("CreateConnection", body, "form");
            if (result)
            {
                ServerId = LastResponse;
            }

            return result;
        }

        /// <summary>
        /// Sends an empty batch that only consumes a sequence number; DmaAdapter places one between
        /// session steps.
        /// </summary>
        public bool SendBlankMessage()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount + "\"/>";
            _sequenceCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// One invokeCommand request for getLoggedInUser with an empty argument array.
        /// </summary>
        public bool GetLoggedInUser()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount + "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">getLoggedInUser</Atom></Argument>" +
                       "<Argument><Array/></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// One registerForAlerts request with handler id 0.
        /// </summary>
        public bool RegisterForAlerts()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount + "\" commandId=\"registerForAlerts\"><Argument>" +
                       "<Atom type=\"AsyncHandlerId\">0</Atom></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// Sends two requests in one batch, beginConfigEditSession and
        /// getSuperclusterStateOfHealth, numbered N and N+1. requestId therefore advances twice
        /// while seq advances once: starting from requestId 3, the batch uses 3 and 4 and the next
        /// request uses 5.
        /// </summary>
        public bool BeginConfigEditSession()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount +
                       "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">beginConfigEditSession</Atom></Argument>" +
                       "<Argument><Array/></Argument></Request></Message><Message><Request requestId=\"" + (_requestIdCount + 1) +
                       "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">getSuperclusterStateOfHealth</Atom></Argument>" +
                       "<Argument><Array><Element>" +
                       "<Enum className=\"com.polycom.proximo.shared.admin.ConsoleActivityDirective\" value=\"IDLE_CONSOLE_REQUEST\"/>" +
                       "</Element></Array></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// Requests getCdrServiceConfig; DmaAdapter reads the license and call statistics fields
        /// from this reply.
        /// </summary>
        public bool GetCdrServiceConfig()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount + "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">getCdrServiceConfig</Atom></Argument>" +
                       "<Argument><Array/></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// Requests getRequestedDashboardView with the idle-console directive, a null element and
        /// two boolean flags.
        /// </summary>
        public bool GetRequestedDashboardView()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount + "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">getRequestedDashboardView</Atom></Argument>" +
                       "<Argument><Array><Element>" +
                       "<Enum className=\"com.polycom.proximo.shared.admin.ConsoleActivityDirective\" value=\"IDLE_CONSOLE_REQUEST\"/>" +
                       "</Element><Element><Null/></Element><Element><Atom type=\"Boolean\">false</Atom></Element>" +
                       "<Element><Atom type=\"Boolean\">true</Atom></Element></Array></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// Requests getDynamicSearchOptions with a single null argument.
        /// </summary>
        public bool GetDynamicSearchOptions()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount + "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">getDynamicSearchOptions</Atom></Argument>" +
                       "<Argument><Array><Element><Null/></Element></Array></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// Requests getFilteredActiveCalls with an empty PINNED filter, sorted by START_TIME
        /// descending. DmaAdapter parses the ActiveCall records from the reply.
        /// </summary>
        public bool GetActiveCalls()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount + "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">getFilteredActiveCalls</Atom></Argument>" +
                       "<Argument><Array><Element><Null/></Element><Element><Map><Entry><Key><Atom type=\"String\">" +
                       "PINNED</Atom></Key><Value><List/></Value></Entry></Map></Element><Element>" +
                       "<Record recordType=\"CriterionSortData\" applicationId=\"ProxiasSystem:1.0\">" +
                       "<Field name=\"criterionName\"><Enum className=\"com.polycom.proximo.shared.dto.CriterionName\" value=\"START_TIME\"/>" +
                       "</Field><Field name=\"direction\"><Enum className=\"com.polycom.proximo.shared.dto.CriterionSortDirection\"" +
                       " value=\"DESCENDING\"/></Field></Record></Element></Array></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// Closes the session with serverId and clientId in a form body.
        /// </summary>
        public bool Logout1()
        {
            var body = "serverId=" + ServerId + @"&clientId=flexClient";

            return CallApi("CloseConnection", body, "form");
        }

        /// <summary>
        /// Closes it again with the same ids in the query string and an empty form body.
        /// </summary>
        public bool Logout2()
        {
            var method = "CloseConnection?serverId=" + ServerId + @"&clientId=flexClient";
            return CallApi(method, "", "form");
        }

        /// <summary>
        /// Requests getDeviceSummaryList filtered to STATUS Active and sorted by DEVICE_NAME
        /// ascending. DmaAdapter parses the DeviceSummary records from the reply.
        /// </summary>
        public bool GetDeviceSummaryList()
        {
            var method = "ExchangeMessages?clientId=flexClient&serverId=" + ServerId;
            var body = "<?xml version='1.0' encoding='UTF-8'?><MessageBatch seq=\"" + _sequenceCount +
                       "\"><Message><Request requestId=\"" + _requestIdCount + "\" commandId=\"invokeCommand\"><Argument>" +
                       "<Atom type=\"ApplicationId\">ProxiasSystem:1.0</Atom></Argument><Argument>" +
                       "<Atom type=\"String\">getDeviceSummaryList</Atom></Argument><Argument><Array><Element><Null/></Element>" +
                       "<Element><Map><Entry><Key><Atom type=\"String\">STATUS</Atom></Key><Value><List><Item><Atom type=" +
                       "\"String\">Active</Atom></Item></List></Value></Entry></Map></Element><Element><Record recordType=" +
                       "\"CriterionSortData\" applicationId=\"ProxiasSystem:1.0\"><Field name=\"criterionName\"><Enum className=" +
                       "\"com.polycom.proximo.shared.dto.CriterionName\" value=\"DEVICE_NAME\"/></Field><Field name=" +
                       "\"direction\"><Enum className=\"com.polycom.proximo.shared.dto.CriterionSortDirection\" value=" +
                       "\"ASCENDING\"/></Field></Record></Element><Element><Atom type=\"Long\">0</Atom></Element><Element>" +
                       "<Atom type=\"Long\">500</Atom></Element></Array></Argument></Request></Message></MessageBatch>";
            _sequenceCount++;
            _requestIdCount++;
            return CallApi(method, body);
        }

        /// <summary>
        /// Only nulls ServerId. DmaAdapter.Dispose checks that value, so a second dispose skips the
        /// logout calls.
        /// </summary>
        public void Dispose()
        {
            ServerId = null;
        }
    }
}
