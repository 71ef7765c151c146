using System;
using System.Globalization;
using System.IO;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Configuration and billing data of a Polycom DMA through its REST API.
    /// </summary>
    public sealed class DmaDataCollector : DmaCollector
    {
        private const string BillingDateFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        internal DmaDataCollector(ViSystem system)
            : base(system)
        {
        }

        /// <summary>
        /// Uploads each configuration list as "&lt;system name&gt;:&lt;list&gt;", then the billing
        /// data.
        /// </summary>
        /// <returns>always true; failures surface as exceptions</returns>
        public override bool Poll()
        {
            UploadFileData(FileConferenceRooms);
            UploadFileData(FileConferenceTemplates);
            UploadFileData(FileMcus);
            UploadFileData(FileMcuPools);
            UploadFileData(FileMcuPoolOrders);
            UploadFileData(FileSubscriptions);
            UploadFileData(FileTerritories);
            UploadFileData(FileUsers);
            UploadBillingData();
            return true;
        }

        /// <summary>
        /// The billing resource answers with a zip archive of CSV lists for the calls that started
        /// in the range asked for: here the last van.dma.query.dateRange days (default 1) up to
        /// now. The archive is uploaded as it is, as "&lt;system name&gt;:billing".
        /// </summary>
        private void UploadBillingData()
        {
            var toDate = DateTime.UtcNow;
            var fromDate = toDate.AddDays(-System.GetConfig("van.dma.query.dateRange", 1));
            var uri = String.Format("{0}/{1}/{2}?from-date={3}&to-date={4}", Url, UrlRestApi, ZipBilling,
                                    Uri.EscapeDataString(fromDate.ToString(BillingDateFormat, CultureInfo.InvariantCulture)),
                                    Uri.EscapeDataString(toDate.ToString(BillingDateFormat, CultureInfo.InvariantCulture)));
            using (var response = HttpIntf.GetWebResponse(uri, "GET", null, new string[0]))
            using (var responseStream = response.GetResponseStream())
            using (var archive = new MemoryStream())
            {
                responseStream.CopyTo(archive);
                UploadDocument(String.Format("{0}:{1}", System.name, ZipBilling), null, archive.ToArray());
            }
        }
    }
}
