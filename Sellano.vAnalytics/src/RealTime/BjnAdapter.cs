/*
 * Wraps a remote meeting API to read live meeting summaries, meeting lists and per-meeting
 * endpoint details. The constructor builds the base URL and credentials from a system record and
 * config values. GetToken (or setting AccessToken) must come first: it stores the access token and
 * enterprise id, which later calls embed in the URL path and query. Every request goes through
 * SendApiRequest, then GetApiResponse, then ValidateResponse. OAuth calls POST a JSON body, while
 * the others send a GET with the token appended. The token, enterprise id and HTTP interface are
 * instance state shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.XPath;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sellano.Common;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    public class BjnAdapter
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        protected string EnterpriseUrl = "/v1/enterprise";
        protected string UserUrl = "/v1/user";
        protected const string CommandCenterApiUrl = "https://indigo-api.bluejeans.com";
        protected const string UserApiUrl = "https://api.bluejeans.com";
        private string _enterpriseId = "";
        private string _accessToken = "";
        private readonly string _apiUrl;
        private readonly string _apiKey;
        private readonly string _apiSecret;
        private readonly string _appName;
        private readonly int _apiLimit;
        private const string DataFormatJson = "JSON";
        private const string ConnInfoKeyProtocol = "Protocol";
        private HttpInterface _httpIntf;

        private ServiceWrapper Helper;

        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }

        public BjnAdapter(ViSystem system)
        {
            Helper = ServiceWrapper.Instance;

            var connInfo = StringDataUtil.DecomposeData(system.connInfo);
            var protocol = connInfo.ContainsKey(ConnInfoKeyProtocol) ? connInfo[ConnInfoKeyProtocol] : "HTTPS";

            _apiUrl = (protocol.Equals("HTTP") ? "http://" : "https://") + system.host.Trim('/');
            _apiKey = system.username;
            _apiSecret = system.password;
            _httpIntf = new HttpInterface();
            _appName = Helper.GetConfigValue("van.bjn.appName", "sellano");
            _apiLimit = int.Parse(Helper.GetConfigValue("van.bjn.apiLimit", "20"));
            _meetingIds = new List<string>();
        }

        public string GetToken(bool isConfigValidate)
        {
            Dictionary<string, string> tokenParameters = new Dictionary<string, string>
            {
                {"grant_type", "client_credentials"},
                {"client_id", _apiKey},
                {"client_secret", _apiSecret}
            };

            var apiUrl = _apiUrl;
            if (apiUrl.Contains("indigo-"))
            {
                apiUrl = apiUrl.Replace("indigo-", "");
            }

            // Use API URL for validate and API URL temporarily for token request. 
            string tokenResponse = isConfigValidate ?
              SendApiRequest(apiUrl, "/oauth2/token?Code", tokenParameters, true) : SendApiRequest(UserApiUrl, "/oauth2/token?Code", tokenParameters, true);

            JObject responseObj = JObject.Parse(tokenResponse);
            string authenticationToken = (string)responseObj["access_token"];

            _accessToken = authenticationToken;
            JObject scopeObj = (JObject)responseObj.SelectToken("scope");
            string enterpriseId = (string)scopeObj["enterprise"];
            _enterpriseId = enterpriseId;

            return authenticationToken;
        }

        /// <summary>
        /// Returns false without any request when no token is held. Otherwise it asks the
        /// token-info endpoint and checks that the token's enterprise equals the stored id. A
        /// WebException with status 404 yields false, and any other WebException is rethrown.
        /// </summary>
        public bool ValidateToken()
        {
            if (String.IsNullOrEmpty(AccessToken))
            {
                return false;
            }

            try
            {

                var apiCallResponse = SendApiRequest(UserApiUrl, "/oauth2/tokenInfo?", null, false);

                JObject responseObj = JObject.Parse(apiCallResponse);
                return responseObj["enterprise"].Value<string>() == _enterpriseId;
            }
            catch (WebException e)
            {
                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                    return false;
                throw;
            }
        }

        //Command center APIs
        public IDictionary<string, object> GetLiveMeetingSummary()
        {
            // app_name joins app name and enterprise id, e.g. "sellano" and "123" give
            // app_name=sellano_123.
            string apiMethod = $"{EnterpriseUrl}/{_enterpriseId}/indigo/meetings/live/summary?app_name={ _appName }_{_enterpriseId }&";
            // The trailing "&" lets SendApiRequest append access_token as the next query
            // parameter.
            string apiResponse = SendApiRequest(CommandCenterApiUrl, apiMethod);

            // Wrapping the JSON under a "result" root is why each XPath below starts with
            // "result/".
            XmlDocument doc = JsonConvert.DeserializeXmlNode(apiResponse, "result");
            XPathNavigator navigator = doc.CreateNavigator();

            var resultObj = new Dictionary<string, object> {
                       { "TotalParticipants",Convert.ToInt32( XPathUtil.GetString(navigator, "result/totalCallLegs")) },
                       { "TotalMeetings", Convert.ToInt32( XPathUtil.GetString(navigator, "result/totalMeetings")) },
                       { "AudioParticipants", Convert.ToInt32( XPathUtil.GetString(navigator, "result/audioParticipants")) },
                       { "VideoParticipants", Convert.ToInt32( XPathUtil.GetString(navigator, "result/videoParticipants")) }
                      };
            return resultObj;
        }

        /// <summary>
        /// Returns the parsed JSON as received, without mapping it to a dictionary like the summary
        /// call does.
        /// </summary>
        public JToken GetLiveMeetingList()
        {
            string apiMethod = $"{EnterpriseUrl}/{_enterpriseId}/indigo/meetings/live?app_name={ _appName }_{_enterpriseId }&";
            string apiResponse = SendApiRequest(CommandCenterApiUrl, apiMethod);

            return JToken.Parse(apiResponse);
        }

        private readonly List<string> _meetingIds;

        /// <summary>
        /// meetingUuid is placed into the path as given, so it must already be URL-safe.
        /// </summary>
        public JToken GetLiveMeetingDetail(string meetingUuid)
        {
            string apiMethod = $"{EnterpriseUrl}/{_enterpriseId}/indigo/meetings/live/{ meetingUuid }/endpoints?app_name={ _appName }_{_enterpriseId }&";
            string apiResponse = SendApiRequest(CommandCenterApiUrl, apiMethod);
            return JToken.Parse(apiResponse);
        }


        /// <summary>
        /// For non-OAuth calls, "access_token=..." is appended directly, so apiMethod must end in
        /// "?" or "&amp;". For example, "/oauth2/tokenInfo?" becomes
        /// "/oauth2/tokenInfo?access_token=abc". A body is built only for a non-empty parameter
        /// set; otherwise it stays "".
        /// </summary>
        public string SendApiRequest(string apiUrl, string apiMethod, Dictionary<string, string> requestParameters = null, bool oAuthCall = false)
        {
            string postRequestBody = "";

            apiMethod += !oAuthCall ? $"access_token={_accessToken}" : "";

            if (requestParameters != null && requestParameters.Any())
            {
                postRequestBody = JsonConvert.SerializeObject(requestParameters);
            }

            return GetApiResponse(apiUrl + apiMethod, postRequestBody, oAuthCall);
        }


        /// <summary>
        /// An OAuth call replaces _httpIntf with a JSON-content-type instance, and later GET calls
        /// keep using that instance.
        /// </summary>
        private string GetApiResponse(string bjnApiUrl, string postRequestBody, bool oAuthCall)
        {
            if (oAuthCall)
            {
                _httpIntf = new HttpInterface { ContentType = "application/json" };
            }

            // The token is masked as "***" so it is not written to the trace log.
            Logger.Trace("API request url : {0}", string.IsNullOrEmpty(_accessToken) ? bjnApiUrl : bjnApiUrl.Replace(_accessToken, "***"));

            var response = oAuthCall ? _httpIntf.Post(bjnApiUrl, postRequestBody, new[] { "Authorization:OAuth 2.0" }) : _httpIntf.Get(bjnApiUrl);

            ValidateResponse(response);

            return response;

        }

        /// <summary>
        /// The response is parsed only when it contains the text "errorText", and an error is
        /// logged only when that value starts with "&lt;html&gt;". Nothing is thrown here, and the
        /// caller receives the response unchanged.
        /// </summary>
        private void ValidateResponse(string apiResponse)
        {
            if (apiResponse.Contains("errorText"))
            {
                JObject responseObj = JObject.Parse(apiResponse);
                string errorText = (string)responseObj["errorText"];
                if (errorText.StartsWith("<html>"))
                {
                    Logger.Error("API call failed with the response : {0}", errorText);
                }
            }
        }

    }

}
