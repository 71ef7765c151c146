using System;
using System.Net;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Base for VCS Control and Expressway collectors. Reads the device's XML API over HTTP with
    /// the system's credentials: whole files such as status.xml, or one part of the status
    /// document through getxml.
    /// </summary>
    public abstract class VcsDataCollector : WindowsAuthXmlCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected const string XmlStatus = "status.xml";
        private const string XmlLocation = "getxml?location={0}";

        protected VcsDataCollector(ViSystem system)
            : base(system)
        {
        }

        /// <summary>
        /// The status document cut down to one path, e.g. "/Status/SystemUnit", as XML that still
        /// starts at the Status root.
        /// </summary>
        internal string GetXpath(string path)
        {
            return GetXmlFile(String.Format(XmlLocation, path));
        }

        /// <summary>
        /// Passes when status.xml loads and has a Status root. A 401 is reported as Unauthorized;
        /// any other failure is logged and reported as a failed connection.
        /// </summary>
        public override TestConnectionStatus TestConnection()
        {
            try
            {
                var statusNode = XPathUtil.GoTo(XPathUtil.Load(GetXmlFile(XmlStatus)), "Status");
                return new TestConnectionStatus(statusNode != null, statusNode != null ? null : ErrorUnableToConnect);
            }
            catch (WebException ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                var response = ex.Response as HttpWebResponse;
                if (ex.Status == WebExceptionStatus.ProtocolError && response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new TestConnectionStatus(false, new TestConnectionError(ex.Message, TestConnectionStatus.ErrorCode.Unauthorized));
                }
                return new TestConnectionStatus(false, ErrorUnableToConnect);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                return new TestConnectionStatus(false, ErrorUnableToConnect);
            }
        }
    }
}
