/*
 * Stacks three abstract collector bases that fetch XML over HTTP from a device. The first joins a
 * file name to the system URL, and it logs and rethrows any fetch failure. The Polycom layer
 * inserts the api/rest prefix, checks each response for emptiness, HTML or an embedded error
 * before uploading it, and reads the server clock from the Date header of the status call. The DMA
 * layer adds the data file names and a connection test that first checks that status call and then
 * tries a real login through DmaConnector.
 */
using System;
using System.Net;
using System.Xml.XPath;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.RealTime;

namespace Sellano.vAnalytics.Collector
{
    public abstract class WindowsAuthXmlCollector : HttpUrlDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger(); 
        protected WindowsAuthXmlCollector(VAS.ViSystem system) : base(system) { }

        internal virtual string GetXmlFile(string filename)
        {
            // The parts are joined with a single slash, so a Url that already ends in a slash
            // produces a double slash in the request.
            var uri = String.Format("{0}/{1}", Url, filename);
            try
            {
                return HttpIntf.Get(uri);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unable to extract XML data at URL: {0} for system {1} #{2}", uri, System.name, System.id);
                // The exception is rethrown after logging, so callers still see the failure.
                throw;
            }
        }
    }

    public abstract class PolycomDataCollector : WindowsAuthXmlCollector
    {
        protected const string UrlRestApi = "api/rest";
        protected const string PingStatus = "/status";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected PolycomDataCollector(VAS.ViSystem system) : base(system) { } 
        
        /// <summary>
        /// For example, the filename users becomes api/rest/users, which the base method then turns
        /// into Url/api/rest/users.
        /// </summary>
        internal override string GetXmlFile(string filename)
        {
            return base.GetXmlFile(String.Format("{0}/{1}", UrlRestApi, filename));
        }

        /// <summary>
        /// Validation runs before the upload, so a bad response throws and nothing is sent. The
        /// uploaded document is named with the system name, a colon, and the file name.
        /// </summary>
        protected void UploadFileData(string filename)
        {
            var response = GetXmlFile(filename);
            ValidateResponseData(filename, response);
            UploadDocument(String.Format("{0}:{1}", System.name, filename), null, response);
        }

        protected void ValidateResponseData(string type, string xmlResponse)
        {
            if (String.IsNullOrWhiteSpace(xmlResponse))
            {
                throw new Exception(String.Format("Trivial response for {0} data from system {1} #{2}", type, System.name, System.id));                
            }
            // This check is case-sensitive and matches only a response that begins exactly with
            // <html>. The message keeps at most the first 500 characters, so a 40-character body
            // is shown whole.
            if(xmlResponse.StartsWith("<html>"))
            {
                throw new Exception(String.Format("HTML response for {0} data from system {1} #{2}: {3}",
                                                   type, System.name, System.id, xmlResponse.Substring(0, Math.Min(500, xmlResponse.Length))));
            }

            // Even a well-formed XML body can carry a plcm-error element, and any non-blank
            // description under it is treated as a failure.
            var nav = XPathUtil.Load(xmlResponse);
            var error = XPathUtil.GetString(nav, "plcm-error/description");
            if (!String.IsNullOrWhiteSpace(error))
            {
                throw new Exception(String.Format("Error response for {0} data from system {1} #{2}: {3}",
                                                   type, System.name, System.id, error)); 
            }
        }

        /// <summary>
        /// Only the response headers are used here: the status call acts as a request whose HTTP
        /// Date header gives the server's clock, which is then converted to UTC.
        /// </summary>
        protected DateTime GetPolycomServerDatetime()
        {
            var uri = String.Format("{0}/{1}{2}", Url, UrlRestApi, PingStatus);
            try
            {
                using (var response = HttpIntf.GetWebResponse(uri, "GET", null, new string[0]))
                {
                    return DateTime.Parse(response.Headers["Date"]).ToUniversalTime();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in extracting current date time from DMA server {0} #{1}", System.name, System.id);
                throw;
            }
        }

    }

    public abstract class DmaCollector : PolycomDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        protected DmaCollector(VAS.ViSystem system) : base(system) { }

        #region Actual Data Upload Routines

        #region data file names
        protected const string ZipBilling = "billing";
        protected const string FileConferenceRooms = "conference-rooms";
        protected const string FileConferenceTemplates = "conference-templates";
        protected const string FileMcus = "mcus";
        protected const string FileMcuPools = "mcu-pools";
        protected const string FileMcuPoolOrders = "mcu-pool-orders";
        protected const string FileSubscriptions = "subscriptions";
        protected const string FileTerritories = "territories";
        protected const string FileUsers = "users";        
        #endregion

        /// <summary>
        /// Any exception is logged and turned into the generic unable-to-connect result, including
        /// one from the status call or from parsing a missing Date header. Only a parsed date with
        /// zero ticks gets the malformed-status message instead.
        /// </summary>
        public override Utils.TestConnectionStatus TestConnection()
        {
            try
            {
                if (GetPolycomServerDatetime().Ticks > 0)
                {
                    return TestRealTimeConnection();
                };
                return new Utils.TestConnectionStatus(false, "System returns malformed status dataPlease confirm that the device address and/or " +
                                                            "the username and password are correct. In addition please make sure the user account has the administrator role assigned.\r\n\r\n" +
                                                            "Port Requirements: TCP port 8443 outbound from collector");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, e.Message);
            }
            return new Utils.TestConnectionStatus(false, "Unable to connect to system.Please confirm that the device address and/or " +
                                                            "the username and password are correct. In addition please make sure the user account has the administrator role assigned.\r\n\r\n" +
                                                            "Port Requirements: TCP port 8443 outbound from collector");
        }
        #endregion

        public Utils.TestConnectionStatus TestRealTimeConnection()
        {
            try
            {
                var username = System.username;
                var password = System.password;
                var info = StringDataUtil.DecomposeData(System.connInfo);
                var protocol = info.ContainsKey(ConnInfoProtocol) ? info[ConnInfoProtocol] : Https;

                var host = (protocol.Equals(Http) ? "http://" : "https://" )+ System.host.Trim('/');

                var url = host.TrimEnd('/');
                // A user name without a domain separator is given the LOCAL domain, so admin is
                // sent as LOCAL\admin. Both forms are URL-encoded before they reach DmaConnector.
                var user = (username.Contains("\\") || username.Contains("/")) ? WebUtility.UrlEncode(username) : WebUtility.UrlEncode("LOCAL\\" + username);
                var pwd = WebUtility.UrlEncode(password);

                var conn = new DmaConnector(url, user, pwd);

                if (conn.Login())
                {
                    try
                    {
                        conn.Logout1();
                        conn.Logout2();
                    }
                    catch
                    { } //using this to test connection so there's no need to stay logged in for long'

                    return new Utils.TestConnectionStatus(true);
                }

                // When the login fails, the message of the connector's last exception becomes the
                // result text.
                return new Utils.TestConnectionStatus(false, conn.LastException.Message);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Real time test connection failed for system {0} #{1}", System.name, System.id);
                return new Utils.TestConnectionStatus(false, e.Message);
            }
        }
    }

}
