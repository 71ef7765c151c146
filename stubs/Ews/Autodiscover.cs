// Stand-in for the EWS Managed API's Autodiscover (Microsoft.Exchange.WebServices.Autodiscover):
// the server that holds a mailbox is the data file (see CalendarStore.cs) whose mailboxes include
// the address; its EWS URL is https://<file name without .xml>/EWS/Exchange.asmx. When that host is
// not the address's own domain, the URL counts as a redirection and the caller's callback must accept it.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>Autodiscover found no server for the address, or its redirection was refused.</summary>
    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message) : base(message)
        {
        }
    }

    internal static class AutodiscoverService
    {
        internal static Uri FindEwsUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrl)
        {
            var domain = emailAddress.Substring(emailAddress.IndexOf('@') + 1);
            var folder = CalendarStore.DataFolder;
            var file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").OrderBy(f => f).FirstOrDefault(f => XDocument.Load(f).Root.Elements("mailbox")
                    .Any(m => string.Equals((string)m.Attribute("address"), emailAddress, StringComparison.OrdinalIgnoreCase)))
                : null;
            if (file == null)
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            var host = Path.GetFileNameWithoutExtension(file);
            var url = "https://" + host + "/EWS/Exchange.asmx";
            if (!host.Equals(domain, StringComparison.OrdinalIgnoreCase) && !validateRedirectionUrl(url))
                throw new AutodiscoverLocalException(string.Format("Autodiscover blocked a potentially insecure redirection to {0}.", url));
            return new Uri(url);
        }
    }
}
