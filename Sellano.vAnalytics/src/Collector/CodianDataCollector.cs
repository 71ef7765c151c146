/*
 * Connects to a Codian device in two ways: an API client built from the system's URL and
 * credentials, and plain HTTP requests to the device's web pages. TestConnection verifies the API
 * connection and, only on success, fills Model from system.xml and HasTsScreenLicense from the
 * device query. Those two values keep their defaults until a connection test passes or their
 * loaders are called directly. GetOperationMode, GetModel and SetLicenseFlag turn lookup failures
 * into empty or false values, while GetXmlFile logs and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Sellano.CodianRemoteManagement;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public abstract class CodianDataCollector : HttpUrlDataCollector
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        protected const string XmlConfig = "configuration.xml";
        internal readonly CodianRemote Remote;
        /// <summary>
        /// Holds the model read by GetModel; it stays empty until then and is reset to empty when
        /// the lookup throws.
        /// </summary>
        private string _model = "";

        protected CodianDataCollector(ViSystem system)
            : base(system)
        {
            Remote = new CodianRemote(Url, System.username, System.password);
        }

        public string Model { get { return _model; } }
        public bool HasTsScreenLicense { get; private set; }

        public override TestConnectionStatus TestConnection()
        {
            try
            {
                bool res = Remote.VerifyConnection();
                if (!res)
                {
                    // A failed verification is classified by its fault text: a message containing
                    // "authorization failed" maps to Unauthorized, and any other fault maps to
                    // ApiCallError.
                    if (Remote.LastFaultString.Contains("authorization failed"))
                    {
                        var errorDetails = new TestConnectionError(
                            Remote.LastFaultString,
                            TestConnectionStatus.ErrorCode.Unauthorized);
                        return new TestConnectionStatus(false, errorDetails);
                    }

                    var apiCallError = new TestConnectionError(
                        Remote.LastFaultString,
                        TestConnectionStatus.ErrorCode.ApiCallError);
                    return new TestConnectionStatus(false, apiCallError);
                }

                // Model and license flag are refreshed only after a successful verification; both
                // loaders swallow their own errors, so they cannot turn a passing test into a
                // failure.
                GetModel();
                SetLicenseFlag();
                return new TestConnectionStatus(true);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, e.Message);
                return new TestConnectionStatus(false, e.Message);
            }
        }

        public string GetOperationMode()
        {
            try
            {
                string info = Remote.SystemInfo();
                var nav = XPathUtil.Load(info);
                // The as cast yields null when the value is not a string, while any exception from
                // the query or the parsing returns an empty string.
                return CodianRemote.GetApiResponseValue(nav, "operationMode", typeof(string)) as string;
            }
            catch
            {
                return "";
            }
        }

        public void GetModel()
        {
            try
            {
                string file = GetFile("system.xml");
                using (var streamReader = new StringReader(file))
                {
                    var doc = new System.Xml.XPath.XPathDocument(streamReader);
                    var nav = doc.CreateNavigator();

                    var it = nav.Select("system");
                    // Each system element overwrites _model, so the last one wins; with no system
                    // element _model keeps its previous value, and a missing model child gives an
                    // empty string.
                    foreach (System.Xml.XPath.XPathNavigator n in it)
                    {
                        _model = ValueAtSingleNode(n, "model");
                    }
                }
            }
            catch
            {
                _model = "";
            }
        }

        public void SetLicenseFlag()
        {
            try
            {
                string info = Remote.DeviceQuery();
                var nav = XPathUtil.Load(info);
                string license = CodianRemote.GetApiResponseValue(nav, "activatedLicenses/array/license", typeof(string)) as string;
                // The comparison is case-insensitive through ToUpper, so "TS Screen Licenses" sets
                // the flag; a null, blank or any other value clears it.
                HasTsScreenLicense = !String.IsNullOrWhiteSpace(license) && license.ToUpper().Equals("TS SCREEN LICENSES");
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Unable to parse for TPS licenses");
                HasTsScreenLicense = false;
            }
        }

        private string ValueAtSingleNode(System.Xml.XPath.XPathNavigator nav, string xpath)
        {
            var node = nav.SelectSingleNode(xpath);
            if (node != null)
            {
                return node.Value;
            }

            return string.Empty;
        }

        private string GetFile(string filename)
        {
            // Slashes are trimmed from both ends of Url before joining, so a Url ending in a slash
            // still yields exactly one slash before the file name.
            string uri = string.Format("{0}/{1}", Url.Trim('/'), filename);
            // The request carries no login, unlike GetXmlFile; a missing response stream yields an
            // empty string, and HTTP errors propagate to the caller.
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            string result = "";
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var dataStream = response.GetResponseStream())
                {
                    if (dataStream != null)
                    {
                        using (var reader = new StreamReader(dataStream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            return result;
        }

        protected string GetXmlFile(string filename)
        {
            // Fetches a page that needs a session: it first posts the credentials to the login
            // form, then requests the file with the cookie that the login returned.
            string login = string.Format("{0}/login_change.html", Url);
            string uri = string.Format("{0}/{1}", Url, filename);

            try
            {
                var otherData = new Dictionary<string, string>();

                otherData["requested_page"] = filename;
                otherData["user_name"] = System.username;
                otherData["password"] = System.password;
                otherData["ok"] = "OK";

                // Each pair is URL-encoded and prefixed with an ampersand, so the result starts
                // with a stray one that the next line strips, leaving
                // requested_page=...&user_name=...&password=...&ok=OK.
                string postData = otherData.Keys.Aggregate("", (current, name) => current + "&" + WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(otherData[name]));
                postData = postData.Substring(1);
                var encoding = new System.Text.ASCIIEncoding();
                var bytes = encoding.GetBytes(postData);

                var request = (HttpWebRequest)WebRequest.Create(login);
                request.Method = "POST";
                request.ContentLength = bytes.Length;
                // Redirects are disabled so that the Set-Cookie header is read from the login
                // response itself rather than from the page it redirects to.
                request.AllowAutoRedirect = false;

                using (var streamOut = request.GetRequestStream())
                    streamOut.Write(bytes, 0, bytes.Length);

                // pick up the auth cookie so it can be used for each request
                string cookie = "";
                using (var loginResponse = (HttpWebResponse)request.GetResponse())
                {
                    if (loginResponse.Headers["Set-Cookie"] != null)
                        cookie = loginResponse.Headers["Set-Cookie"];
                }
                request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "GET";
                // When the login returned no Set-Cookie header, the request goes out with an empty
                // Cookie header.
                request.Headers.Add("Cookie", cookie);
                string xmlPage = "";
                using (var xmlResponse = (HttpWebResponse)request.GetResponse())
                {
                    using (var dataStream = xmlResponse.GetResponseStream())
                    {
                        if (dataStream != null)
                        {
                            using (var reader = new StreamReader(dataStream))
                            {
                                xmlPage = reader.ReadToEnd();
                            }
                        }
                    }
                }
                return xmlPage;
            }
            catch (Exception e)
            {
                // Errors are logged with the target URL and rethrown, so callers still see the
                // failure.
                Logger.Error(e, "Unable to extract XML data at URL: {0} for system {1} #{2}", uri, System.name, System.id);
                throw;
            }
        }
    }
}
