/*
 * Builds a real-time snapshot of a Codian-family device. It parses the XML reply of one device
 * query for serial, API version, model, software and build versions and the video port limit. It
 * then passes the active participant list and the same dictionary to the base-class port-usage
 * calculation before returning the dictionary.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using Sellano.Common;
using Sellano.CodianRemoteManagement;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    public sealed class CtpcRealTimeCollector : CodianRealTimeCollector
    {
        internal CtpcRealTimeCollector(ViSystem system)
            : base(system){}

		public override IDictionary<string, object> GetRealTimeData()
		{
            var data = new Dictionary<string, object>();
			string xml = Collector.Remote.DeviceQuery();
			XPathNavigator nav = XPathUtil.Load(xml);
            data["Serial"] = CodianRemote.GetApiResponseValue(nav, "serial", typeof(string));
            data["ApiVersion"] = CodianRemote.GetApiResponseValue(nav, "apiVersion", typeof(string));
            data["Model"] = CodianRemote.GetApiResponseValue(nav, "model", typeof(string));
            data["SoftwareVersion"] = CodianRemote.GetApiResponseValue(nav, "softwareVersion", typeof(string));
            data["BuildVersion"] = CodianRemote.GetApiResponseValue(nav, "buildVersion", typeof(string));
            // Unlike the other fields, the port limit is read as an int rather than a string.
            data["VideoPortLimit"] = CodianRemote.GetApiResponseValue(nav, "totalVideoPorts", typeof(int));
            var list = GetActiveParticipants();
            CalculatePortUsageFromParticipantData(list, true, data);
            return data;
		}
	}
}
