/*
 * Data-transfer shapes for Zoom REST payloads. Most properties carry a JsonProperty attribute and
 * an XmlElement or XmlArray attribute with the same wire name, so one class can be filled by
 * Newtonsoft.Json or by XmlSerializer. Timestamps are stored as the raw strings received. Each
 * timestamp has a companion read-only DateTime? property, marked JsonIgnore and XmlIgnore, that
 * parses the string on every read through DateTimeUtil.ParseAsUtc and returns null when the string
 * is null or empty. List responses share paging fields through ZoomBaseListResponse, date-bounded
 * ones add from/to through ZoomDateLimitedBaseListResponse, and ZoomMeetingsEqualityComparer lets
 * meeting collections be deduplicated by Id and Uuid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    #region Zoom API Models

    /// <summary>
    /// Element type of ZoomGetUsersListResponse.Users and the payload of
    /// ZoomGetUserDetailResponse.UserDetails.
    /// </summary>
    public class ZoomUser
    {
        [JsonProperty("email")]
        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [JsonProperty("id")]
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Kept as the raw string, so serializing the object writes back the original text;
        /// CreatedAtTime derives the parsed value from it.
        /// </summary>
        [JsonProperty("created_at")]
        [XmlElement(ElementName = "created_at")]
        public string StringCreatedAt { get; set; }

        /// <summary>
        /// Ignored by both serializers, so only the string form is written or read. The getter
        /// holds no cache, so each read parses StringCreatedAt again, and a null or empty string
        /// yields null without calling ParseAsUtc.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public DateTime? CreatedAtTime
        {
            get
            {
                return (!string.IsNullOrEmpty(StringCreatedAt) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringCreatedAt) : null);
            }
        }

        /// <summary>
        /// Bound to the "type" key and kept as an unparsed string, the same as ActivityType on the
        /// report and response classes below.
        /// </summary>
        [JsonProperty("type")]
        [XmlElement(ElementName = "type")]
        public string ActivityType { get; set; }

        [JsonProperty("first_name")]
        [XmlElement(ElementName = "first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        [XmlElement(ElementName = "last_name")]
        public string LastName { get; set; }

        [JsonProperty("pic_url")]
        [XmlElement(ElementName = "pic_url")]
        public string PicUrl { get; set; }

        /// <summary>
        /// Boolean flags from here on read as false when the key is missing from the payload,
        /// because Newtonsoft.Json and XmlSerializer leave unmatched members at their default.
        /// </summary>
        [JsonProperty("disable_chat")]
        [XmlElement(ElementName = "disable_chat")]
        public bool DisableChat { get; set; }

        [JsonProperty("disable_private_chat")]
        [XmlElement(ElementName = "disable_private_chat")]
        public bool DisablePrivateChat { get; set; }

        [JsonProperty("enable_e2e_encryption")]
        [XmlElement(ElementName = "enable_e2e_encryption")]
        public bool EnableE2EEncryption { get; set; }

        [JsonProperty("enable_silent_mode")]
        [XmlElement(ElementName = "enable_silent_mode")]
        public bool EnableSilentMode { get; set; }

        [JsonProperty("disable_group_hd")]
        [XmlElement(ElementName = "disable_group_hd")]
        public bool DisableGroupHd { get; set; }

        [JsonProperty("disable_recording")]
        [XmlElement(ElementName = "disable_recording")]
        public bool DisableRecording { get; set; }

        [JsonProperty("enable_cmr")]
        [XmlElement(ElementName = "enable_cmr")]
        public bool EnableCmr { get; set; }

        [JsonProperty("enable_auto_recording")]
        [XmlElement(ElementName = "enable_auto_recording")]
        public bool EnableAutoRecording { get; set; }

        [JsonProperty("enable_cloud_auto_recording")]
        [XmlElement(ElementName = "enable_cloud_auto_recording")]
        public bool EnableCloudAutoRecording { get; set; }

        /// <summary>
        /// Typed as int, unlike the boolean flags around it; an absent key leaves 0.
        /// </summary>
        [JsonProperty("verified")]
        [XmlElement(ElementName = "verified")]
        public int Verified { get; set; }

        /// <summary>
        /// Held as long, so values beyond the Int32 range fit; an absent key leaves 0.
        /// </summary>
        [JsonProperty("pmi")]
        [XmlElement(ElementName = "pmi")]
        public long Pmi { get; set; }

        /// <summary>
        /// The capacity fields are plain ints, and an absent key leaves 0, so a real 0 cannot be
        /// told apart from a missing value.
        /// </summary>
        [JsonProperty("meeting_capacity")]
        [XmlElement(ElementName = "meeting_capacity")]
        public int MeetingCapacity { get; set; }

        [JsonProperty("enable_webinar")]
        [XmlElement(ElementName = "enable_webinar")]
        public bool EnableWebinar { get; set; }

        [JsonProperty("webinar_capacity")]
        [XmlElement(ElementName = "webinar_capacity")]
        public int WebinarCapacity { get; set; }

        [JsonProperty("enable_large")]
        [XmlElement(ElementName = "enable_large")]
        public bool EnableLarge { get; set; }

        [JsonProperty("large_capacity")]
        [XmlElement(ElementName = "large_capacity")]
        public int LargeCapacity { get; set; }

        [JsonProperty("disable_feedback")]
        [XmlElement(ElementName = "disable_feedback")]
        public bool DisableFeedback { get; set; }

        [JsonProperty("disable_jbh_reminder")]
        [XmlElement(ElementName = "disable_jbh_reminder")]
        public bool DisableJbhReminder { get; set; }

        [JsonProperty("disable_cancel_meeting_notification")]
        [XmlElement(ElementName = "disable_cancel_meeting_notification")]
        public bool DisableCancelMeetingNotification { get; set; }

        [JsonProperty("enable_breakout_room")]
        [XmlElement(ElementName = "enable_breakout_room")]
        public bool EnableBreakoutRoom { get; set; }

        [JsonProperty("enable_polling")]
        [XmlElement(ElementName = "enable_polling")]
        public bool EnablePolling { get; set; }

        [JsonProperty("enable_annotation")]
        [XmlElement(ElementName = "enable_annotation")]
        public bool EnableAnnotation { get; set; }

        [JsonProperty("enable_auto_saving_chats")]
        [XmlElement(ElementName = "enable_auto_saving_chats")]
        public bool EnableAutoSavingChats { get; set; }

        [JsonProperty("enable_co_host")]
        [XmlElement(ElementName = "enable_co_host")]
        public bool EnableCoHost { get; set; }

        [JsonProperty("enable_enter_exit_chime")]
        [XmlElement(ElementName = "enable_enter_exit_chime")]
        public bool EnableEnterExitChime { get; set; }

        [JsonProperty("enable_remote_support")]
        [XmlElement(ElementName = "enable_remote_support")]
        public bool EnableRemoteSupport { get; set; }

        [JsonProperty("enable_file_transfer")]
        [XmlElement(ElementName = "enable_file_transfer")]
        public bool EnableFileTransfer { get; set; }

        [JsonProperty("enable_virtual_background")]
        [XmlElement(ElementName = "enable_virtual_background")]
        public bool EnableVirtualBackground { get; set; }

        [JsonProperty("enable_closed_caption")]
        [XmlElement(ElementName = "enable_closed_caption")]
        public bool EnableClosedCaption { get; set; }

        [JsonProperty("enable_far_end_camera_control")]
        [XmlElement(ElementName = "enable_far_end_camera_control")]
        public bool EnableFarEndCameraControl { get; set; }

        [JsonProperty("enable_share_dual_camera")]
        [XmlElement(ElementName = "enable_share_dual_camera")]
        public bool EnableShareDualCamera { get; set; }

        [JsonProperty("enable_phone_participants_password")]
        [XmlElement(ElementName = "enable_phone_participants_password")]
        public bool EnablePhoneParticipantsPassword { get; set; }

        [JsonProperty("enable_auto_delete_cmr")]
        [XmlElement(ElementName = "enable_auto_delete_cmr")]
        public bool EnableAutoDeleteCmr { get; set; }

        /// <summary>
        /// Kept as an int alongside the EnableAutoDeleteCmr flag above; the two are independent
        /// properties, and nothing here checks that they agree.
        /// </summary>
        [JsonProperty("auto_delete_cmr_days")]
        [XmlElement(ElementName = "auto_delete_cmr_days")]
        public int AutoDeleteCmrDays { get; set; }

        [JsonProperty("dept")]
        [XmlElement(ElementName = "dept")]
        public string Dept { get; set; }

        [JsonProperty("timezone")]
        [XmlElement(ElementName = "timezone")]
        public string Timezone { get; set; }

        /// <summary>
        /// Uses the camelCase key lastClientVersion, unlike the snake_case keys elsewhere in this
        /// class and unlike last_client_version in ZoomAccountReportUserEntry. Renaming either
        /// attribute changes which payload key fills the property.
        /// </summary>
        [JsonProperty("lastClientVersion")]
        [XmlElement(ElementName = "lastClientVersion")]
        public string LastClientVersion { get; set; }

        /// <summary>
        /// Also camelCase (lastLoginTime). LastLoginTime below parses it the same way CreatedAtTime
        /// parses its string.
        /// </summary>
        [JsonProperty("lastLoginTime")]
        [XmlElement(ElementName = "lastLoginTime")]
        public string StringLastLoginTime { get; set; }

        /// <summary>
        /// Parsed again on each read; returns null when StringLastLoginTime is null or empty.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public DateTime? LastLoginTime
        {
            get
            {
                return (!string.IsNullOrEmpty(StringLastLoginTime) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringLastLoginTime) : null);
            }
        }

        [JsonProperty("token")]
        [XmlElement(ElementName = "token")]
        public string Token { get; set; }

        [JsonProperty("zpk")]
        [XmlElement(ElementName = "zpk")]
        public string Zpk { get; set; }

        [JsonProperty("account_id")]
        [XmlElement(ElementName = "account_id")]
        public string AccountId { get; set; }

        [JsonProperty("vanity_url")]
        [XmlElement(ElementName = "vanity_url")]
        public string VanityUrl { get; set; }
    }

    /// <summary>
    /// TotalMembers is read from the payload, not computed from Members, so the two can differ. For
    /// example, when the members key is absent, Members stays null while TotalMembers may still be
    /// set.
    /// </summary>
    public class ZoomGroup 
    {
        [JsonProperty("group_id")]
        [XmlElement(ElementName = "group_id")]
        public string GroupId { get; set; }

        [JsonProperty("account_id")]
        [XmlElement(ElementName = "account_id")]
        public string AccountId { get; set; }

        [JsonProperty("name")]
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [JsonProperty("total_members")]
        [XmlElement(ElementName = "total_members")]
        public int TotalMembers { get; set; }

        /// <summary>
        /// For XML the list is wrapped in a members element with one child per item, and
        /// XmlArrayItem gives the child's name; JSON reads a plain array under members.
        /// </summary>
        [JsonProperty("members")]
        [XmlArray("members")]
        [XmlArrayItem("memeber")]
        public List<ZoomGroupMember> Members { get; set; }
    }

    /// <summary>
    /// One day of an aggregate report. It holds counters for new users, meetings, participants and
    /// meeting minutes, each an int that reads 0 when absent.
    /// </summary>
    public class ZoomDailyReportEntry
    {
        /// <summary>
        /// The Date property below parses this string with the same null-or-empty guard used by the
        /// other timestamp pairs.
        /// </summary>
        [JsonProperty("date")]
        [XmlElement(ElementName = "date")]
        public string StringDate { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? Date
        {
            get
            {
                return (!string.IsNullOrEmpty(StringDate) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringDate) : null);
            }
        }

        /// <summary>
        /// The singular key new_user maps to the plural property NewUsers, so the payload key must
        /// have exactly that spelling.
        /// </summary>
        [JsonProperty("new_user")]
        [XmlElement(ElementName = "new_user")]
        public int NewUsers { get; set; }

        [JsonProperty("meetings")]
        [XmlElement(ElementName = "meetings")]
        public int NumMeetings { get; set; }

        [JsonProperty("participants")]
        [XmlElement(ElementName = "participants")]
        public int NumParticipants { get; set; }

        [JsonProperty("meeting_minutes")]
        [XmlElement(ElementName = "meeting_minutes")]
        public int MeetingMinutes { get; set; }
    }

    /// <summary>
    /// Per-user row of an account report. It uses the same meetings, participants and
    /// meeting_minutes keys as ZoomDailyReportEntry, but is keyed by user_id and email.
    /// </summary>
    public class ZoomAccountReportUserEntry
    {
        [JsonProperty("user_id")]
        [XmlElement(ElementName = "user_id")]
        public string UserId { get; set; }

        [JsonProperty("email")]
        [XmlElement(ElementName = "email")]
        public string Email { get; set; }

        [JsonProperty("type")]
        [XmlElement(ElementName = "type")]
        public string ActivityType { get; set; }

        [JsonProperty("meetings")]
        [XmlElement(ElementName = "meetings")]
        public int NumMeetings { get; set; }

        [JsonProperty("participants")]
        [XmlElement(ElementName = "participants")]
        public int NumParticipants { get; set; }

        [JsonProperty("meeting_minutes")]
        [XmlElement(ElementName = "meeting_minutes")]
        public int MeetingMinutes { get; set; }

        [JsonProperty("last_client_version")]
        [XmlElement(ElementName = "last_client_version")]
        public string LastClientVersion { get; set; }

        /// <summary>
        /// This class reads the snake_case key last_login_time, whereas ZoomUser reads
        /// lastLoginTime, so the two classes do not bind the same login-time key.
        /// </summary>
        [JsonProperty("last_login_time")]
        [XmlElement(ElementName = "last_login_time")]
        public string StringLastLoginTime { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? LastLoginTime
        {
            get
            {
                return (!string.IsNullOrEmpty(StringLastLoginTime) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringLastLoginTime) : null);
            }
        }
    }

    /// <summary>
    /// One audio row that ties a meeting_id and phone_number to a host and department, with start
    /// and end times held as strings and parsed on demand.
    /// </summary>
    public class ZoomAudioReportUserEntry
    {
        [JsonProperty("meeting_id")]
        [XmlElement(ElementName = "meeting_id")]
        public string MeetingId { get; set; }

        [JsonProperty("phone_number")]
        [XmlElement(ElementName = "phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("type")]
        [XmlElement(ElementName = "type")]
        public string Type { get; set; }

        [JsonProperty("host_name")]
        [XmlElement(ElementName = "host_name")]
        public string HostName { get; set; }

        [JsonProperty("host_email")]
        [XmlElement(ElementName = "host_email")]
        public string HostEmail { get; set; }

        [JsonProperty("department")]
        [XmlElement(ElementName = "department")]
        public string Department { get; set; }

        [JsonProperty("start_time")]
        [XmlElement(ElementName = "start_time")]
        public string StringStartTime { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? StartTime
        {
            get
            {
                return (!string.IsNullOrEmpty(StringStartTime) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringStartTime) : null);
            }
        }

        [JsonProperty("end_time")]
        [XmlElement(ElementName = "end_time")]
        public string StringEndTime { get; set; }

        /// <summary>
        /// StartTime and EndTime are parsed independently, and Duration is read separately from the
        /// payload rather than derived from them.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public DateTime? EndTime
        {
            get
            {
                return (!string.IsNullOrEmpty(StringEndTime) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringEndTime) : null);
            }
        }

        [JsonProperty("duration")]
        [XmlElement(ElementName = "duration")]
        public int Duration { get; set; }

        /// <summary>
        /// Typed as double, so fractional values are kept; the other counters in this file are
        /// ints.
        /// </summary>
        [JsonProperty("total")]
        [XmlElement(ElementName = "total")]
        public double Total { get; set; }
    }

    public class ZoomUserReportEntry
    {
    }

    public class ZoomAudioReportEntry
    {
    }

    /// <summary>
    /// Error body with a numeric code and a text message, bound to the keys code and message; it
    /// has no base class here.
    /// </summary>
    public class ZoomError
    {
        [JsonProperty("code")]
        [XmlElement(ElementName = "code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        [XmlElement(ElementName = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Treats two meetings as the same when both Id and Uuid compare equal with ==. This lets LINQ
    /// Distinct or a HashSet collapse two entries with the same Id and Uuid into one.
    /// </summary>
    public class ZoomMeetingsEqualityComparer : IEqualityComparer<ZoomDetailedMeeting>
    {
        public bool Equals(ZoomDetailedMeeting x, ZoomDetailedMeeting y)
        {
            // A null on either side, including both null, gives false, so null entries never count
            // as duplicates of each other.
            if (x == null || y == null)
            {
                return false;
            }
            // Both keys must match, so two entries with the same Id but different Uuids stay
            // distinct.
            return x.Id == y.Id && x.Uuid == y.Uuid;
        }

        /// <summary>
        /// Hashes the (Id, Uuid) pair through Tuple, so items equal under Equals hash alike, as
        /// HashSet and Distinct require. The meeting argument must not be null because its members
        /// are read directly.
        /// </summary>
        public int GetHashCode(ZoomDetailedMeeting meeting)
        {
            return Tuple.Create(meeting.Id, meeting.Uuid).GetHashCode();
        }
    }

    #endregion API Models

    #region API Responses

    /// <summary>
    /// Paging envelope shared by list responses. page_count, page_number, page_size and
    /// total_records are copied from the payload as ints and are not checked against each other or
    /// against the length of a derived class's item list.
    /// </summary>
    public class ZoomBaseListResponse
    {
        [JsonProperty("page_count")]
        [XmlElement(ElementName = "page_count")]
        public int PageCount { get; set; }

        [JsonProperty("page_number")]
        [XmlElement(ElementName = "page_number")]
        public int PageNumber { get; set; }

        [JsonProperty("page_size")]
        [XmlElement(ElementName = "page_size")]
        public int PageSize { get; set; }

        [JsonProperty("total_records")]
        [XmlElement(ElementName = "total_records")]
        public int TotalRecords { get; set; }
    }

    /// <summary>
    /// Adds the from/to window to the paging envelope; the same pair is defined again in
    /// ZoomDateLimitedBaseResponse for responses without paging.
    /// </summary>
    public class ZoomDateLimitedBaseListResponse : ZoomBaseListResponse
    {
        [JsonProperty("from")]
        [XmlElement(ElementName = "from")]
        public string StringFrom { get; set; }

        /// <summary>
        /// From and To each parse their own string, so either may be null while the other has a
        /// value.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public DateTime? From
        {
            get
            {
                return (!string.IsNullOrEmpty(StringFrom) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringFrom) : null);
            }
        }

        [JsonProperty("to")]
        [XmlElement(ElementName = "to")]
        public string StringTo { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? To
        {
            get
            {
                return (!string.IsNullOrEmpty(StringTo) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringTo) : null);
            }
        }
    }

    /// <summary>
    /// Adds the type string. ZoomGetMeetingsListResponse and ZoomGetWebinarsListResponse both
    /// derive from it, so each carries paging, from/to and type.
    /// </summary>
    public class ZoomMeetingBaseResponse : ZoomDateLimitedBaseListResponse
    {
        [JsonProperty("type")]
        [XmlElement(ElementName = "type")]
        public string ActivityType { get; set; }
    }

    public class ZoomGetMeetingsListResponse : ZoomMeetingBaseResponse
    {
        [JsonProperty("meetings")]
        [XmlArray("meetings")]
        [XmlArrayItem("meeting")]
        public List<ZoomDetailedMeeting> Meetings  { get; set; }
    }

    /// <summary>
    /// Wraps one detailed meeting in a public field with no attributes, so both serializers use the
    /// member name MeetingDetails as the key or element name.
    /// </summary>
    public class ZoomGetMeetingDetailResponse
    {
        public ZoomDetailedMeeting MeetingDetails;
    }

    /// <summary>
    /// Webinar items are bound to the meetings key and meeting element, the same names used by
    /// ZoomGetMeetingsListResponse. The two classes differ only in the item type they build from
    /// that array.
    /// </summary>
    public class ZoomGetWebinarsListResponse : ZoomMeetingBaseResponse
    {
        [JsonProperty("meetings")]
        [XmlArray("meetings")]
        [XmlArrayItem("meeting")]
        public List<ZoomDetailedWebinar> Webinars { get; set; }
    }

    /// <summary>
    /// Like ZoomGetMeetingDetailResponse, this is an unattributed public field, so the name
    /// WebinarDetails is the key.
    /// </summary>
    public class ZoomGetWebinarDetailResponse
    {
        public ZoomDetailedWebinar WebinarDetails;
    }

    /// <summary>
    /// Paged list of rooms under zoom_rooms, with no from/to window, unlike the room detail
    /// response.
    /// </summary>
    public class ZoomGetZoomRoomsListResponse : ZoomBaseListResponse
    {
        [JsonProperty("zoom_rooms")]
        [XmlArray("zoom_rooms")]
        [XmlArrayItem("zoom_room")]
        public List<ZoomRoom> ZoomRooms { get; set; }
    }

    /// <summary>
    /// Room detail inherits both paging and the from/to window. It adds the room itself, the live
    /// meeting and past meetings; LiveMeetingDetails stays null when the payload has no
    /// live_meeting key.
    /// </summary>
    public class ZoomGetZoomRoomDetailResponse : ZoomDateLimitedBaseListResponse
    {
        [JsonProperty("zoom_room")]
        [XmlElement(ElementName = "zoom_room")]
        public ZoomRoom ZoomRoomDetails { get; set; }

        [JsonProperty("live_meeting")]
        [XmlElement(ElementName = "live_meeting")]
        public ZoomMeeting LiveMeetingDetails { get; set; }

        /// <summary>
        /// XML wraps past meetings in a past_meetings element with one meeting element each, the
        /// same item name the meeting list classes use.
        /// </summary>
        [JsonProperty("past_meetings")]
        [XmlArray("past_meetings")]
        [XmlArrayItem("meeting")]
        public List<ZoomMeeting>  PastMeetingsDetails { get; set; }
    }

    /// <summary>
    /// Header fields for one meeting and user, all strings, so values such as ip_address and
    /// version are kept verbatim without validation.
    /// </summary>
    public class ZoomQosBaseResponse
    {
        [JsonProperty("meeting_id")]
        [XmlElement(ElementName = "meeting_id")]
        public string MeetingId { get; set; }

        [JsonProperty("user_id")]
        [XmlElement(ElementName = "user_id")]
        public string UserId { get; set; }

        [JsonProperty("type")]
        [XmlElement(ElementName = "type")]
        public string ActivityType { get; set; }

        [JsonProperty("device")]
        [XmlElement(ElementName = "device")]
        public string Device { get; set; }

        [JsonProperty("ip_address")]
        [XmlElement(ElementName = "ip_address")]
        public string IpAddress { get; set; }

        [JsonProperty("cn")]
        [XmlElement(ElementName = "cn")]
        public string Cn { get; set; }

        [JsonProperty("city")]
        [XmlElement(ElementName = "city")]
        public string City { get; set; }

        [JsonProperty("version")]
        [XmlElement(ElementName = "version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Adds the per-user list under users; this class does not derive from the paging envelope.
    /// </summary>
    public class ZoomGetMeetingQoSResponse : ZoomQosBaseResponse
    {
        [JsonProperty("users")]
        [XmlArray("users")]
        [XmlArrayItem("user")]
        public List<ZoomMeetingUser> Users { get; set; }
    }

    /// <summary>
    /// Paged user list; Users stays null when the payload lacks a users key.
    /// </summary>
    public class ZoomGetUsersListResponse : ZoomBaseListResponse
    {
        [JsonProperty("users")]
        [XmlArray("users")]
        [XmlArrayItem("user")]
        public List<ZoomUser> Users  { get; set; }
    }

    /// <summary>
    /// Wraps a single ZoomUser; the property has no attributes, so the key and element name are
    /// UserDetails.
    /// </summary>
    public class ZoomGetUserDetailResponse
    {
        public ZoomUser UserDetails { get; set; }
    }

    /// <summary>
    /// Has the same from/to pair and parsing as ZoomDateLimitedBaseListResponse, but no paging
    /// fields. The two copies are separate, so a change to one does not reach the other.
    /// </summary>
    public class ZoomDateLimitedBaseResponse
    {
        [JsonProperty("from")]
        [XmlElement(ElementName = "from")]
        public string StringFrom { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? From
        {
            get
            {
                return (!string.IsNullOrEmpty(StringFrom) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringFrom) : null);
            }
        }

        [JsonProperty("to")]
        [XmlElement(ElementName = "to")]
        public string StringTo { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? To
        {
            get
            {
                return (!string.IsNullOrEmpty(StringTo) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringTo) : null);
            }
        }
    }

    /// <summary>
    /// Port usage over the from/to window, as a list of per-day entries under crc_ports_usage.
    /// </summary>
    public class ZoomGetCrcPortUsageResponse : ZoomDateLimitedBaseResponse
    {
        [JsonProperty("crc_ports_usage")]
        [XmlArray("crc_ports_usage")]
        [XmlArrayItem("crc_ports_day_usage")]
        public List<ZoomCrcPortsDayUsage> CrcPortsUsage { get; set; }
    }

    /// <summary>
    /// One day of port usage: the date_time string, parsed on demand into Date, and an inner list
    /// of usage entries under crc_ports_hour_usage.
    /// </summary>
    public class ZoomCrcPortsDayUsage
    {
        [JsonProperty("date_time")]
        [XmlElement(ElementName = "date_time")]
        public string StringDateTime { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime? Date
        {
            get
            {
                return (!string.IsNullOrEmpty(StringDateTime) ? (DateTime?)Sellano.Common.DateTimeUtil.ParseAsUtc(StringDateTime) : null);
            }
        }

        /// <summary>
        /// Shares the property name CrcPortsUsage with the outer response, but holds ZoomCrcUsage
        /// items rather than day entries.
        /// </summary>
        [JsonProperty("crc_ports_hour_usage")]
        [XmlArray("crc_ports_hour_usage")]
        [XmlArrayItem("usage")]
        public List<ZoomCrcUsage> CrcPortsUsage { get; set; }
    }

    #endregion API Responses
}
