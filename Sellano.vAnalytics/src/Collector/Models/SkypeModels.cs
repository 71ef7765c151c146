/*
 * Data holders for collected call and meeting records. MonitorReport and EndpointSnapshotCQR group
 * an endpoint's status and its calls, and each EndpointCall carries six Channel slots. The Zoom
 * classes mirror snake_case JSON and XML field names, so one object can be filled by either
 * Newtonsoft.Json or XmlSerializer. Every timestamp is kept as the raw string it was read as, and
 * a read-only nullable DateTime beside it converts that string through ParseAsUtc on each read.
 * None of these types validates or parses anything itself.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.RealTime;

namespace Sellano.vAnalytics.Collector.Models
{
    /// <summary>
    /// Container for parsing a CQR for specific data bits.
    /// </summary>
    public class MonitorReport
    {
        /// <summary>
        /// Static, so one logger is shared by every report; it is used only for the trace line in
        /// the constructor.
        /// </summary>
        static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        // CQR Report Type
        //====================
        public string type;

        /// <summary>
        /// Typed as object, so any element type a caller builds is accepted. The list is stored by
        /// reference, so later changes by the caller show up here.
        /// </summary>
        public List<object> endpoints; 

        /// <summary>
        /// Stores both arguments exactly as given; null for either is accepted and not checked.
        /// </summary>
        public MonitorReport(string typeIn, List<object> endpointsIn)
        {
            logger.Trace("Starting monitor report...");
            type = typeIn;
            endpoints = endpointsIn;
        }
    } // end class


    /// <summary>
    /// One endpoint's state at a point in time: its id, status, reason text and the calls it
    /// currently has.
    /// </summary>
    public class EndpointSnapshotCQR
    {
        public long id; // endpoint id
        public string status;
        public string Reason;
        /// <summary>
        /// Computed from calls.Count on every read, so it always matches the list. Because calls is
        /// a public field, setting it to null makes this getter throw NullReferenceException.
        /// </summary>
        public int numCalls
        {
            get { return calls.Count; }
        } // Because 6.2 CQR has count and then list of calls
        public List<EndpointCall> calls;
        public string Presentation { get; set; }

        /// <summary>
        /// Parameterless form: status defaults to "None", Reason to an empty string, id stays 0 and
        /// the call list starts empty rather than null.
        /// </summary>
        public EndpointSnapshotCQR()
        {
            calls = new List<EndpointCall>();
            status = "None";
            Reason = "";
        }

        /// <summary>
        /// Same as the parameterless constructor, but the id, status and reason come from the
        /// caller and are stored unchecked.
        /// </summary>
        public EndpointSnapshotCQR(long epID, string statusIn, string statusReason)
        {
            calls = new List<EndpointCall>();
            status = statusIn;
            Reason = statusReason;
            id = epID;
        }
    }

    /// <summary>
    /// Marked for runtime serialization. All state is in public fields, so everything below is
    /// captured.
    /// </summary>
    [Serializable()]
    public class EndpointCall
    {
        /// <summary>
        /// Bitrate starts at -1 rather than 0. StartTime takes the local clock, not UTC, unlike the
        /// Zoom times parsed below. Protocol and the six channels are left at their default of
        /// null.
        /// </summary>
        public EndpointCall()
        {
            id = null;
            name = null;
            RemoteAddress = null;
            StartTime = DateTime.Now;
            Bitrate = -1;
            Presentation = null;
            CallType = null;
        }

        public string id;
        public string name;
        public string RemoteAddress;
        public int Bitrate;
        public string Presentation;
        public string CallType;
        public string Protocol;
        public DateTime StartTime;

        /// <summary>
        /// Transmit and receive channels for video, audio and presentation. Each stays null until a
        /// caller assigns it.
        /// </summary>
        public Channel TxVideo;
        public Channel RxVideo;
        public Channel TxAudio;
        public Channel RxAudio;
        public Channel TxPresentation;
        public Channel RxPresentation;
    }

    /// <summary>
    /// A meeting summary. Each property's XML element name and JSON name are identical, so both
    /// formats map onto the same members.
    /// </summary>
    public class ZoomMeeting
    {
        [XmlElement(ElementName = "uuid")]
        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [XmlElement(ElementName = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [XmlElement(ElementName = "host")]
        [JsonProperty("host")]
        public string Host { get; set; }

        [XmlElement(ElementName = "email")]
        [JsonProperty("email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "user_type")]
        [JsonProperty("user_type")]
        public string UserType { get; set; }

        /// <summary>
        /// Kept as text. The StartTime property below derives its value from this string, so
        /// setting this string is the only way to change the start time.
        /// </summary>
        [JsonProperty("start_time")]
        [XmlElement(ElementName = "start_time")]
        public string StringStartTime { get; set; }

        /// <summary>
        /// Get-only and ignored by both serializers, so it is never written out or read in. A null
        /// or empty string yields null; any other value is passed to ParseAsUtc again on every
        /// access, with no caching.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public DateTime? StartTime
        {
            get
            {
                if (!string.IsNullOrEmpty(StringStartTime))
                    return StringStartTime.ParseAsUtc();
                return null;
            }
        }

        [JsonProperty("end_time")]
        [XmlElement(ElementName = "end_time")]
        public string StringEndTime { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public DateTime? EndTime
        {
            get
            {
                if (!string.IsNullOrEmpty(StringEndTime))
                    return StringEndTime.ParseAsUtc();
                return null;
            }
        }

        /// <summary>
        /// Left as a string; no numeric or TimeSpan form is derived from it.
        /// </summary>
        [JsonProperty("duration")]
        [XmlElement(ElementName = "duration")]
        public string Duration { get; set; }

        [JsonProperty("participants_count")]
        [XmlElement(ElementName = "participants_count")]
        public int ParticipantsCount { get; set; }

        [XmlElement(ElementName = "has_pstn")]
        [JsonProperty("has_pstn")]
        public bool HasPstn { get; set; }

        [XmlElement(ElementName = "has_voip")]
        [JsonProperty("has_voip")]
        public bool HasVoip { get; set; }

        [XmlElement(ElementName = "has_3rd_party_audio")]
        [JsonProperty("has_3rd_party_audio")]
        public bool HasThirdPartyAudio { get; set; }

        [JsonProperty("has_video")]
        [XmlElement(ElementName = "has_video")]
        public bool HasVideo { get; set; }

        [XmlElement(ElementName = "has_screen_share")]
        [JsonProperty("has_screen_share")]
        public bool HasScreenShare { get; set; }

        [JsonProperty("recording")]
        [XmlElement(ElementName = "recording")]
        public int Recording { get; set; }
    }

    /// <summary>
    /// A meeting plus paging values and the participant list. Webinar types inherit this shape
    /// unchanged.
    /// </summary>
    public class ZoomDetailedMeeting : ZoomMeeting
    {
        [XmlElement(ElementName = "page_count")]
        [JsonProperty("page_count")]
        public int PageCount { get; set; }

        [XmlElement(ElementName = "page_number")]
        [JsonProperty("page_number")]
        public int PageNumber { get; set; }

        [XmlElement(ElementName = "page_size")]
        [JsonProperty("page_size")]
        public int PageSize { get; set; }

        /// <summary>
        /// In XML the list is wrapped as a participants element holding one participant element per
        /// entry. It stays null when the input has no such field.
        /// </summary>
        [JsonProperty("participants")]
        [XmlArray("participants")]
        [XmlArrayItem("participant")]
        public List<ZoomParticipant> Participants { get; set; }
    }

    /// <summary>
    /// Adds no members; it exists only as a separate type with the meeting shape.
    /// </summary>
    public class ZoomWebinar : ZoomMeeting
    {
    }

    public class ZoomDetailedWebinar : ZoomDetailedMeeting
    {
    }

    /// <summary>
    /// One attendee with join and leave times and a series of quality samples.
    /// </summary>
    public class ZoomParticipant
    {
        [XmlElement(ElementName = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [XmlElement(ElementName = "user_id")]
        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [XmlElement(ElementName = "user_name")]
        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [XmlElement(ElementName = "device")]
        [JsonProperty("device")]
        public string Device { get; set; }

        [XmlElement(ElementName = "ip_address")]
        [JsonProperty("ip_address")]
        public string IpAddress { get; set; }

        [XmlElement(ElementName = "cn")]
        [JsonProperty("cn")]
        public string Cn { get; set; }

        [XmlElement(ElementName = "city")]
        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("version")]
        [XmlElement(ElementName = "version")]
        public string Version { get; set; }

        [JsonProperty("join_time")]
        [XmlElement(ElementName = "join_time")]
        public string StringJoinTime { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public DateTime? JoinTime
        {
            get
            {
                // Same rule as the meeting times: null or empty gives null, otherwise the string
                // is parsed on each read.
                if (!string.IsNullOrEmpty(StringJoinTime))
                    return StringJoinTime.ParseAsUtc();
                return null;
            }
        }

        [XmlElement(ElementName = "leave_time")]
        [JsonProperty("leave_time")]
        public string StringLeaveTime { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public DateTime? LeaveTime
        {
            get
            {
                if (!string.IsNullOrEmpty(StringLeaveTime))
                    return StringLeaveTime.ParseAsUtc();
                return null;
            }
        }

        /// <summary>
        /// In XML each sample is a qos element inside a user_qos wrapper. In JSON it is a plain
        /// array.
        /// </summary>
        [JsonProperty("user_qos")]
        [XmlArray("user_qos")]
        [XmlArrayItem("qos")]
        public List<ZoomUserQos> UserQos { get; set; }
    }

    /// <summary>
    /// Quality figures for one audio direction. Every value stays a string, so a consumer that
    /// needs numbers must parse them itself.
    /// </summary>
    public class ZoomAudioQos
    {
        [XmlElement(ElementName = "bitrate")]
        [JsonProperty("bitrate")]
        public string Bitrate { get; set; }

        [JsonProperty("latency")]
        [XmlElement(ElementName = "latency")]
        public string Latency { get; set; }

        [JsonProperty("jitter")]
        [XmlElement(ElementName = "jitter")]
        public string Jitter { get; set; }

        [XmlElement(ElementName = "avg_loss")]
        [JsonProperty("avg_loss")]
        public string AvgLoss { get; set; }

        [XmlElement(ElementName = "max_loss")]
        [JsonProperty("max_loss")]
        public string MaxLoss { get; set; }
    }

    /// <summary>
    /// Inherits the five audio figures and adds resolution and frame rate. The property is named
    /// Framerate, but it maps to frame_rate.
    /// </summary>
    public class ZoomVideoQos : ZoomAudioQos
    {
        [JsonProperty("resolution")]
        [XmlElement(ElementName = "resolution")]
        public string Resolution { get; set; }

        [JsonProperty("frame_rate")]
        [XmlElement(ElementName = "frame_rate")]
        public string Framerate { get; set; }
    }
    
    /// <summary>
    /// Adds nothing to the video figures; screen-share samples use this type.
    /// </summary>
    public class ZoomAsQos : ZoomVideoQos
    {
    }

    /// <summary>
    /// CPU figures as strings, split into the app's own minimum, average and maximum and the
    /// system-wide maximum.
    /// </summary>
    public class ZoomCpuUsage
    {
        [JsonProperty("zoom_min_cpu_usage")]
        [XmlElement(ElementName = "zoom_min_cpu_usage")]
        public string ZoomMinCpuUsage { get; set; }

        [XmlElement(ElementName = "zoom_avg_cpu_usage")]
        [JsonProperty("zoom_avg_cpu_usage")]
        public string ZoomAvgCpuUsage { get; set; }

        [JsonProperty("zoom_max_cpu_usage")]
        [XmlElement(ElementName = "zoom_max_cpu_usage")]
        public string ZoomMaxCpuUsage { get; set; }

        [XmlElement(ElementName = "system_max_cpu_usage")]
        [JsonProperty("system_max_cpu_usage")]
        public string SystemMaxCpuUsage { get; set; }
    }

    /// <summary>
    /// Has the same fields as ZoomParticipant minus Id, but it does not inherit from it, so a
    /// change to one type must be copied to the other by hand.
    /// </summary>
    public class ZoomMeetingUser
    {
        [JsonProperty("user_id")]
        [XmlElement(ElementName = "user_id")]
        public string UserId { get; set; }

        [XmlElement(ElementName = "user_name")]
        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [XmlElement(ElementName = "device")]
        [JsonProperty("device")]
        public string Device { get; set; }

        [XmlElement(ElementName = "ip_address")]
        [JsonProperty("ip_address")]
        public string IpAddress { get; set; }

        [XmlElement(ElementName = "cn")]
        [JsonProperty("cn")]
        public string Cn { get; set; }

        [JsonProperty("city")]
        [XmlElement(ElementName = "city")]
        public string City { get; set; }

        [XmlElement(ElementName = "version")]
        [JsonProperty("version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "join_time")]
        [JsonProperty("join_time")]
        public string StringJoinTime { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? JoinTime
        {
            get
            {
                if (!string.IsNullOrEmpty(StringJoinTime))
                    return StringJoinTime.ParseAsUtc();
                return null;
            }
        }

        [XmlElement(ElementName = "leave_time")]
        [JsonProperty("leave_time")]
        public string StringLeaveTime { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? LeaveTime
        {
            get
            {
                if (!string.IsNullOrEmpty(StringLeaveTime))
                    return StringLeaveTime.ParseAsUtc();
                return null;
            }
        }

        /// <summary>
        /// The attributes are listed in a different order, but the mapping matches
        /// ZoomParticipant.UserQos.
        /// </summary>
        [XmlArrayItem("qos")]
        [XmlArray("user_qos")]
        [JsonProperty("user_qos")]
        public List<ZoomUserQos> UserQos { get; set; }
    }

    /// <summary>
    /// One quality sample taken at date_time, covering audio, video, screen share and CPU.
    /// </summary>
    public class ZoomUserQos
    {
        [XmlElement(ElementName = "date_time")]
        [JsonProperty("date_time")]
        public string StringDateTime { get; set; }

        /// <summary>
        /// Parsed on each read from StringDateTime; a missing or empty value gives null.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public DateTime? Date
        {
            get
            {
                if (!string.IsNullOrEmpty(StringDateTime))
                    return StringDateTime.ParseAsUtc();
                return null;
            }
        }

        /// <summary>
        /// Audio directions use the base type. The video and screen-share slots below use the
        /// derived types, which also read resolution and frame rate.
        /// </summary>
        [XmlElement(ElementName = "audio_input")]
        [JsonProperty("audio_input")]
        public ZoomAudioQos AudioInput { get; set; }

        [XmlElement(ElementName = "audio_output")]
        [JsonProperty("audio_output")]
        public ZoomAudioQos AudioOutput { get; set; }

        [XmlElement(ElementName = "video_input")]
        [JsonProperty("video_input")]
        public ZoomVideoQos VideoInput { get; set; }

        [XmlElement(ElementName = "video_output")]
        [JsonProperty("video_output")]
        public ZoomVideoQos VideoOutput { get; set; }

        [XmlElement(ElementName = "as_input")]
        [JsonProperty("as_input")]
        public ZoomAsQos AsInput { get; set; }

        [XmlElement(ElementName = "as_output")]
        [JsonProperty("as_output")]
        public ZoomAsQos AsOutput { get; set; }

        [XmlElement(ElementName = "cpu_usage")]
        [JsonProperty("cpu_usage")]
        public ZoomCpuUsage CpuUsage { get; set; }
    }

    /// <summary>
    /// A room record. Its status and meeting_id are plain strings and are not interpreted here.
    /// </summary>
    public class ZoomRoom
    {
        [JsonProperty("id")]
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }

        [JsonProperty("room_name")]
        [XmlElement(ElementName = "room_name")]
        public string RoomName { get; set; }

        [JsonProperty("email")]
        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "account_type")]
        [JsonProperty("account_type")]
        public string AccountType { get; set; }

        [XmlElement(ElementName = "passcode")]
        [JsonProperty("passcode")]
        public string Passcode { get; set; }

        [XmlElement(ElementName = "status")]
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("meeting_id")]
        [XmlElement(ElementName = "meeting_id")]
        public string MeetingId { get; set; }

        /// <summary>
        /// A single object despite the plural name. A JSON array here would not bind to this type.
        /// </summary>
        [JsonProperty("messages")]
        [XmlElement(ElementName = "messages")]
        public ZoomRoomMessage Messages { get; set; }
    }

    /// <summary>
    /// The room's last start time, its running time and the devices it has selected.
    /// </summary>
    public class ZoomRoomMessage
    {
        [XmlElement(ElementName = "last_started_time")]
        [JsonProperty("last_started_time")]
        public string StringLastStartedTime { get; set; }

        /// <summary>
        /// Uses the same empty-check and ParseAsUtc path as the other derived times.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public DateTime? LastStartedTime
        {
            get
            {
                if (!string.IsNullOrEmpty(StringLastStartedTime))
                    return StringLastStartedTime.ParseAsUtc();
                return null;
            }
        }

        /// <summary>
        /// Kept as raw text; nothing here converts it to a duration.
        /// </summary>
        [XmlElement(ElementName = "running_time")]
        [JsonProperty("running_time")]
        public string RunningTime { get; set; }

        [JsonProperty("selected_microphone")]
        [XmlElement(ElementName = "selected_microphone")]
        public string SelectedMicrophone { get; set; }

        [XmlElement(ElementName = "selected_speaker")]
        [JsonProperty("selected_speaker")]
        public string SelectedSpeaker { get; set; }

        [JsonProperty("selected_camera")]
        [XmlElement(ElementName = "selected_camera")]
        public string SelectedCamera { get; set; }
    }
}
