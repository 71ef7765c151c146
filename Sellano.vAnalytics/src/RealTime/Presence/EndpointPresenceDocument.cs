/*
 * Gives every presence frame a JSON "type" tag taken from its runtime class name; a heartbeat
 * frame carries nothing but that tag.
 */
using Newtonsoft.Json;
using System;

namespace Sellano.vAnalytics.RealTime.Presence
{
    internal abstract class EndpointPresenceDocument
    {
        [JsonProperty(Order = 1, PropertyName = "type")]
        internal String Type
        {
            get
            {
                var typeName = GetType().Name;
                // "Key" is tested first, so EndpointPresenceKeyFrame gives "key" and
                // EndpointPresenceHeartbeatFrame falls through to "hb".
                return typeName.Contains("Key") ? "key" : typeName.Contains("Delta") ? "delta" : "hb";
            }
        }
    }

    internal sealed class EndpointPresenceHeartbeatFrame : EndpointPresenceDocument
    {

    }
}
