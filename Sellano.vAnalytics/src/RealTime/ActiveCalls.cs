/*
 * Defines the JSON payload for a live-call snapshot. An ActiveCallsDetail holds a call count and
 * an array of ActiveCall entries, each with per-direction Channel statistics. ToJson serializes
 * the whole tree in one pass and leaves out null members.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Sellano.vAnalytics.RealTime
{
    public class ActiveCallsDetail
    {
        [JsonProperty(PropertyName = "id")]
        public long Id;
        [JsonProperty(PropertyName = "type")]
        public string Type;
        [JsonProperty(PropertyName = "recordType")]
        public string RecordType;

        public int CallsNow;

        public ActiveCall[] Calls;

        public ActiveCallsDetail()
        {
            // Set here so every new detail carries this record tag unless a caller overwrites it.
            RecordType = "active-call";
        }

        public string ToJson()
        {
            var sw = new StringWriter();
            // Ignoring nulls drops unset members, such as a null Bitrate or a missing channel,
            // instead of writing them as null.
            var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
            serializer.Serialize(sw, this);
            return sw.ToString();
        }
    }

    public class ActiveCall
    {
        [JsonProperty(PropertyName = "id")]
        public string Id;
        public string SourceAlias;
        public string DestinationAlias;
        public int? Bitrate;
        public string Presentation;
        public string Protocol;
        public DateTimeOffset StartTime;
        public bool MediaRouted;

        public Channel TxVideo;
        public Channel RxVideo;
        public Channel TxAudio;
        public Channel RxAudio;
        public Channel TxPresentation;
        public Channel RxPresentation;
        [JsonIgnore]
        internal DateTime LastUpdatedTime;
    }
}
