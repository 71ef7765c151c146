/*
 * Describes one group member: id, email, first and last name, and picture URL, all kept as strings
 * under the same snake_case keys in JSON and XML.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomGroupMember
    {
        [JsonProperty("id")]
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }

        [JsonProperty("email")]
        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "first_name")]
        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        [XmlElement(ElementName = "last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// Nothing here checks the format of the URL or the email.
        /// </summary>
        [JsonProperty("pic_url")]
        [XmlElement(ElementName = "pic_url")]
        public string PicUrl { get; set; }
    }
}
