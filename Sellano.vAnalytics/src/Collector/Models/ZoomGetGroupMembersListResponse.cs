/*
 * Carries group members added to the inherited list fields; XML reads them from inside the members
 * wrapper element.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomGetGroupMembersListResponse : ZoomBaseListResponse
    {
        [JsonProperty("members")]
        [XmlArrayItem("memeber")]
        [XmlArray("members")]
        public List<ZoomGroupMember> Members { get; set; }
    }
}
