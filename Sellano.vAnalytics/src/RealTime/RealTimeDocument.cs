/*
 * Defines the frame classes that Json.NET writes for real-time output: every frame writes id,
 * status and type, error frames add errorMsg, and key and delta frames add data. The type value is
 * worked out from the runtime class name, and IsKeyFrame treats plain and error key frames as one
 * group.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellano.vAnalytics.RealTime
{

    internal abstract class RealTimeDocument
    {
        // SYSTEM OBJECT ID
        [JsonProperty(PropertyName = "id", Order = 1)]
        internal long SysId { get; set; }

        // COLLECTION STATUS
        [JsonProperty(PropertyName = "status", Order = 2)]
        internal string Status { get; set; }

        // TYPE
        [JsonProperty(PropertyName = "type", Order = 3)]
        internal string Type
        {
            get
            {
                string typeName = GetType().Name;

                // Error is tested first, so RealTimeErrorKeyFrame, whose name also contains Key,
                // reports error rather than key.
                if(typeName.Contains("Error"))
                    return "error";

                if (typeName.Contains("Key"))
                    return "key";

                if (typeName.Contains("Delta"))
                    return "delta";

                // Any class name without these three words, such as RealTimeHeartbeatFrame, falls
                // through to hb.
                return "hb";
            }
        }

        /// <summary>
        /// This is also true for RealTimeErrorKeyFrame, even though its type field reads error.
        /// </summary>
        internal bool IsKeyFrame
        {
            get { return this is RealTimeKeyFrame || this is RealTimeErrorKeyFrame; }
        }
    }

    /// <summary>
    /// A simple keep-alive message containing
    /// the system id and collection status.
    /// </summary>
    internal sealed class RealTimeHeartbeatFrame : RealTimeDocument
    {
    }

    /// <summary>
    /// Order 5 comes after type's 3 and skips 4, because errorMsg appears only on error frames,
    /// which never carry data.
    /// </summary>
    internal abstract class RealTimeNormalFrame : RealTimeDocument
    {
        // COLLECTION ARBITRARY DATA
        [JsonProperty(PropertyName = "data", Order = 5)]
        internal IDictionary<string, object> Data { get; set; }
    }

    /// <summary>
    /// A force-refresh data collection frame.
    /// </summary>
    internal sealed class RealTimeKeyFrame : RealTimeNormalFrame
    {     
    }

    internal sealed class RealTimeDeltaFrame : RealTimeNormalFrame
    {
    }

    internal abstract class RealTimeErrorFrame : RealTimeDocument
    {
        // COLLECTION ERROR
        [JsonProperty(PropertyName = "errorMsg", Order = 4)]
        internal string ErrorMsg { get; set; }
    }

    internal sealed class RealTimeErrorHeartbeatFrame : RealTimeErrorFrame
    {
    }

    internal sealed class RealTimeErrorDeltaFrame : RealTimeErrorFrame
    {
    }

    internal sealed class RealTimeErrorKeyFrame : RealTimeErrorFrame
    {
    }
}
