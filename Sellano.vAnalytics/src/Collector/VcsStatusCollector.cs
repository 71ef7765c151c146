/*
 * Checks and polls a VCS device. The connection test runs the base check first, then reads the
 * Expressway flag from the device status and compares it with the configured type, rejecting a
 * Control unit added as Expressway or the reverse; an HTTP 401 is reported as an authorization
 * error. Each poll uploads the status file and then the configuration file, under names derived
 * from the system name.
 */
using NLog;
using System;
using System.Xml.XPath;
using Sellano.Common;
using Sellano.vAnalytics.Config;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public sealed class VcsStatusCollector : VcsDataCollector
    {
        // Logger
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string XmlConfig = "configuration.xml";
        internal VcsStatusCollector(ViSystem system)
            : base(system)
        {
        }

        public override TestConnectionStatus TestConnection()
        {
            var testConnStatus = base.TestConnection();

            // base got an error
            if (!testConnStatus.Status) return testConnStatus;

            string errorMessage;
            // Only the type "VCSX" counts as Expressway.
            var configExpressway = (this.System.type == "VCSX") ? true : false;
            try
            {
                var expresswayXml = GetXpath("/Status/SystemUnit/Software/Configuration/Expressway");
                var statusNav = XPathUtil.Load(expresswayXml);
                var config = XPathUtil.GetString(statusNav, "/Status/SystemUnit/Software/Configuration/Expressway");
                // check whether its type is really what it claimed to be
                if (configExpressway.ToString().Equals(config, StringComparison.InvariantCultureIgnoreCase))
                {
                    return new TestConnectionStatus(true);
                }

                errorMessage = configExpressway
                    ? "The server you specified is VCS Control"
                    : "The server you specified is VCS Expressway";
                errorMessage += "Please cancel and retry by adding the appropriate VCS device type.";
                return new TestConnectionStatus(false, errorMessage);
            }
            catch (global::System.Net.WebException ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                // Only a protocol error whose response is 401 Unauthorized gets a distinct error
                // code; other web failures share a generic message.
                if (ex.Status == global::System.Net.WebExceptionStatus.ProtocolError && (ex.Response as global::System.Net.HttpWebResponse).StatusCode == global::System.Net.HttpStatusCode.Unauthorized)
                {
                    return new TestConnectionStatus(false, new TestConnectionError(ex.Message, TestConnectionStatus.ErrorCode.Unauthorized));
                }

                return new TestConnectionStatus(false, "Unable to connect to system.Please cancel and retry by adding the appropriate VCS device type.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                // Any other failure while reading the Expressway status is reported as a wrong
                // device type.
                errorMessage = "The VCS server type you specified is incorrect.Please cancel and retry by adding the appropriate VCS device type.";

                return new TestConnectionStatus(false, errorMessage);
            }
        }

        public override bool Poll()
        {
            // XmlStatus comes from the base class; both files are uploaded without metadata,
            // status first.
            var xmlStatus = GetXmlFile(XmlStatus);
            UploadDocument(string.Format("{0}:status", System.name), metadata: null, contents: xmlStatus);
            
            xmlStatus = GetXmlFile(XmlConfig);
            UploadDocument(string.Format("{0}:status:configuration", System.name), metadata: null, contents: xmlStatus);

            return true;
        }
    }
}
