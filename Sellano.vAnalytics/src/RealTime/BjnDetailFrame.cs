using Newtonsoft.Json;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Detail frame of BjnRealTimeCollector: the system id, the frame type ("detail-key" or
    /// "detail-delta"), the number of live meetings and the meetings themselves. Serialized to JSON
    /// under the same names as the Acano and Zoom detail frames of the same Vmr objects.
    /// </summary>
    internal sealed class BjnDetailFrame<TId, TType, TCallsNow, TVmrs>
    {
        public BjnDetailFrame(TId id, TType type, TCallsNow callsNow, TVmrs vmrs)
        {
            Id = id;
            Type = type;
            CallsNow = callsNow;
            Vmrs = vmrs;
        }

        [JsonProperty(PropertyName = "id")]
        public TId Id { get; private set; }

        [JsonProperty(PropertyName = "type")]
        public TType Type { get; private set; }

        public TCallsNow CallsNow { get; private set; }

        public TVmrs Vmrs { get; private set; }
    }
}
