// Stand-in for the EWS Managed API's ExchangeService and its exceptions (Microsoft.Exchange.WebServices.Data).
// Requests are answered from the calendar data file that CalendarStore.cs describes.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>Exchange versions a service may ask for; the data file serves them all alike.</summary>
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1
    }

    public enum ConnectingIdType
    {
        SmtpAddress
    }

    /// <summary>The mailbox a service acts as, with the rights of its own account.</summary>
    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        public ConnectingIdType IdType { get; private set; }

        public string Id { get; private set; }
    }

    /// <summary>Accepts or refuses the URL that Autodiscover redirects to.</summary>
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public sealed class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public NetworkCredential Credentials { get; set; }

        public Uri Url { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        /// <summary>Sets Url to the EWS URL of the server that holds the mailbox of the address.</summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            Url = AutodiscoverService.FindEwsUrl(emailAddress, validateRedirectionUrlCallback);
        }

        public Collection<EmailAddress> GetRoomLists()
        {
            var store = CalendarStore.Open(this);
            return new Collection<EmailAddress>(store.RoomLists().Select(store.ToEmailAddress).ToList());
        }

        /// <summary>Members of a room list or group, one level deep: a nested group comes back as a PublicGroup member.</summary>
        public ExpandGroupResults ExpandGroup(string address)
        {
            var store = CalendarStore.Open(this);
            var group = store.FindGroup(address);
            if (group == null)
                throw new ServiceResponseException(string.Format("No results were found: {0}", address));
            return new ExpandGroupResults(group.Elements("member").Select(store.ToEmailAddress).ToList());
        }
    }

    public sealed class ExpandGroupResults
    {
        internal ExpandGroupResults(System.Collections.Generic.IList<EmailAddress> members)
        {
            Members = new Collection<EmailAddress>(members);
        }

        public Collection<EmailAddress> Members { get; private set; }

        public int Count
        {
            get { return Members.Count; }
        }
    }

    /// <summary>An error the server reported.</summary>
    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message) : base(message)
        {
        }
    }

    /// <summary>The request failed: server not reached, or credentials refused (401).</summary>
    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message) : base(message)
        {
        }
    }

    /// <summary>The server answered the request with an error (unknown mailbox, group or item).</summary>
    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponseException(string message) : base(message)
        {
        }
    }
}
