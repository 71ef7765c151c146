/*
 * Holds one hourly usage record, using the same snake_case names for its properties in both JSON
 * and XML.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomCrcUsage
    {
        [XmlElement(ElementName = "hour")]
        [JsonProperty("hour")]
        public string Hour { get; set; }

        [JsonProperty("max_usage")]
        [XmlElement(ElementName = "max_usage")]
        public int MaxUsage { get; set; }

        [JsonProperty("total_usage")]
        [XmlElement(ElementName = "total_usage")]
        public int TotalUsage { get; set; }
    }
}
