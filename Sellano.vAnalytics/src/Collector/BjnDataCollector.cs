/*
 * Collects BlueJeans account data over its REST API, using OAuth client-credential tokens, and
 * packs the results into zipped XML documents for upload. The abstract base fetches a token and
 * enterprise id, pages through user or meeting id lists, and fetches each item's JSON detail. It
 * then rewrites Unix timestamps as UTC strings and converts the JSON to XmlDocuments.
 * BjnCdrLogCollector walks from the last stored time mark to now in fixed-day windows and uploads
 * past meetings with the next time mark. BjnStatusDataCollector uploads all user account details
 * on every poll. Both subclasses check the token first and fetch a new one if needed, because
 * every non-OAuth request appends the cached access token.
 */
namespace Sellano.vAnalytics.Collector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;
    using System.Net;
    using System.IO;
    using System.Xml.Serialization;
    using System.Xml.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NLog;

    using Sellano.Common;
    using Sellano.vAnalytics.Utils;

    /// <summary>
    /// Shared BlueJeans API logic for both collectors. _enterpriseId and _accessToken are filled by
    /// GetToken (or through the properties) and read by every later data request, so one of these
    /// must run before any user or meeting call.
    /// </summary>
    public abstract class BjnDataCollector : HttpUrlDataCollector
    {
        /// <summary>
        /// Meeting list and meeting detail requests go to this host. Polling token requests, token
        /// checks and user requests go to UserApiUrl. The host from the system configuration is
        /// used only for the token request made by TestConnection.
        /// </summary>
        protected const string CommandCenterApiUrl = "https://indigo-api.bluejeans.com";
        protected const string UserApiUrl = "https://api.bluejeans.com";
        /// <summary>
        /// PollMeetings sets this to the end time of the first meeting in the last window that
        /// returned meetings, and an empty value means none was found. UploadBlueJeansDocument uses
        /// its current value as a metadata key.
        /// </summary>
        protected string MetaDataTimeMark = "";
        protected string EnterpriseUrl = "/v1/enterprise";
        protected string UserUrl = "/v1/user";

        private string _enterpriseId = "";
        private string _accessToken = "";

        #region Private data members
        private readonly string _apiUrl;
        private const string DataFormatJson = "JSON";
        private const string ConnInfoKeyProtocol = "Protocol";
        private readonly string _apiKey;
        private readonly string _apiSecret;
        private readonly string _appName;
        private readonly int _apiLimit;
        private HttpInterface _httpIntf;
        private int _totalRetrieved;
        /// <summary>
        /// Cleared at the start of GetUsersList, which returns this same list instance, so each
        /// listing overwrites the previous one.
        /// </summary>
        private readonly List<string> _userIds; // Every user's unique id ('uri' parameter) will be added here
        private readonly List<string> _meetingIds; // Every meeting's unique id ('uuid' parameter) will be added here

        #endregion

        #region Logging
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion
        #region Public methods

        #region Public properties

        public string EnterpriseId
        {
            get { return _enterpriseId; }
            set { _enterpriseId = value; }
        }

        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }
        #endregion

        protected BjnDataCollector(Sellano.vAnalytics.VAS.ViSystem system)
            : base(system)
        {
            IDictionary<string, string> map = StringDataUtil.DecomposeData(system.connInfo);
            string protocol = map.ContainsKey(ConnInfoKeyProtocol) ? map[ConnInfoKeyProtocol] : Https;

            _apiUrl = ((protocol.Equals(Http)) ? "http://" : "https://") + system.host.Trim('/');
            _apiKey = system.username;
            _apiSecret = system.password;

            _httpIntf = new HttpInterface();

            _appName = Helper.GetConfigValue("van.bjn.appName", "sellano");
            _apiLimit = int.Parse(Helper.GetConfigValue("van.bjn.apiLimit", "20")); // API syntax will be - ?...&limit=20&...

            _userIds = new List<string>();
            _meetingIds = new List<string>();
        }

        /// <summary>
        /// Checks credentials by requesting a token from the configured host. A null token maps to
        /// ApiCallError. Web failures are returned as a status without logging, while any other
        /// exception is logged first.
        /// </summary>
        public override TestConnectionStatus TestConnection()
        {
            try
            {
                var accessToken = GetToken(true);
                return (accessToken != null)
                    ? new TestConnectionStatus(true)
                    : new TestConnectionStatus(false, new TestConnectionError
                    {
                        Code = TestConnectionStatus.ErrorCode.ApiCallError
                    });
            }
            catch (WebException ex)
            {
                // Only an HTTP 401 protocol error is reported with the Unauthorized code; every
                // other web failure carries just its message.
                if ((ex.Status == WebExceptionStatus.ProtocolError) &&
                    ((ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized))
                {
                    return new TestConnectionStatus(false,
                        new TestConnectionError(ex.Message, TestConnectionStatus.ErrorCode.Unauthorized));
                }
                return new TestConnectionStatus(false, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                return new TestConnectionStatus(false, ex.Message);
            }
            
        }

        public string GetToken(bool isConfigValidate)
        {
            var authRequestParameters = new Dictionary<string, string>
            {
                {"grant_type", "client_credentials"},
                {"client_id", _apiKey},
                {"client_secret", _apiSecret}
            };

            var tokenApiUrl = _apiUrl;
            if (tokenApiUrl.Contains("indigo-"))
            {
                tokenApiUrl = tokenApiUrl.Replace("indigo-", "");
            }
            var apiResponse = isConfigValidate ? SendApiRequest(tokenApiUrl, "/oauth2/token?Code", authRequestParameters, true) : SendApiRequest(UserApiUrl, "/oauth2/token?Code", authRequestParameters, true);
            var accountJsonInfoJObj = JObject.Parse(apiResponse);
            var accessToken = (string)accountJsonInfoJObj["access_token"];
            _accessToken = accessToken;
            var tokenScopes = (JObject)accountJsonInfoJObj.SelectToken("scope");
            var enterpriseId = (string)tokenScopes["enterprise"];
            _enterpriseId = enterpriseId;
            return accessToken;
        }

        /// <summary>
        /// Returns false without a request when no token is cached. Otherwise it asks the tokenInfo
        /// endpoint about the cached token and succeeds only if the reported enterprise matches the
        /// cached one. A 404 counts as invalid, and other web errors are rethrown. On false, the
        /// Poll methods fetch a fresh token.
        /// </summary>
        public bool ValidateToken()
        {
            if (string.IsNullOrEmpty(AccessToken))
            {
                return false;
            }
            try
            {
                var response = SendApiRequest(UserApiUrl, "/oauth2/tokenInfo?", null, false);
                var json = JObject.Parse(response);
                return (json["enterprise"].Value<string>() == _enterpriseId);
            }
            catch (WebException ex)
            {
                if (ex.Response is HttpWebResponse && (((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.NotFound))
                {
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Lists users from page 1 using the configured page size, then fetches each user's
        /// details. Returns null rather than an empty list when no ids come back, so callers must
        /// handle null.
        /// </summary>
        public List<XmlNode> GetUserData()
        {
            int pageSize = _apiLimit;
            var userIds = GetUsersList(1, pageSize);

            // Check if the users are returned from the API
            if (userIds.Any())
            {
                var userAccDetailsList = GetUserAccountDetails(userIds);
                return userAccDetailsList;
            }

            Logger.Error("No user list found.");
            return null;
        }

        /// <summary>
        /// Requests pages until the collected ids reach the reported count or a page is empty. For
        /// example, with 45 users and a page size of 20, pages 1 and 2 give 40, which is below 45,
        /// and page 3 adds 5 to reach 45. The method string ends with '&amp;' so SendApiRequest can
        /// append the access token. The app_name parameter is the app name joined to the enterprise
        /// id with '_'.
        /// </summary>
        private IEnumerable<string> GetUsersList(int pageNumber, int pageSize)
        {
            _userIds.Clear();

            while (true)
            {
                var apiMethod = string.Format("{0}/{1}/users?pageNumber={2}&pageSize={3}&app_name={4}_{5}&",
                    EnterpriseUrl,
                    _enterpriseId,
                    pageNumber,
                    pageSize,
                    _appName,
                    _enterpriseId);

                var apiResponse = SendApiRequest(UserApiUrl, apiMethod);

                if (!string.IsNullOrEmpty(apiResponse))
                {
                    // The JSON is wrapped under a "result" root so the XPath paths "result/users"
                    // and "result/count" can reach the user uris and the total.
                    var xmlDocument = JsonConvert.DeserializeXmlNode(apiResponse, "result");
                    var xpathNavigator = xmlDocument.CreateNavigator();
                    var userUri = XPathUtil.GetChildNodeValues(xpathNavigator, "result/users", "uri");

                    _userIds.AddRange(userUri);
                    var total = Convert.ToInt32(XPathUtil.GetString(xpathNavigator, "result/count"));

                    // Paging stops once the collected ids reach the reported count or a page
                    // returns no users. Otherwise the next page is requested.
                    if (_userIds.Count >= total || !userUri.Any())
                    {
                        break;
                    }
                    pageNumber++;
                }
                else
                {
                    Logger.Warn("Null or empty API response for fetching an user list. Response: {0}", apiResponse);
                    break;
                }
            }
            Logger.Debug("Total number of users found : {0}", _userIds.Count);
            return _userIds;
        }

        /// <summary>
        /// Each user uri is used directly as the request path on UserApiUrl, followed by '?' for
        /// the token. Any failure for one user is logged and that user is left out, so the others
        /// still load. The three date fields are read from the JSON and written into the XML as UTC
        /// strings. If one of those elements is absent, SelectSingleNode returns null, the
        /// exception lands in the catch, and the user is skipped.
        /// </summary>
        private List<XmlNode> GetUserAccountDetails(IEnumerable<string> userUri)
        {
            var userAccountDetails = new List<XmlNode>();

            foreach (var userId in userUri)
            {
                try
                {
                    var apiMethod = string.Format("{0}?", userId);
                    var apiResponse = SendApiRequest(UserApiUrl, apiMethod);

                    if (!string.IsNullOrEmpty(apiResponse))
                    {
                        var accountJsonInfoJObj = JObject.Parse(apiResponse);
                        var convertedLastLogin = GetConvertedDateTime(accountJsonInfoJObj, "lastLogin");
                        var convertedDateJoined = GetConvertedDateTime(accountJsonInfoJObj, "dateJoined");
                        var convertedPasswordChangedDate = GetConvertedDateTime(accountJsonInfoJObj, "passwordChangeDate");

                        var xmlDocument = JsonConvert.DeserializeXmlNode(apiResponse, "user");
                        xmlDocument = ReplaceAttributeValue(xmlDocument, "/user/lastLogin", convertedLastLogin);
                        xmlDocument = ReplaceAttributeValue(xmlDocument, "/user/dateJoined", convertedDateJoined);
                        xmlDocument = ReplaceAttributeValue(xmlDocument, "/user/passwordChangeDate", convertedPasswordChangedDate);

                        // geoInfo arrives as a JSON string inside the field. It is parsed into a
                        // flat string map and replaced by an element with one child per key, so
                        // {"city":"X"} becomes <geoInfo><city>X</city></geoInfo>. A value that is
                        // not a flat string map throws, and that user is skipped by the catch.
                        if (xmlDocument.SelectSingleNode("/user/geoInfo") != null)
                        {
                            var root = xmlDocument.DocumentElement;

                            var embeddedJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                                root.SelectSingleNode("geoInfo").InnerText);

                            if (embeddedJson != null)
                            {
                                var geoInfoNodeToRemove = root.SelectSingleNode("geoInfo");
                                if (geoInfoNodeToRemove != null)
                                {
                                    root.RemoveChild(geoInfoNodeToRemove);
                                }

                                var geoInfoNode = new XElement("geoInfo", embeddedJson.Select(kv => new XElement(kv.Key, kv.Value)));
                                // The element belongs to the separate XmlDocument built in
                                // ToXmlElement, so it must be imported into this document before
                                // it can be appended.
                                var newElem = xmlDocument.ImportNode(ToXmlElement(geoInfoNode), true);

                                if (xmlDocument.DocumentElement != null)
                                {
                                    xmlDocument.DocumentElement.AppendChild(newElem);
                                }

                                // Writes the rewritten user XML to standard output.
                                xmlDocument.Save(Console.Out);
                            }
                            else
                            {
                                var emailId = accountJsonInfoJObj["emailId"];
                                var username = accountJsonInfoJObj["username"];
                                Logger.Debug(
                                    "No geoInfo found for an username : {0}. emailId : {1}",
                                    username,
                                    emailId);
                            }
                        }
                        userAccountDetails.Add(xmlDocument);
                    }
                    else
                    {
                        Logger.Warn("Null or empty API response for user account details. User id: {0}. Response: {1}", userId, apiResponse);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to fetch user account details. User id: {0}", userId);
                }
            }
            Logger.Debug("Total number of user account details fetched : {0}", userAccountDetails.Count);
            return userAccountDetails;
        }

        /// <summary>
        /// Lists past meetings from offset 0 with the configured limit, then fetches each one's
        /// details. Returns null when no meetings match the interval.
        /// </summary>
        public List<XmlNode> GetMeetingHistory(DateTime start, DateTime end)
        {
            // Get the meetings list
            var meetingIds = GetMeetingsList("past", start, end, 0, _apiLimit);

            // Check if the meetings are returned from the API
            if (meetingIds.Any())
            {
                var meetingDetails = GetMeetingDetails("past", meetingIds);
                return meetingDetails;
            }

            Logger.Debug("No meetings found for the time interval from {0} to {1}", start, end);
            return null;
        }

        /// <summary>
        /// Sends four date filters. The meeting must end after startTime and before endTime, and
        /// start after two months before startTime and before endTime. Results are ordered by
        /// endTime descending, so the first id is the latest-ending meeting, which PollMeetings
        /// relies on. count=true asks for the total. The offset advances by the number retrieved:
        /// with a total of 45 and a limit of 20, offsets 0, 20 and 40 return 20, 20 and 5, after
        /// which nothing is left.
        /// </summary>
        private IEnumerable<string> GetMeetingsList(string meetingType, DateTime startTime, DateTime endTime, int offset, int limit)
        {
            _totalRetrieved = 0;
            _meetingIds.Clear();

            while (true)
            {
                var apiMethod = string.Format("{0}/{1}/indigo/meetings?", EnterpriseUrl, _enterpriseId);

                var apiRequestEndTimeDictionaryGt = new Dictionary<string, string>
                {
                    {"type", "date"},
                    {"value", BlueJeansDateString(startTime)},
                    {"field", "endTime"},
                    {"comparison", "gt"}
                };

                var endTimeFilterGt = string.Format("{0}", JsonConvert.SerializeObject(apiRequestEndTimeDictionaryGt));

                var apiRequestEndTimeDictionaryLt = new Dictionary<string, string>
                {
                    {"type", "date"},
                    {"value", BlueJeansDateString(endTime)},
                    {"field", "endTime"},
                    {"comparison", "lt"}
                };

                var endTimeFilterLt = string.Format("{0}", JsonConvert.SerializeObject(apiRequestEndTimeDictionaryLt));

                var apiRequestDictionaryGt = new Dictionary<string, string>
                {
                    {"type", "date"},
                    {"value", BlueJeansDateString(startTime.AddMonths(-2))},
                    {"field", "startTime"},
                    {"comparison", "gt"}
                };

                var startTimeFilterGt = string.Format("{0}", JsonConvert.SerializeObject(apiRequestDictionaryGt));

                var apiRequestDictionaryLt = new Dictionary<string, string>
                {
                    {"type", "date"},
                    {"value", BlueJeansDateString(endTime)},
                    {"field", "startTime"},
                    {"comparison", "lt"}
                };

                var startTimeFilterLt = string.Format("{0}", JsonConvert.SerializeObject(apiRequestDictionaryLt));

                var apiRequestOrderDictionary = new Dictionary<string, string>
                {
                    {"property", "endTime"},
                    {"direction", "DESC"}
                };

                var order = string.Format("{0}", JsonConvert.SerializeObject(apiRequestOrderDictionary));

                var apiRequestParameters =
                    string.Format("{0}filter=[{1},{2},{3},{4}]&order=[{5}]&count={6}&offset={7}&limit={8}&",
                        apiMethod,
                        endTimeFilterGt,
                        endTimeFilterLt,
                        startTimeFilterGt,
                        startTimeFilterLt,
                        order,
                        "true",
                        offset,
                        limit);

                var apiResponse = SendApiRequest(CommandCenterApiUrl, apiRequestParameters);

                if (!string.IsNullOrEmpty(apiResponse))
                {
                    var xmlDocument = JsonConvert.DeserializeXmlNode(apiResponse, "result");
                    var xpathNavigator = xmlDocument.CreateNavigator();
                    var meetingUuid = XPathUtil.GetChildNodeValues(xpathNavigator, "result/meetings", "meetingUUID");

                    _meetingIds.AddRange(meetingUuid);
                    var meetingCount = meetingUuid.Count();
                    var total = Convert.ToInt32(XPathUtil.GetString(xpathNavigator, "result/count"));

                    _totalRetrieved += meetingCount;

                    var left = total - _totalRetrieved;
                    offset = _totalRetrieved;

                    // A total below the limit means one page held everything, so the loop stops. A
                    // positive remainder requests the next offset, and a null or empty response
                    // ends the listing with whatever was collected.
                    if (total < limit)
                    {
                        break;
                    }
                    if (left > 0)
                    {
                        continue;
                    }
                    break;
                }
                Logger.Warn(
                    "Null or empty API response for meetings polled for an interval, from {0} to {1}. Response: {2}.",
                    startTime, endTime, apiResponse);
                break;
            }
            Logger.Debug("Total number of meetings found : {0}, for the time interval from {1} to {2}.",
                _meetingIds.Count, startTime, endTime);
            return _meetingIds;
        }

        /// <summary>
        /// Requests each meeting with its endpoints and skips, with a log entry, any meeting whose
        /// request or parsing fails. A missing endpointsCount makes the int cast throw, so that
        /// meeting is skipped. Endpoint timestamps are rewritten inside the JObject, while the
        /// meeting-level ones are replaced in the XML afterwards.
        /// </summary>
        private List<XmlNode> GetMeetingDetails(string meetingType, IEnumerable<string> meetingIds)
        {
            var meetingDetails = new List<XmlNode>();
            foreach (var meetingId in meetingIds)
            {
                try
                {
                    var apiMethod = string.Format("{0}/{1}/indigo/meetings/{2}?includeEndpoints=true&app_name={3}_{4}&",
                        EnterpriseUrl,
                        _enterpriseId,
                        meetingId,
                        _appName,
                        _enterpriseId);

                    var apiResponse = SendApiRequest(CommandCenterApiUrl, apiMethod);

                    if (!string.IsNullOrEmpty(apiResponse))
                    {
                        var meetingJsonInfoJObj = JObject.Parse(apiResponse);
                        var endpointCount = (int)meetingJsonInfoJObj["endpointsCount"];
                        if (endpointCount != 0)
                        {
                            foreach (var endpointInfo in meetingJsonInfoJObj.SelectToken("endpoints"))
                            {
                                endpointInfo["creationTime"] = GetConvertedDateTime(endpointInfo, "creationTime");
                                endpointInfo["meetingJoinTime"] = GetConvertedDateTime(endpointInfo, "meetingJoinTime");
                                endpointInfo["meetingLeaveTime"] = GetConvertedDateTime(endpointInfo, "meetingLeaveTime");
                            }
                        }
                        else
                        {
                            Logger.Debug(
                                "No endpoints found for this meeting. Meeting id: {0}.", meetingId);
                        }

                        var convertedStartTime = GetConvertedDateTime(meetingJsonInfoJObj, "startTime");
                        var convertedEndTime = GetConvertedDateTime(meetingJsonInfoJObj, "endTime");
                        var convertedCreateTime = GetConvertedDateTime(meetingJsonInfoJObj, "createTime");

                        // The edited JObject is serialized again so the converted endpoint times
                        // reach the XML, which gets "meeting" as its root for the XPaths below.
                        var xmlDocument = JsonConvert.DeserializeXmlNode(JsonConvert.SerializeObject(meetingJsonInfoJObj), "meeting");
                        xmlDocument = ReplaceAttributeValue(xmlDocument, "/meeting/startTime", convertedStartTime);
                        xmlDocument = ReplaceAttributeValue(xmlDocument, "/meeting/endTime", convertedEndTime);
                        xmlDocument = ReplaceAttributeValue(xmlDocument, "/meeting/createTime", convertedCreateTime);

                        meetingDetails.Add(xmlDocument);
                    }
                    else
                    {
                        Logger.Warn("Null or empty API response for meeting details. Meeting id: {0}. Response: {1}", meetingId, apiResponse);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to fetch meeting details. Meeting id: {0}.", meetingId);
                }
            }
            Logger.Debug("Total number of meetings fetched with details : {0}", meetingDetails.Count);
            return meetingDetails;
        }

        /// <summary>
        /// For every non-OAuth call, appends access_token=&lt;cached token&gt; to the method
        /// string, which is why callers end their methods with '?' or '&amp;'. Parameters become a
        /// JSON body only when the dictionary is non-empty; otherwise the body stays an empty
        /// string.
        /// </summary>
        private string SendApiRequest(string apiUrl, string apiMethod, Dictionary<string, string> requestParameters = null,
            bool oAuthCall = false)
        {
            var postDataString = "";
            apiMethod += !oAuthCall ? String.Format("access_token={0}", _accessToken) : "";

            if (requestParameters != null && requestParameters.Any())
            {
                postDataString = JsonConvert.SerializeObject(requestParameters);
            }

            var apiResponse = GetApiResponse(apiUrl + apiMethod, postDataString, oAuthCall);

            return apiResponse;
        }

        /// <summary>
        /// OAuth calls replace the shared HttpInterface with one whose content type is JSON, and
        /// later GET requests keep using that instance. The URL is logged with everything after
        /// "access_token=" replaced by "***", so any parameters after the token are cut from the
        /// log as well.
        /// </summary>
        private string GetApiResponse(string bjnApiUrl, string postRequestBody, bool oAuthCall)
        {
            if (oAuthCall)
            {
                _httpIntf = new HttpInterface() { ContentType = "application/json" };
            }

            var tokenIndex = bjnApiUrl.IndexOf("access_token=", StringComparison.Ordinal);
            var loggedUrl = tokenIndex < 0 ? bjnApiUrl : bjnApiUrl.Substring(0, tokenIndex) + "access_token=***";
            Logger.Debug("API request url : {0}", loggedUrl);
            // OAuth calls are POSTs with the JSON body and an OAuth 2.0 authorization header; all
            // other calls are GETs on the full URL.
            var apiResponse = !oAuthCall ? _httpIntf.Get(bjnApiUrl) : _httpIntf.Post(bjnApiUrl, postRequestBody, new[] { "Authorization:OAuth 2.0" });
            ValidateResponse(apiResponse);
            return apiResponse;
        }

        /// <summary>
        /// Only logs: when the raw text contains "errorText" and that field's value begins with
        /// "&lt;html&gt;", the error is recorded. Nothing is thrown, and the caller still receives
        /// the response.
        /// </summary>
        private void ValidateResponse(string apiResponse)
        {
            if (apiResponse.Contains("errorText"))
            {
                var apiResponseJObj = JObject.Parse(apiResponse);
                var responseText = (string)apiResponseJObj["errorText"];
                if (responseText.StartsWith("<html>"))
                {
                    Logger.Error("API call failed with the response : {0}", responseText);
                }
            }
        }
#endregion

#region Private methods
        /// <summary>
        /// Attaches metadata only when DocumentType is "BlueJeansCdrLog". In that case the current
        /// MetaDataTimeMark value is the key and nextTimeMark the value; otherwise null metadata is
        /// passed on.
        /// </summary>
        protected virtual void UploadBlueJeansDocument(string docName, string nextTimeMark, byte[] data)
        {
            var metaData = new Dictionary<string, string>();
            string metaDataValue = null;
            if (string.Equals(DocumentType, "BlueJeansCdrLog"))
            {
                metaData[MetaDataTimeMark] = nextTimeMark;
                metaDataValue = StringDataUtil.ComposeData(metaData);
            }
            UploadDocument(docName, metaDataValue, data);
        }

        /// <summary>
        /// Reads the field as a string, converts it with DateTimeUtil.ConvertUnixTimeStamp, and
        /// formats the result as yyyy-MM-ddTHH:mm:ss followed by "Z".
        /// </summary>
        private static string GetConvertedDateTime(JToken obj, string path)
        {
            var convertedIntoDateTime = DateTimeUtil.ConvertUnixTimeStamp((string)obj[path]);
            var convertedDateTime = BlueJeansDateString(convertedIntoDateTime);
            return convertedDateTime;
        }

        /// <summary>
        /// Sets the inner text of the element found by the XPath and returns the same document for
        /// chaining. When nothing matches, SelectSingleNode returns null and this line throws.
        /// </summary>
        private static XmlDocument ReplaceAttributeValue(XmlDocument xmlResponse, string node, string value)
        {
            xmlResponse.SelectSingleNode(node).InnerText = value;
            return xmlResponse;
        }

        /// <summary>
        /// Loads the XElement into a new XmlDocument through a reader and returns its root, which
        /// stays owned by that new document.
        /// </summary>
        public static XmlElement ToXmlElement(XElement el)
        {
            var doc=new XmlDocument();
            doc.Load(el.CreateReader());
            return doc.DocumentElement;
        }

        /// <summary>
        /// Chooses the format from the body's first character: '{' means JSON and '&lt;' means XML.
        /// An empty body, or one starting with anything else, falls back to dataformat, where
        /// exactly "JSON" picks JSON and any other value picks XML.
        /// </summary>
        private static T Deserialize<T>(string body, string dataformat)
        {
            if (!string.IsNullOrEmpty(body))
            {
                if (body.StartsWith("{"))
                    return JsonConvert.DeserializeObject<T>(body);
                if (body.StartsWith("<"))
                    return DeserializeXml<T>(body);
            }

            return !String.Equals(dataformat, DataFormatJson) ? DeserializeXml<T>(body) : JsonConvert.DeserializeObject<T>(body);
        }

        /// <summary>
        /// Gets the serializer for T and the root name from XmlSerializerCache; the root defaults
        /// to "result".
        /// </summary>
        private static T DeserializeXml<T>(string xml, string rootName = "result")
        {
            var serializer = XmlSerializerCache.GetXmlSerializer<T>(rootName);
            using (var reader = new StringReader(xml))
            {
                return (T) serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes XML without a declaration. The empty prefix-to-namespace mapping keeps the
        /// serializer from adding its default xsi and xsd namespace declarations. The inner using
        /// closes the writer, flushing it, before the StringWriter's text is read.
        /// </summary>
        public static string SerializeToXml<T>(T obj, string rootName = "result")
        {
            using (var sw = new StringWriter())
            {
                using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    var xmlns = new XmlSerializerNamespaces();
                    xmlns.Add("", "");

                    var serializer = XmlSerializerCache.GetXmlSerializer<T>(rootName);
                    serializer.Serialize(writer, obj, xmlns);
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// DateTime values of Local or Unspecified kind are converted, and ToUniversalTime treats
        /// Unspecified as local. The "s" format has no zone or fractional seconds, so "Z" is
        /// appended and sub-second precision is dropped.
        /// </summary>
        public static string BlueJeansDateString(DateTime date)
        {
            // convert it to UTC if it is not UTC
            if (date.Kind != DateTimeKind.Utc)
            {
                date = date.ToUniversalTime();
            }
            return $"{date.ToString("s")}{"Z"}";
        }

        /// <summary>
        /// Parses the string and returns it in UTC. Strings ending in "Z", including those from
        /// BlueJeansDateString and the "o" format, come back as the same instant, while strings
        /// without an offset are taken as local time.
        /// </summary>
        public static DateTime BlueJeansDateFromString(string dateString)
        {
            return DateTime.Parse(dateString).ToUniversalTime();
        }
#endregion
    }

    /// <summary>
    /// Collects past meetings (call records) incrementally. Each poll resumes at the time mark
    /// stored with the last uploaded document and stores a new one with each upload.
    /// </summary>
    public sealed class BjnCdrLogCollector : BjnDataCollector
    {
        #region Logging
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        private const string TimeMarkKey = "timeMark";
        /// <summary>
        /// Set at the end of PollMeetings: null once the window walk reached now, otherwise the
        /// next time mark.
        /// </summary>
        private string _timeMark; // time till when collection has happened

        /// <summary>
        /// Start of the current poll in round-trip "o" format. It becomes the stored time mark when
        /// no meeting was found, so the next poll starts from the same point.
        /// </summary>
        private string _lastTimeMark; // last time till when collection has happened

        private readonly int _pollBatchSize;
        private readonly int _backQueryDays;
        private readonly int _pollIntervalDays;

        internal BjnCdrLogCollector(Sellano.vAnalytics.VAS.ViSystem system)
            : base(system)
        {
            _pollBatchSize = int.Parse(Helper.GetConfigValue("van.bjn.batchSize", "100"));
            // Negated so it can be added to now: the default 120 becomes -120, and
            // GetLastQueryTime then starts 120 days back.
            _backQueryDays = -int.Parse(Helper.GetConfigValue("van.bjn.pastQueryDays", "120"));
            _pollIntervalDays = int.Parse(Helper.GetConfigValue("van.bjn.poll.intervalDays", "7"));
        }

        /// <summary>
        /// Polls from the stored time mark, or the default look-back, up to now. The token is
        /// checked and refreshed before any meeting request. Returns PollMeetings' result, which is
        /// true only when collection has caught up to now.
        /// </summary>
        public override bool Poll()
        {
            var now = DateTime.UtcNow;
            var start = GetLastQueryTime();

            var end = now;

            _lastTimeMark = start.ToString("o");

            // Happens when the stored time mark lies after the current UTC time.
            if (start > end)
            {
                Logger.Error("Invalid query interval '{0}','{1}' for BlueJeans CDR Log collector. Exiting...", start, end);
                return false;
            }

            if (!ValidateToken())
            {
                GetToken(false);
            }

            Logger.Debug("Start polling meeting data for #{0} {1} for time interval from {2} to {3}", System.id, System.name, start, end);

            var retVal = PollMeetings(start, end);

            Logger.Debug("Finished polling meeting data for #{0} {1}", System.id, System.name);
            return retVal;
        }

        /// <summary>
        /// Splits the interval into windows of _pollIntervalDays, clipping the last one to now.
        /// Starting 20 days back with 7-day windows gives windows of 7, 7 and 6 days. The batch cap
        /// is checked only between windows: with a cap of 100, windows giving 60 and then 50 stop
        /// at 110. All windows go into one zip document, which is uploaded once at the end.
        /// </summary>
        private bool PollMeetings(DateTime start, DateTime now)
        {
            var totalCount = 0;
            var zipDocumentWriter = new ZipDocumentWriter("PastMeetings");

            while (start < now && totalCount < _pollBatchSize)
            {
                var end = start.AddDays(_pollIntervalDays);

                if (end > now)
                {
                    end = now;
                }

                var meetingDetails = GetMeetingHistory(start, end);
                if (meetingDetails != null)
                {
                    // Details keep the order of the ids, which the API sorted by endTime
                    // descending, so the first entry is the latest-ending meeting fetched. Each
                    // non-empty window overwrites the mark, so the last window with meetings
                    // decides it.
                    var latestMeeting = meetingDetails[0];
                    MetaDataTimeMark = XPathUtil.GetString(latestMeeting.CreateNavigator(), "/meeting/endTime");
                    Logger.Debug("Found {0} meetings for the time interval from {1} to {2}", meetingDetails.Count, start, end);

                    totalCount += meetingDetails.Count;

                    // Each window becomes one QueryResult element that holds its meeting count,
                    // the window bounds in "s" format, and the meetings themselves.
                    zipDocumentWriter.XmlWriter.WriteStartElement("QueryResult");
                    zipDocumentWriter.XmlWriter.WriteAttributeString("total_records", meetingDetails.Count.ToString());
                    zipDocumentWriter.XmlWriter.WriteAttributeString("start", start.ToString("s"));
                    zipDocumentWriter.XmlWriter.WriteAttributeString("end", end.ToString("s"));
                    foreach (var xmlNode in meetingDetails)
                    {
                        var xmlDocument = new XmlDocument();
                        // The stored node is a whole XmlDocument; loading its inner XML gives its
                        // root meeting element to append.
                        xmlDocument.LoadXml(xmlNode.InnerXml);
                        zipDocumentWriter.Append(xmlDocument.DocumentElement);
                    }
                    zipDocumentWriter.XmlWriter.WriteEndElement();
                }
                start = end;
            }
            // Falls back to the poll's start time, so a run that finds no meetings does not move
            // the stored mark forward.
            var nextTimeMark = !string.IsNullOrEmpty(MetaDataTimeMark) ? MetaDataTimeMark : _lastTimeMark;

            Logger.Debug("Next timemark recorded for CDR polling : {0}", nextTimeMark);
            var docName = string.Format("{0}:Meetings", System.name);
            var metadata = new Dictionary<string, string>
            {
                {TimeMarkKey, nextTimeMark}
            };

            // The writer is closed before uploading. When no meetings were gathered, null data is
            // sent, but the metadata with the time mark is still uploaded.
            var zipData = zipDocumentWriter.Close();

            UploadDocument(docName, StringDataUtil.ComposeData(metadata), totalCount > 0 ? zipData : null);

            // Not done when the batch cap stopped the loop before reaching now; the next poll then
            // resumes from the recorded time mark.
            var done = !(start < now);
            _timeMark = done ? null : nextTimeMark;

            return done;
        }

        /// <summary>
        /// Reads the timeMark metadata of the last uploaded document and parses it as UTC. With no
        /// stored mark, it goes back the configured number of days from now.
        /// </summary>
        private DateTime GetLastQueryTime()
        {
            var doc = GetLastDocument();

            var metadata = ExtractMetadataValueFromDoc(TimeMarkKey, doc);
            if (!string.IsNullOrEmpty(metadata))
            {
                return BjnDataCollector.BlueJeansDateFromString(metadata);
            }

            return DateTime.UtcNow.AddDays(_backQueryDays);
        }
    }

    /// <summary>
    /// Rebuilds and uploads the full user account list on every poll and always reports the poll as
    /// done.
    /// </summary>
    public sealed class BjnStatusDataCollector : BjnDataCollector
    {
        #region Logging
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        internal BjnStatusDataCollector(Sellano.vAnalytics.VAS.ViSystem system)
            : base(system)
        {
        }

        public override bool Poll()
        {
            if (!ValidateToken())
            {
                GetToken(false);
            }
            QueryAndUploadDocument("UserDetails");
            return true;
        }

        /// <summary>
        /// Only "UserDetails" is handled; any other name is logged. Every exception is caught and
        /// logged with the document name. When no users are found, GetUserData returns null, the
        /// exception that follows lands in that catch, and nothing is uploaded.
        /// </summary>
        private void QueryAndUploadDocument(string docName)
        {
            try
            {
                switch (docName)
                {
                    case "UserDetails":
                    {
                        var userData = GetUserData();
                        docName = string.Format("{0}:Users", System.name);
                        var zipDocumentWriter = new ZipDocumentWriter("result");
                        // Before the user elements, the document gets the record count and a fixed
                        // type label, and the users are wrapped in one "users" element.
                        zipDocumentWriter.XmlWriter.WriteElementString("total_records", userData.Count.ToString());
                        zipDocumentWriter.XmlWriter.WriteElementString("type", "User Account Details");
                        zipDocumentWriter.XmlWriter.WriteStartElement("users");
                        foreach (var xmlNode in userData)
                        {
                            var xmlDocument = new XmlDocument();
                            xmlDocument.LoadXml(xmlNode.InnerXml);
                            zipDocumentWriter.Append(xmlDocument.DocumentElement);
                        }
                        zipDocumentWriter.XmlWriter.WriteEndElement();
                        var zipData = zipDocumentWriter.Close();

                        // The time mark is passed as an empty string. Whether metadata is attached
                        // depends on the DocumentType check in UploadBlueJeansDocument.
                        UploadBlueJeansDocument(docName, "", zipData);
                    }
                    break;

                    default:
                    {
                        Logger.Error("BjnStatusDataCollector does not implement polling for the document \"{0}\". Returning...",
                            docName);
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to upload BlueJeans historical document \"{0}\"", docName);
            }
        }
    }
}
