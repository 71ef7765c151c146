// Stand-in for the EWS Managed API's items, addresses and properties (Microsoft.Exchange.WebServices.Data).
// An item is read from its mailbox's element in the calendar data file that CalendarStore.cs describes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Items are built from the appointment elements of the data file. Bind opens the store, picks
    /// the acting mailbox and constructs an Appointment, whose Read copies the element's attributes
    /// and child elements into its properties. Each Load opens the store again and fetches the
    /// element afresh by mailbox and id, so it sees the file as it is now. Extended properties are
    /// held only after a Load with a property set that names them, and they are decoded from
    /// Base64.
    /// </summary>
    public enum MailboxType
    {
        Mailbox,
        PublicGroup
    }

    public enum MeetingResponseType
    {
        Unknown,
        Organizer,
        Tentative,
        Accept,
        Decline,
        NoResponseReceived
    }

    public class EmailAddress
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public string RoutingType { get; set; }

        public MailboxType MailboxType { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
        }
    }

    /// <summary>
    /// An attendee or resource of a meeting with its response. (Not named Attendee: the collector
    /// has its own Attendee and imports this namespace beside it.)
    /// </summary>
    public class MeetingAttendee : EmailAddress
    {
        public MeetingResponseType ResponseType { get; set; }
    }

    public sealed class AttendeeCollection : Collection<MeetingAttendee>
    {
    }

    public sealed class MessageBody
    {
        public string Text { get; set; }
    }

    public sealed class Mailbox
    {
        public Mailbox(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }

    public sealed class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }
    }

    /// <summary>
    /// Only IdOnly exists in this stub; the EWS Managed API also has FirstClassProperties.
    /// </summary>
    public enum BasePropertySet
    {
        IdOnly
    }

    public enum DefaultExtendedPropertySet
    {
        Meeting
    }

    public enum MapiPropertyType
    {
        Binary
    }

    /// <summary>A MAPI property by property set and id, stored as &lt;property set=".." id=".."&gt; in the data file.</summary>
    public sealed class ExtendedPropertyDefinition
    {
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Id = id;
            MapiType = mapiType;
        }

        public DefaultExtendedPropertySet PropertySet { get; private set; }

        public int Id { get; private set; }

        public MapiPropertyType MapiType { get; private set; }

        /// <summary>The property's text in the item's element (Base64 for Binary), or null.</summary>
        internal string TextIn(XElement item)
        {
            var property = item.Elements("property").FirstOrDefault(p => (string)p.Attribute("set") == PropertySet.ToString() && ParseId((string)p.Attribute("id")) == Id);
            return property == null ? null : property.Value.Trim();
        }

        private static int ParseId(string id)
        {
            return id.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(id.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(id, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Which properties a Bind or Load fetches: the id, plus the extended properties added.</summary>
    public sealed class PropertySet
    {
        internal readonly List<ExtendedPropertyDefinition> ExtendedProperties = new List<ExtendedPropertyDefinition>();

        /// <summary>
        /// The base set argument is ignored in this stub, unlike the EWS Managed API, which keeps
        /// it as the set's BasePropertySet and loads those properties too.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet)
        {
        }

        public void Add(ExtendedPropertyDefinition property)
        {
            ExtendedProperties.Add(property);
        }
    }

    public class Item
    {
        private readonly Dictionary<ExtendedPropertyDefinition, object> _extendedProperties = new Dictionary<ExtendedPropertyDefinition, object>();

        internal Item(ExchangeService service, string mailbox, XElement element)
        {
            Service = service;
            Mailbox = mailbox;
            Id = new ItemId((string)element.Attribute("id"));
            Read(element);
        }

        internal ExchangeService Service { get; private set; }

        /// <summary>Address of the mailbox that holds this copy.</summary>
        internal string Mailbox { get; private set; }

        public ItemId Id { get; private set; }

        public string Subject { get; set; }

        public MessageBody Body { get; set; }

        public DateTime LastModifiedTime { get; private set; }

        internal virtual void Read(XElement element)
        {
            Subject = (string)element.Attribute("subject");
            var body = element.Element("body");
            Body = body == null ? null : new MessageBody { Text = body.Value };
            LastModifiedTime = CalendarStore.ToDateTime((string)element.Attribute("modified"));
        }

        /// <summary>Reads the item's properties again from its mailbox.</summary>
        public void Load()
        {
            Read(Fetch());
        }

        /// <summary>Reads the extended properties of the set; other properties keep their values.</summary>
        public void Load(PropertySet propertySet)
        {
            var element = Fetch();
            foreach (var definition in propertySet.ExtendedProperties)
            {
                var text = definition.TextIn(element);
                if (text == null)
                    _extendedProperties.Remove(definition);
                else
                    _extendedProperties[definition] = Convert.FromBase64String(text);
            }
        }

        /// <summary>The value of an extended property that a Load fetched and the item has.</summary>
        public bool TryGetProperty(ExtendedPropertyDefinition propertyDefinition, out object value)
        {
            return _extendedProperties.TryGetValue(propertyDefinition, out value);
        }

        private XElement Fetch()
        {
            return CalendarStore.FindAppointment(CalendarStore.Open(Service).ActingMailbox(Service, Mailbox), Id.UniqueId);
        }
    }

    public class Appointment : Item
    {
        internal Appointment(ExchangeService service, string mailbox, XElement element) : base(service, mailbox, element)
        {
        }

        /// <summary>
        /// Start, End and Location have private setters in this stub, so they cannot be set as they
        /// can in the EWS Managed API, where they are writable.
        /// </summary>
        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public string Location { get; private set; }

        public string ICalUid { get; private set; }

        public DateTime? ICalRecurrenceId { get; private set; }

        public bool IsRecurring { get; private set; }

        public bool IsCancelled { get; private set; }

        public EmailAddress Organizer { get; private set; }

        public AttendeeCollection RequiredAttendees { get; private set; }

        public AttendeeCollection OptionalAttendees { get; private set; }

        public AttendeeCollection Resources { get; private set; }

        /// <summary>The appointment with this id in the mailbox the service acts for.</summary>
        public static Appointment Bind(ExchangeService service, ItemId id)
        {
            var mailbox = CalendarStore.Open(service).ActingMailbox(service, null);
            return new Appointment(service, (string)mailbox.Attribute("address"), CalendarStore.FindAppointment(mailbox, id.UniqueId));
        }

        internal override void Read(XElement element)
        {
            base.Read(element);
            Start = CalendarStore.ToDateTime((string)element.Attribute("start"));
            End = CalendarStore.ToDateTime((string)element.Attribute("end"));
            Location = (string)element.Attribute("location");
            ICalUid = (string)element.Attribute("uid");
            var recurrenceId = (string)element.Attribute("recurrenceId");
            ICalRecurrenceId = recurrenceId == null ? (DateTime?)null : CalendarStore.ToDateTime(recurrenceId);
            IsRecurring = recurrenceId != null;
            IsCancelled = (bool?)element.Attribute("cancelled") ?? false;
            var organizer = element.Element("organizer");
            Organizer = organizer == null ? null : new EmailAddress { Name = (string)organizer.Attribute("name") ?? "", Address = (string)organizer.Attribute("address"), RoutingType = "SMTP" };
            RequiredAttendees = Attendees(element, "required");
            OptionalAttendees = Attendees(element, "optional");
            Resources = Attendees(element, "resource");
        }

        private static AttendeeCollection Attendees(XElement element, string name)
        {
            var attendees = new AttendeeCollection();
            foreach (var attendee in element.Elements(name))
            {
                var response = (string)attendee.Attribute("response");
                attendees.Add(new MeetingAttendee
                {
                    Name = (string)attendee.Attribute("name") ?? "",
                    Address = (string)attendee.Attribute("address"),
                    RoutingType = "SMTP",
                    ResponseType = response == null ? MeetingResponseType.NoResponseReceived : (MeetingResponseType)Enum.Parse(typeof(MeetingResponseType), response, true)
                });
            }
            return attendees;
        }
    }
}
