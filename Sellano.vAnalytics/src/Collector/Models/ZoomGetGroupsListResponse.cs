/*
 * Carries the list of groups with a record count; it declares total_records itself instead of
 * inheriting a list base, and XML nests each group under groups.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomGetGroupsListResponse
    {
        [JsonProperty("total_records")]
        [XmlElement(ElementName = "total_records")]
        public int TotalRecords { get; set; }

        [XmlArray("groups")]
        [XmlArrayItem("group")]
        [JsonProperty("groups")]
        public List<ZoomGroup> Groups { get; set; }
    }
}
