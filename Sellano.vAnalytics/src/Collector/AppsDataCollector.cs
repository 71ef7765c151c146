/*
 * Pulls application data from the service in time-marked chunks and uploads each chunk as an
 * AppsData document. Each DoPoll reads the fromTimeMark stored in the metadata of the last
 * uploaded document and fetches XML starting from that mark. It stores the returned timeMark in
 * the new document's metadata, so the next call continues where this one stopped. The collector is
 * bound to a synthetic system with id -1 rather than a configured one.
 */
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Utils;

namespace Sellano.vAnalytics.Collector
{
    public sealed class AppsDataCollector : DataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string MetaDataFromTimeMark = "fromTimeMark";
        private const string SystemName = "AppsDataSystem";

        internal AppsDataCollector()
            : base(GenerateSystemAssocWithAppsDataCollector())
        {
        }

        static ViSystem GenerateSystemAssocWithAppsDataCollector()
        {
            return new ViSystem
            {
                id = -1,
                name = SystemName,
                type = "SELLANO"
            };
        }

        public override bool Poll()
        {
            // Runs at most 10 fetches per poll and stops early as soon as DoPoll returns false.
            for (int i = 0; i < 10 && DoPoll(); i++) { }
            return true;
        }

        private bool DoPoll()
        {
            Document lastDoc = GetLastDocument();
            string metadataFromDate = ExtractMetadataValueFromDoc(MetaDataFromTimeMark, lastDoc);
            // With no previous document, or no stored mark, the fetch starts from 0.
            long fromTimeMark = String.IsNullOrEmpty(metadataFromDate) ? 0 : Convert.ToInt64(metadataFromDate);

            string xmlData = ServiceWrapper.Instance.GetXDataXml(fromTimeMark);

            if (xmlData.Length < 280)
            { // this appears to be the length of an xml string with no CDR records, i.e. trivial
                Logger.Debug("Trivial data returned from GetXData. Exiting...");
                return false;
            }
            // A non-trivial response without a timeMark element throws before anything is
            // uploaded. The last document, and therefore the stored mark, stays unchanged, so the
            // next poll asks for the same range again.
            string newTimeMark = XPathUtil.Extract(xmlData, "//timeMark");
            if (String.IsNullOrEmpty(newTimeMark))
            {
                Logger.Error("getXData call error\n{0}" + xmlData);
                throw new Exception("getXData call failed");
            }

            var metadata = new Dictionary<String, String>();
            metadata[MetaDataFromTimeMark] = newTimeMark;
            string serializedMetadata = StringDataUtil.ComposeData(metadata);

            UploadDocument("AppsData", serializedMetadata, xmlData);

            // Returning true for a response over 100000 characters makes Poll fetch again at once.
            // For example, 150000 characters continues the loop and 5000 ends it.
            return xmlData.Length > 100000;
        }

        /// <summary>
        /// Runs the same cycle through the typed GetXData call. The data counts as trivial when
        /// every array IsDataTrivial checks is null, and the container is serialized back to XML
        /// before it is uploaded under the same metadata key.
        /// </summary>
        [Obsolete("Replaced by direct HTTP Post")]
        public void OldPoll()
        {
            Document lastDoc = GetLastDocument();
            string metadataFromDate = ExtractMetadataValueFromDoc(MetaDataFromTimeMark, lastDoc);
            long fromTimeMark = String.IsNullOrEmpty(metadataFromDate) ? 0 : Convert.ToInt64(metadataFromDate);

            DataContainer container = ServiceWrapper.Instance.GetXData(fromTimeMark);
            if (container == null || container.IsDataTrivial())
            {
                Logger.Debug("Trivial data returned from GetXData. Exiting...");
                return;
            }

            var metadata = new Dictionary<String, String>();
            metadata[MetaDataFromTimeMark] = container.timeMark.ToString(CultureInfo.InvariantCulture);
            string serializedMetadata = StringDataUtil.ComposeData(metadata);

            using (StringWriter strWriter = new StringWriter())
            {
                var serializer = new XmlSerializer(container.GetType());
                serializer.Serialize(strWriter, container);
                UploadDocument("AppsData", serializedMetadata, strWriter.ToString());
            }
        }

        public override TestConnectionStatus TestConnection()
        {
            // Always throws, so DoTestConnection on this collector throws too.
            throw new NotSupportedException("AppsDataCollector is not intended for configuration by the client. TestConnection is irrelevant.");
        }
    }
}
