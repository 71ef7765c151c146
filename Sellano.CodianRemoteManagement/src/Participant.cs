/*
 * Holds one call participant's details as strings and derives flags from them by exact comparison
 * with the constants declared here. The constructor fills the conference name, attendant id and
 * connect time with empty strings, marks the call incoming and sets the video codec to none. A new
 * participant therefore reads as audio-only and not outgoing until those properties are replaced.
 */
using System;

namespace Sellano.CodianRemoteManagement
{
    public class Participant
    {
        public const String CallStateConnected  = "connected";
        public const String CallStateAlerting   = "alerting";
        public const String CallStateDisconnected = "disconnected";
        public const String CallStateConnecting = "connecting";
        public const String CallStateDormant    = "dormant";

        public const String CallDirectionIncoming   = "incoming";
        public const String CallDirectionOutgoing   = "outgoing";

        public const String TypeAdHoc   = "ad_hoc";

        public const String OperationScopeActiveState = "activeState";

        public String ConferenceName            { get; set; } 
        public String AutoAttendantUniqueId     { get; set; } 
        public String Name                      { get; set; } 
        public String Type                      { get; set; } 
        public String Protocol                  { get; set; } 
        public String CallState                 { get; set; } 
        public String ConnectTime               { get; set; } 
        public String CallDirection             { get; set; }
        public String Address                   { get; set; } 
        public String DisplayName               { get; set; } 
        public String VideoTxCodec              { get; set; } 

        public Participant()
            : this("")
        {
        }

        public Participant(String name)
        {
            Name = name;
            ConferenceName = "";
            AutoAttendantUniqueId = "";
            ConnectTime = "";
            CallDirection = CallDirectionIncoming;
            VideoTxCodec = "none";
        }

        public bool IsAudioOnly { get { return VideoTxCodec.Equals("none"); } }
        public bool IsOutgoing  { get { return CallDirection.Equals(CallDirectionOutgoing); } }
        /// <summary>
        /// The constructor does not set CallState, so it must be assigned before IsAlerting or
        /// IsConnected is read; otherwise Equals is called on null and throws.
        /// </summary>
        public bool IsAlerting  { get { return CallState.Equals(CallStateAlerting); } }
        public bool IsConnected { get { return CallState.Equals(CallStateConnected); } }

    }
}
