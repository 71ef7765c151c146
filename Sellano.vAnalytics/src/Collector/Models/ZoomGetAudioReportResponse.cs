/*
 * Carries telephony usage entries added to the inherited date-limited list fields; in XML they sit
 * under telephony_usage as audio elements.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomGetAudioReportResponse : ZoomDateLimitedBaseListResponse
    {
        [XmlArray("telephony_usage")]
        [XmlArrayItem("audio")]
        [JsonProperty("telephony_usage")]
        public List<ZoomAudioReportUserEntry> TelephonyUsage { get; set; }
    }
}
