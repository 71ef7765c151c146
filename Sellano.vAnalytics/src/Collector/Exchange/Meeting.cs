/*
 * Holds one Exchange calendar meeting and decides whether two snapshots of it count as unchanged.
 * SameAs chains Id, Name, schedule and participant checks, and it stops at the first difference.
 * The schedule checks allow five seconds of slack on each end. Analyze must run after Attendees is
 * filled: it derives the internal, external and resource counts and the comma-joined address and
 * name lists. Equality and hashing use Id alone, so hashed collections treat two snapshots with
 * the same Id as one meeting even when SameAs reports a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellano.vAnalytics.RDS;
using NLog;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Sellano.vAnalytics.Collector.Exchange
{
    public class Meeting : IComparable<Meeting>
    {
        public string Id;
        public string RoomId;
        public string Name;
        public string Description;
        public string Status;
        public DateTime ModifiedTime;
        public DateTime Start;
        public DateTime End;
        public List<string> Participants;
        
        [XmlIgnore]
        public List<string> ExtParticipants;

        public bool Recurring;
        public string Organizer;
        public string OrganizerId;
        public string DialInAddress;

        [IgnoreDataMember]
        public string RecurrenceId;

        [IgnoreDataMember]
        public List<Attendee> Attendees;
        
        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsDeleted;
        
        [IgnoreDataMember]
        [XmlIgnore]
        public object Data;
        
        [XmlIgnore]
        [IgnoreDataMember]
        public string GuestPin;
        
        [IgnoreDataMember]
        [XmlIgnore]
        public string HostPin;
        
        [XmlIgnore]
        [IgnoreDataMember]
        public string Extension;
        
        [XmlIgnore]
        [IgnoreDataMember]
        public int InternalParticipantCount;

        [IgnoreDataMember]
        [XmlIgnore]
        public int ExternalParticipantCount;

        [IgnoreDataMember]
        [XmlIgnore]
        public int ResourceParticipantCount;

        [Obsolete]
        [IgnoreDataMember]
        [XmlIgnore]
        public String PartcipantAddressList;
        
        [XmlIgnore]
        [IgnoreDataMember]
        public String ParticipantAddressList;
        
        [XmlIgnore]
        [IgnoreDataMember]
        public String PartcipantNameList;
        
        [IgnoreDataMember]
        [XmlIgnore]
        public String ParticipantNameList;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Two times count as the same only when they differ by strictly less than this five-second
        /// span.
        /// </summary>
        private static readonly TimeSpan ToleranceInterval = new TimeSpan(0,0,5);

        /// <summary>
        /// Both participant lists start empty, so the comparisons can call Count and Contains on a
        /// fresh instance.
        /// </summary>
        public Meeting()
        {
            Participants = new List<string>();
            ExtParticipants = new List<string>();
        }

        public bool IsObsolete()
        {
            // True only for a one-off meeting whose End lies before the local current time; a
            // recurring meeting never counts as obsolete here.
            return (!Recurring) && (DateTime.Now > End);
        }

        [XmlIgnore]
        public int DurationMinutes
        {
            get
            {
                // The cast truncates toward zero, so a meeting of 90 minutes 50 seconds yields 90.
                return (int)(End - Start).TotalMinutes;
            }
        }

        /// <summary>
        /// Id and Name use exact, case-sensitive equality, and each later check runs only if the
        /// earlier ones passed.
        /// </summary>
        public bool SameAs(Meeting meeting2)
        {
            if (!Id.Equals(meeting2.Id))
                return false;
            if (!Name.Equals(meeting2.Name))
                return false;
            if (!SameSchedule(meeting2))
                return false;
            if (!SameParticipants(meeting2))
                return false;
            if (!SameExtParticipants(meeting2))
                return false;
            return true;
        }
        private bool SameExtParticipants(Meeting meeting2)
        {
            try
            {
                // Checks one direction only: the result is false when an entry of this meeting's
                // list is absent from meeting2's. Entries found only in meeting2 leave the result
                // true, and a null list here counts as a match.
                var result = ExtParticipants != null && ExtParticipants.Any(ext => meeting2.ExtParticipants.Contains(ext) == false);
                if (result)
                    return false;
            }
            catch (Exception) //probably something went wrong during the email addresses resolution => defensive behavior
            {
                return false;
            }
            return true;
        }
        
        public bool SameParticipants(Meeting meeting2)
        {
            try
            {
                // After the counts match, both lists are sorted in place and compared position by
                // position, so ["b","a"] matches ["a","b"]. The sort reorders the Participants of
                // both meetings. Any exception, such as a null list, is logged and treated as a
                // difference.
                if (Participants.Count != meeting2.Participants.Count)
                    return false;
                List<string> p1 = Participants, p2 = meeting2.Participants;
                p1.Sort();
                p2.Sort();
                // compare the arrays:
                for (var i = 0; i < p1.Count; i++)
                    if (!p1[i].Equals(p2[i]))
                        return false;
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Cannot compare participants");
                return false;
            }
            return true;
        }

        private bool SameSchedule(Meeting meeting2)
        {
            return SameStartTime(meeting2) && EventsCloseEnough(End, meeting2.End);
        }

        public bool SameStartTime(Meeting meeting2)
        {
            return EventsCloseEnough(Start, meeting2.Start);
        }

        private bool EventsCloseEnough(DateTime time1, DateTime time2)
        {
            //normalze the seconds
            return (time1 - time2).Duration() < ToleranceInterval;
        }

        public int CompareTo(Meeting other)
        {
            return Id.CompareTo(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Only an exact Meeting can be equal, not a subclass; the typed overload then compares
            // Id.
            if (obj.GetType() != typeof(Meeting))
                return false;
            return Equals((Meeting)obj);
        }

        public bool Equals(Meeting other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // The static object.Equals treats two null Ids as equal, which agrees with GetHashCode
            // returning 0 for a null Id.
            return Equals(other.Id, Id);
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }

        /// <summary>
        /// This lookup and HasAttendee return false while Attendees is null; otherwise they match
        /// on exact string equality.
        /// </summary>
        public bool HasEndpoint(string endpointId)
        {
            if (Attendees == null)
                return false;
            return Attendees.Any(attendee => attendee.EndpointId == endpointId);
        }

        public bool HasAttendee(string address)
        {
            if (Attendees == null)
                return false;
            return Attendees.Any(attendee => attendee.Address == address);
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public int TotalPersonParticipantCount
        {
            get
            {
                // Resources are left out here and added back in TotalParticipantCount; both read
                // counters that stay zero until Analyze runs.
                return (InternalParticipantCount+ExternalParticipantCount);
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public int TotalParticipantCount
        {
            get
            {
                return (InternalParticipantCount+ExternalParticipantCount+ResourceParticipantCount);
            }
        }

        internal void Analyze(string vScheduleAcount)
        {
            // The domain is the text after the first '@'. If the account has no '@', IndexOf gives
            // -1, so Substring(0) keeps the whole string. Attendees must be non-null.
            string domain = vScheduleAcount.Substring(vScheduleAcount.IndexOf('@')+1);
            InternalParticipantCount = ExternalParticipantCount = ResourceParticipantCount = 0;
            //address = email format or name@domain
            System.Text.StringBuilder addressList = new System.Text.StringBuilder();
            System.Text.StringBuilder names = new System.Text.StringBuilder();
            foreach (var attendee in Attendees)
            {
                // Skips the scheduling account's own entry. Every other attendee is appended with
                // a trailing comma, so two attendees give "a,b,".
                if (attendee.Address == vScheduleAcount)
                    continue;
                addressList.Append(attendee.Address).Append(",");
                names.Append(attendee.Name).Append(",");
                // Resources are counted before the domain test, so a resource inside the domain
                // counts only as a resource.
                if (attendee.IsResource)
                {
                    ResourceParticipantCount++;
                }
                else
                {
                    // EndsWith here is case-sensitive, so an address whose letter case differs
                    // from the account's domain counts as external.
                    if (attendee.Address.EndsWith(domain))
                    {
                        InternalParticipantCount++;
                    }
                    else
                    {
                        ExternalParticipantCount++;
                    }
                }
            }

            // Both spellings of each list field receive the same string.
            ParticipantAddressList = PartcipantAddressList = addressList.ToString();
            ParticipantNameList = PartcipantNameList = names.ToString();
        }
    }

    /// <summary>
    /// One invitee as read by HasEndpoint, HasAttendee and Analyze; IsResource decides which
    /// counter Analyze raises.
    /// </summary>
    public class Attendee
    {
        public string Address;
        public string Name;
        public bool IsResource;
        public string EndpointId;
        public bool Declined;
    }
}
