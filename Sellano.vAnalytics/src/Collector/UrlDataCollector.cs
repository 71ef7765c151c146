/*
 * Defines the HTTP-based collectors. UrlDataCollector turns the system's host and Protocol setting
 * into a base URL, and HttpUrlDataCollector picks an HTTP client that carries the system's
 * credentials. AcanoDataCollector uses that client to page through the Acano REST API and uploads
 * users, coSpaces, per-user coSpaces and system status as separate documents. GetUserData fills
 * the user-id cache that GetUserCoSpaceData reads, so Poll must call them in that order.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.Utils;

namespace Sellano.vAnalytics.Collector
{
    public abstract class UrlDataCollector : DataCollector
    {
        public const string Https = "HTTPS";
        public const string Http = "HTTP";
        public const string ConnInfoProtocol = "Protocol";
        public const string ConnInfoApiUsername = "ApiUsername";
        public const string ConnInfoApiPassword = "ApiPassword";
     
        protected readonly string Url;

        protected UrlDataCollector(ViSystem system)
            : base(system)
        {
            IDictionary<string, string> keyValuePairs = StringDataUtil.DecomposeData(system.connInfo);

            var protocol = keyValuePairs.ContainsKey(ConnInfoProtocol) ? keyValuePairs[ConnInfoProtocol] : Https;
            Url = (protocol.Equals(Http) ? "http://" : "https://") + system.host.Trim('/');
        }
    }

    public abstract class HttpUrlDataCollector : UrlDataCollector
    {
        protected readonly HttpInterface HttpIntf;

        protected HttpUrlDataCollector(ViSystem system)
            : base(system)
        {
            // The Polycom client is used only for DMA or RPRM systems, and only while
            // van.polycom.redKey.enabled is true, which is the default. Every other case gets the
            // plain HttpInterface.
            var useRedKey = system.GetConfig("van.polycom.redKey.enabled", true);

            if (useRedKey && ("DMA".Equals(system.type) || "RPRM".Equals(system.type)))
            {
                HttpIntf = new PolycomHttpInterface()
                {
                    Username = system.username,
                    Password = system.password
                };
            }
            else
            {
                HttpIntf = new HttpInterface()
                {
                    Username = system.username,
                    Password = system.password
                };
            }
        }
    }


    public sealed class AcanoDataCollector : HttpUrlDataCollector
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The page size sent as the limit parameter on every paged request, read from
        /// van.acano.query.pageSize with a default of 10.
        /// </summary>
        private readonly int _pagesize;
        /// <summary>
        /// Filled by GetUserData and read by GetUserCoSpaceData within the same Poll. Because it is
        /// a set, a user id repeated across pages has its coSpaces fetched only once.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> _cachedUserIds;
        private readonly string _statusUrl;
        private readonly string _usersUrl;
        private readonly string _cospacesUrl;

        internal AcanoDataCollector(ViSystem system)
            : base(system)
        {
            _pagesize = system.GetConfig("van.acano.query.pageSize", 10);
            Logger.Debug("API page size for Acano system {0} #{1} is {2}", system.name, system.id, _pagesize);

            _cachedUserIds = new System.Collections.Generic.HashSet<string>();
            _statusUrl = string.Format("{0}/api/v1/system/status", Url);
            _usersUrl = string.Format("{0}/api/v1/users", Url);
            _cospacesUrl = string.Format("{0}/api/v1/cospaces", Url);
        }

        public override bool Poll()
        {
            // GetUserData must run before GetUserCoSpaceData. An exception from any step
            // propagates out of Poll and skips the steps after it.
            GetUserData();
            GetCoSpacesData();
            GetUserCoSpaceData();
            GetStatusData();
            return true;
        }

        private void GetStatusData()
        {
            string body;
            body = HttpIntf.Get(_statusUrl);
            UploadDocument(string.Format("{0}:status", System.name), null, body);
        }

        private void GetUserData()
        {
            // The total is read from the first page only. For example, a total of 25 with page
            // size 10 requests offsets 0, 10 and 20 and stops at 30. A total of 0 still requests
            // one page, because the loop is a do/while.
            int offset = 0;
            int? total = null;

            // Cleared first, so ids seen in an earlier poll but no longer listed are not queried
            // again.
            _cachedUserIds.Clear();

            using (var xdoc = new ZipDocumentWriter(DocumentType))
            {
                do
                {
                    var url = string.Format("{0}?offset={1}&limit={2}", _usersUrl, offset, _pagesize);
                    var body = HttpIntf.Get(url);
                    var nav = XPathUtil.Load(body);
                    if (!total.HasValue)
                    {
                        total = Convert.ToInt32(XPathUtil.GetString(nav, "users/@total"));
                        Logger.Debug("Total number of users for Acano system {0} #{1} is {2}", System.name, System.id, total);
                    }
                    var it = nav.Select("users/user");
                    while (it.MoveNext())
                    {
                        var uid = XPathUtil.GetString(it.Current, "@id");
                        // A duplicate id is only logged; its detail record is still fetched and
                        // appended a second time.
                        if (!_cachedUserIds.Add(uid))
                        {
                            Logger.Warn("Duplicate user ID {0} detected", uid);
                        }
                        // Each listed user costs one extra GET for its full record. The record
                        // element is appended to the document with its namespace stripped.
                        var detailUrl = string.Format("{0}/{1}", _usersUrl, uid);
                        var detailBody = HttpIntf.Get(detailUrl);
                        xdoc.Append(XmlStringUtil.LoadAndRemoveNamespace(detailBody).DocumentElement);
                    }

                    offset += _pagesize;
                } while (offset < total);

                // The accumulated document is uploaded once, after all pages have been read.
                UploadDocument(string.Format("{0}:users", System.name), null, xdoc.Close());
            }
        }

        private void GetCoSpacesData()
        {
            int offset = 0;
            int? total = null;

            using (var xdoc = new ZipDocumentWriter(DocumentType))
            {
                do
                {
                    var url = string.Format("{0}?offset={1}&limit={2}", _cospacesUrl, offset, _pagesize);
                    var body = HttpIntf.Get(url);
                    var nav = XPathUtil.Load(body);
                    if (!total.HasValue)
                    {
                        total = Convert.ToInt32(XPathUtil.GetString(nav, "coSpaces/@total"));
                        Logger.Debug("Total number of cospaces for Acano system {0} #{1} is {2}", System.name, System.id, total);
                    }
                    // Unlike users, each whole page of coSpaces is appended as it is, without
                    // per-item detail requests.
                    xdoc.Append(XmlStringUtil.LoadAndRemoveNamespace(body).DocumentElement);
                    offset += _pagesize;
                } while (offset < total);

                UploadDocument(string.Format("{0}:coSpaces", System.name), null, xdoc.Close());
            }
        }

        private void GetUserCoSpaceData()
        {
            if (_cachedUserIds.Count == 0)
            {
                Logger.Warn("No cached user IDs to query user cospace data");
            }
            else
            {
                Logger.Debug("Total number of cached user IDs for Acano system {0} #{1} is {2}", System.name, System.id, _cachedUserIds.Count);
            }

            using (var xdoc = new ZipDocumentWriter(DocumentType))
            {
                foreach (var uid in _cachedUserIds)
                {
                    // Paging restarts for each user, so a user with no coSpaces still costs one
                    // request.
                    var offset = 0;
                    int? total = null;
                    var baseUrl = string.Format("{0}/{1}/userCoSpaces", _usersUrl, uid);
                    do
                    {
                        var url = string.Format("{0}?offset={1}&limit={2}", baseUrl, offset, _pagesize);
                        var body = HttpIntf.Get(url);
                        var nav = XPathUtil.Load(body);
                        if (!total.HasValue)
                        {
                            total = Convert.ToInt32(XPathUtil.GetString(nav, "userCoSpaces/@total"));
                            // no need to log it when each time
                        }
                        // Parsed again as an XmlDocument with external resolution disabled, so
                        // that a userId attribute can tag the page's root with the user it was
                        // fetched for.
                        var doc = new XmlDocument { XmlResolver = null };
                        doc.LoadXml(body);
                        var ucsEle = doc.DocumentElement;
                        if (ucsEle != null)
                        {
                            var uattr = doc.CreateAttribute("userId");
                            uattr.Value = uid;
                            ucsEle.Attributes.Append(uattr);
                            xdoc.Append(ucsEle);
                        }
                        offset += _pagesize;
                    } while (offset < total);
                }

                UploadDocument(string.Format("{0}:userCoSpace", System.name), null, xdoc.Close());
            }
        }

        public override TestConnectionStatus TestConnection()
        {
            try
            {
                // Sends a single unpaged GET to the users endpoint. Any non-negative total,
                // including 0, counts as success, and a negative total gives the invalid-response
                // status. Any exception from the request or parsing gives the connection-failure
                // status with the port guidance.
                var xml = HttpIntf.Get(_usersUrl);
                var doc = XPathUtil.Load(xml);
                var value = XPathUtil.GetString(doc, "/users/@total");
                var num = Convert.ToInt32(value);
                if (num >= 0)
                    return new TestConnectionStatus(true);

                return new TestConnectionStatus(false, "Invalid system response. For more detailed infomation please check vAnalytics System logs.");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Test connection failed for system {0}, {1}", System.name, e.Message);
                return new TestConnectionStatus(false,
                    "Unable to connect to system.Please confirm that the device address and/or the username and password are correct. In addition please make sure the user account has the API role assigned.\r\n\r\nPort Requirements: TCP 443* outbound from the collector to the ACANO admin network interface. Note this port can be customized so please ensure the appropriate port is specified.");
            }
        }
    }
}
