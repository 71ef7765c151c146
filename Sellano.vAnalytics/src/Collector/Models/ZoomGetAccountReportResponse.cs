/*
 * Carries an account report: meeting, participant and minute totals for the whole account, plus
 * one entry per user, added to the date-limited list fields it inherits.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellano.vAnalytics.Collector.Models
{
    public class ZoomGetAccountReportResponse : ZoomDateLimitedBaseListResponse
    {
        [JsonProperty("total_meetings")]
        [XmlElement(ElementName = "total_meetings")]
        public int TotalMeetings { get; set; }

        [JsonProperty("total_participants")]
        [XmlElement(ElementName = "total_participants")]
        public int TotalParticipants { get; set; }

        [XmlElement(ElementName = "total_meeting_minutes")]
        [JsonProperty("total_meeting_minutes")]
        public int TotalMeetingMinutes { get; set; }

        /// <summary>
        /// In XML the entries sit inside a users wrapper with one user element each, while JSON
        /// expects a plain array.
        /// </summary>
        [XmlArray("users")]
        [XmlArrayItem("user")]
        [JsonProperty("users")]
        public List<ZoomAccountReportUserEntry> Users { get; set; }
    }
}
