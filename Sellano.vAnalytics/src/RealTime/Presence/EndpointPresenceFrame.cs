/*
 * Frames that are not heartbeats carry an "endpoints" array after the tag; a key frame adds
 * nothing beyond that.
 */
using Newtonsoft.Json;

namespace Sellano.vAnalytics.RealTime.Presence
{
    internal abstract class EndpointPresenceNormalFrame : EndpointPresenceDocument
    {
        /// <summary>
        /// Order 2 puts "endpoints" after "type", which has Order 1.
        /// </summary>
        [JsonProperty(Order = 2, PropertyName = "endpoints")]
        internal EndpointDocument[] Endpoints { get; set; }
    }

    internal sealed class EndpointPresenceKeyFrame : EndpointPresenceNormalFrame
    {
    }
}
