// Stand-in for the EWS Managed API's calendar folder, views, searches and results (Microsoft.Exchange.WebServices.Data).
// A calendar folder is the appointments of one mailbox in the calendar data file that CalendarStore.cs describes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Serves one mailbox's appointments from the calendar data file: Bind resolves the mailbox,
    /// and FindAppointments and FindItems reread the file on each call, filtering by a time window
    /// or by an extended property.
    /// </summary>
    public enum WellKnownFolderName
    {
        Calendar
    }

    /// <summary>A well-known folder of a given mailbox.</summary>
    public sealed class FolderId
    {
        public FolderId(WellKnownFolderName folderName, string mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        public WellKnownFolderName FolderName { get; private set; }

        public string Mailbox { get; private set; }
    }

    /// <summary>Occurrences that overlap the window from StartDate to EndDate, in start order.</summary>
    public sealed class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public int? MaxItemsReturned { get; set; }
    }

    public sealed class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; private set; }
    }

    public sealed class FindItemsResults<TItem> where TItem : Item
    {
        internal FindItemsResults(IList<TItem> items)
        {
            Items = new Collection<TItem>(items);
        }

        public Collection<TItem> Items { get; private set; }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(XElement item);

        /// <summary>Items whose extended property equals the value (a Binary property compares as Base64 text).</summary>
        public sealed class IsEqualTo : SearchFilter
        {
            private readonly ExtendedPropertyDefinition _property;
            private readonly object _value;

            public IsEqualTo(ExtendedPropertyDefinition propertyDefinition, object value)
            {
                _property = propertyDefinition;
                _value = value;
            }

            internal override bool Matches(XElement item)
            {
                return _property.TextIn(item) == Convert.ToString(_value);
            }
        }
    }

    public sealed class CalendarFolder
    {
        private readonly ExchangeService _service;
        private readonly string _mailbox;

        private CalendarFolder(ExchangeService service, string mailbox)
        {
            _service = service;
            _mailbox = mailbox;
        }

        /// <summary>The calendar of the mailbox the service acts for (the impersonated one, else the account's own).</summary>
        public static CalendarFolder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet)
        {
            // The property set is ignored in this stub, unlike the EWS Managed API, where it
            // chooses which folder properties are loaded.
            var mailbox = CalendarStore.Open(service).ActingMailbox(service, null);
            return new CalendarFolder(service, (string)mailbox.Attribute("address"));
        }

        /// <summary>The calendar of the mailbox the folder id names.</summary>
        public static CalendarFolder Bind(ExchangeService service, FolderId id)
        {
            var mailbox = CalendarStore.Open(service).ActingMailbox(service, id.Mailbox);
            return new CalendarFolder(service, (string)mailbox.Attribute("address"));
        }

        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            var start = Local(view.StartDate);
            var end = Local(view.EndDate);
            var found = Appointments().Where(a => a.Start < end && a.End > start).OrderBy(a => a.Start);
            return new FindItemsResults<Appointment>((view.MaxItemsReturned.HasValue ? found.Take(view.MaxItemsReturned.Value) : found).ToList());
        }

        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view)
        {
            var mailbox = CalendarStore.Open(_service).ActingMailbox(_service, _mailbox);
            var found = mailbox.Elements("appointment").Where(searchFilter.Matches).Take(view.PageSize);
            return new FindItemsResults<Item>(found.Select(e => (Item)new Appointment(_service, _mailbox, e)).ToList());
        }

        private IEnumerable<Appointment> Appointments()
        {
            var mailbox = CalendarStore.Open(_service).ActingMailbox(_service, _mailbox);
            return mailbox.Elements("appointment").Select(e => new Appointment(_service, _mailbox, e)).ToList();
        }

        private static DateTime Local(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
        }
    }
}
