/*
 * Wraps the single error object found under the "error" key, whether the payload is JSON or XML.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomErrorResponse
    {
        [JsonProperty("error")]
        [XmlElement(ElementName = "error")]
        public ZoomError ResponseError { get; set; }
    }
}
