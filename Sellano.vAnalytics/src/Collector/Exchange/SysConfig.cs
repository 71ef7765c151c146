/*
 * Turns a system record into the configuration map the collector reads, starting from the
 * key-value pairs decomposed from connInfo. The record's username and password replace any values
 * in the map. The EWS URL and version are resolved through layered defaults, and fixed roomlist,
 * queryOnly and sysId entries are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector.Exchange
{
    public class SysConfig : IAppConfig
    {
        readonly IDictionary<string, System.String> _configMap;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public SysConfig(ViSystem sys)
        {
            _configMap = StringDataUtil.DecomposeData(sys.connInfo);
            // override system config with sys.username and sys.password
            ConfigMap["username"] = sys.username;
            ConfigMap["password"] = sys.password;
            // optional fields
            bool hostNeedsProcessing = true;
            if (sys.host != null)
            {
                // Normalizes sys.host in place on the record passed in. An empty value, a value
                // containing a space, or "auto" leaves the derived URL null.
                sys.host = sys.host.Trim().ToLower();
                if (!(sys.host.Length == 0 || sys.host.Contains(" ") || (sys.host == "auto")))
                {
                    hostNeedsProcessing = false;
                }
            }
            string urlBasedOnSys;
            if (hostNeedsProcessing)
            {
                 urlBasedOnSys = null;
            }
            else
            {
                 urlBasedOnSys = sys.host.Contains("/") ? sys.host : "https://" + sys.host.TrimEnd('/') + "/EWS/Exchange.asmx";
            }
            // Precedence: a non-empty "van.exchg.ewsUrl" beats a non-empty "url" from connInfo,
            // which beats the host-derived value. The winner is stored back under "url".
            var url = GetConfig("url",urlBasedOnSys);
            if (_configMap.ContainsKey("van.exchg.ewsUrl"))
            {
                url = GetConfig("van.exchg.ewsUrl", url);
                if (url != null)
                    Logger.Info("EWS url: {0}", url);
            }
            ConfigMap["url"] = url;

            // The version uses the same layering and falls back to "Exchange2013".
            var version = GetConfig("version", "Exchange2013");
            if (_configMap.ContainsKey("van.exchg.version"))
            {
                version = GetConfig("van.exchg.version", version);
                if (version != null)
                    Logger.Info("Exchange version: {0}", version);
            }
            ConfigMap["version"] = version;

            System.String roomList = GetConfig("ExchgRoomsSync.poll.roomListAddress", "");
            ConfigMap["roomlist"] = roomList;

            ConfigMap["queryOnly"] = "true";

            ConfigMap["sysId"] = sys.id.ToString();
        }

        public IDictionary<string, string> ConfigMap
        {
            get
            {
                return _configMap;
            }
        }

        public string GetConfig(string key, string defaultValue)
        {
            string value = GetConfigValue(key);
            // Empty strings count as missing, so a blank entry falls back to the default.
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return defaultValue;
        }

        public string GetConfigValue(string key)
        {
            System.String value;
            if (!ConfigMap.TryGetValue(key, out value))
            {
                return null;
            }

            return value;
        }
    }
}
