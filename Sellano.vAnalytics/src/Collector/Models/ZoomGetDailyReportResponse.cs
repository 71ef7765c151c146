/*
 * Carries a daily report for one year and month, with one entry per date; unlike the account and
 * audio reports it has no base class.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomGetDailyReportResponse
    {
        [JsonProperty("year")]
        [XmlElement(ElementName = "year")]
        public int Year { get; set; }

        [JsonProperty("month")]
        [XmlElement(ElementName = "month")]
        public int Month { get; set; }

        [XmlArray("dates")]
        [XmlArrayItem("date")]
        [JsonProperty("dates")]
        public List<ZoomDailyReportEntry> Dates { get; set; }
    }
}
