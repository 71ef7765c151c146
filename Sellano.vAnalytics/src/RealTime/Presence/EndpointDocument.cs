/*
 * Serializes an endpoint's numeric id and status string to JSON under the keys "id" and "status",
 * written in that order.
 */
using Newtonsoft.Json;

namespace Sellano.vAnalytics.RealTime.Presence
{
    internal sealed class EndpointDocument
    {
        // SYSTEM OBJECT ID
        [JsonProperty(PropertyName = "id", Order = 1)]
        internal long Id { get; set; }

        // ENDPOINT STATUS STRING
        [JsonProperty(PropertyName = "status", Order = 2)]
        internal string Status { get; set; }
    }
}
