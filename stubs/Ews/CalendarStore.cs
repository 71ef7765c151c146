// Stand-in for the Exchange server behind the EWS Managed API (Microsoft.Exchange.WebServices):
// every request is answered from a calendar data file, read afresh on each request.
//
// Which file: <data folder>/<host of ExchangeService.Url>.xml, where the data folder is the
// environment variable EWS_DATA_DIR (the current directory when it is not set). So the URL
// https://mail.corp.test/EWS/Exchange.asmx is answered from $EWS_DATA_DIR/mail.corp.test.xml.
// Autodiscover looks for the file that holds a mailbox with the address asked for.
//
// The file:
//   <exchange>
//     <!-- a mailbox with a password is an account that can log in; others are rooms or people -->
//     <mailbox address="svc@corp.test" name="Service" password="secret"/>
//     <roomList address="rooms@corp.test" name="All rooms">      <!-- what GetRoomLists returns -->
//       <member address="room1@corp.test" name="Room 1"/>
//       <member address="floor2@corp.test" name="Floor 2"/>      <!-- names a group: a nested list -->
//     </roomList>
//     <group address="floor2@corp.test" name="Floor 2"> <member .../> </group>
//     <mailbox address="room1@corp.test" name="Room 1">
//       <appointment id="r1-1" uid="ICAL-UID" subject="Weekly" location="Room 1"
//                    start="2024-05-06T09:00:00Z" end="2024-05-06T10:00:00Z"
//                    modified="2024-05-01T08:00:00Z" cancelled="false"
//                    recurrenceId="2024-05-06T09:00:00Z">   <!-- recurrenceId only on occurrences of a series -->
//         <organizer address="alice@corp.test" name="Alice"/>
//         <required address="bob@corp.test" name="Bob" response="Accept"/>
//         <optional address="carol@corp.test" name="Carol" response="Tentative"/>
//         <resource address="room1@corp.test" name="Room 1" response="Accept"/>
//         <body>Agenda</body>
//         <property set="Meeting" id="0x0023">BASE64</property>   <!-- an extended property -->
//       </appointment>
//     </mailbox>
//   </exchange>
// Times without an offset are local times. Each mailbox holds its own copy of a meeting, as in
// Exchange: the organizer's copy and a room's copy share the uid and the Meeting/0x0023 property.
// A group member is a group when the file has a roomList or group with its address.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal sealed class CalendarStore
    {
        private readonly XElement _root;

        private CalendarStore(XElement root)
        {
            _root = root;
        }

        internal static string DataFolder
        {
            get { return Environment.GetEnvironmentVariable("EWS_DATA_DIR") ?? Directory.GetCurrentDirectory(); }
        }

        /// <summary>
        /// Opens the file of the service's URL and checks the service's credentials against the
        /// accounts in it, as the server does with every request.
        /// </summary>
        internal static CalendarStore Open(ExchangeService service)
        {
            if (service.Url == null)
                throw new InvalidOperationException("The Url property on the ExchangeService object must be set.");
            var path = Path.Combine(DataFolder, service.Url.Host + ".xml");
            if (!File.Exists(path))
                throw new ServiceRequestException(string.Format("The request failed. The remote name could not be resolved: '{0}'", service.Url.Host));
            var store = new CalendarStore(XDocument.Load(path).Root);
            var credential = service.Credentials;
            var account = credential == null ? null : store.FindMailbox(credential.UserName);
            if (account == null || (string)account.Attribute("password") == null || (string)account.Attribute("password") != credential.Password)
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            return store;
        }

        internal XElement FindMailbox(string address)
        {
            return _root.Elements("mailbox").FirstOrDefault(m => SameAddress(m, address));
        }

        /// <summary>The mailbox the service acts for: the impersonated one, else the account's own.</summary>
        internal XElement ActingMailbox(ExchangeService service, string address)
        {
            if (address == null)
                address = service.ImpersonatedUserId != null ? service.ImpersonatedUserId.Id : service.Credentials.UserName;
            var mailbox = FindMailbox(address);
            if (mailbox == null)
                throw new ServiceResponseException(string.Format("The SMTP address has no mailbox associated with it: {0}", address));
            return mailbox;
        }

        /// <summary>The appointment with this id in the mailbox.</summary>
        internal static XElement FindAppointment(XElement mailbox, string id)
        {
            var element = mailbox.Elements("appointment").FirstOrDefault(a => (string)a.Attribute("id") == id);
            if (element == null)
                throw new ServiceResponseException(string.Format("The specified object was not found in the store: {0}", id));
            return element;
        }

        internal XElement[] RoomLists()
        {
            return _root.Elements("roomList").ToArray();
        }

        internal XElement FindGroup(string address)
        {
            return _root.Elements().FirstOrDefault(e => (e.Name == "roomList" || e.Name == "group") && SameAddress(e, address));
        }

        internal EmailAddress ToEmailAddress(XElement element)
        {
            var address = (string)element.Attribute("address");
            return new EmailAddress
            {
                Name = (string)element.Attribute("name") ?? "",
                Address = address,
                RoutingType = "SMTP",
                MailboxType = FindGroup(address) != null ? MailboxType.PublicGroup : MailboxType.Mailbox
            };
        }

        private static bool SameAddress(XElement element, string address)
        {
            return string.Equals((string)element.Attribute("address"), address, StringComparison.OrdinalIgnoreCase);
        }

        internal static DateTime ToDateTime(string value)
        {
            return value == null ? DateTime.MinValue : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Local);
        }
    }
}
