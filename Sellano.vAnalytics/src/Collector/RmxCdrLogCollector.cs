/*
 * Polls a conference unit for completed call detail records, bundles the new ones into one XML
 * document and uploads it together with a high-water mark. Poll reads the previous upload's
 * metadata and keeps only the end-time entry. GetCdrs then fetches the active port limits and the
 * CDR summary list, and downloads the full record for each finished call that ends after the
 * stored mark. The latest finish time becomes the new mark sent with the upload; when nothing is
 * newer, an empty upload carries the unchanged metadata.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector {
    /// <summary>
    /// Collector for Polycom RMX CDR logs
    /// </summary>
    public sealed class RmxCdrLogCollector : HttpUrlDataCollector {
        /// <summary>
        /// Metadata key holding the latest CDR finish time already uploaded, written by
        /// MetadataDateString as UTC in "s" format plus "Z".
        /// </summary>
        private const string MetadataEndTime = "CdrEndTime";
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaced on each Poll and then shared with CleanMetadata and GetCdrs, so those methods
        /// assume Poll has set it.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, string> _metadata;
        private readonly RmxAdapter _rmxAdapter;

        internal RmxCdrLogCollector(ViSystem system) : base(system) {
            _rmxAdapter = new RmxAdapter(Url, system.username, system.password);
        }

        public override bool Poll() {
            Document lastDocument = GetLastDocument();
            try {
                _metadata = ExtractMetadataFromDoc(lastDocument);
            }
            catch (Exception ex) {
                Logger.Error(ex, "RMX CDR collector for system {0} #{1} failed to parse metadata",
                    System.name,
                    System.id);
                // The parse failure is rethrown after logging, so the poll fails before anything
                // is fetched or uploaded.
                throw;
            }
            CleanMetadata();
            GetCdrs();
            return true; // On success, return true
        }

        private void CleanMetadata() {
            // Keys are copied with ToList first, because removing entries while enumerating the
            // live key collection would throw.
            foreach (string metadataKey in _metadata.Keys.ToList()) {
                if (!MetadataEndTime.Equals(metadataKey)) _metadata.Remove(metadataKey);
            }
        }

        private void GetCdrs() {
            /* <TRANS_MCU>
             *   <ACTION>
             *     <GET_PORT_CONFIGURATION/>
             *   </ACTION>
             * </TRANS_MCU>
             */
            var endTime = _metadata.ContainsKey(MetadataEndTime) ? MetadataDateFromString(_metadata[MetadataEndTime]) : default(DateTime);
            var newEndTime = endTime;

            var systemPortConfiguration = XPathUtil.Load(_rmxAdapter.PortConfigurationRaw());
            var cardsCfgsCurrentCfgId = systemPortConfiguration.GetString("//AUDIO_VIDEO_CONFIG_LIST/SELECTED_ID");
            // The XPath finds the config whose ID text equals SELECTED_ID and steps up to that
            // config element; the port counts are then read from it.
            var selectedAudioVideoConfig = $"//AUDIO_VIDEO_CONFIG_LIST/AUDIO_VIDEO_CONFIG/ID[text() = '{cardsCfgsCurrentCfgId}']/..";
            var videoPortLimit = systemPortConfiguration.GetInt($"{selectedAudioVideoConfig}/NUM_VIDEO_PORTS");
            var audioPortLimit = systemPortConfiguration.GetInt($"{selectedAudioVideoConfig}/NUM_AUDIO_PORTS");

            var cdrListDocument = XPathUtil.Load(_rmxAdapter.CdrListRaw());

            var cdrDoc = new XmlDocument();
            XmlElement cdrsElement = cdrDoc.CreateElement("CDRS");
            // A missing port count is written as 0 rather than leaving the attribute out.
            cdrsElement.SetAttribute("videoPortLimit", $"{videoPortLimit ?? 0}");
            cdrsElement.SetAttribute("audioPortLimit", $"{audioPortLimit ?? 0}");
            cdrDoc.AppendChild(cdrsElement);
            using (var document = new ZipDocumentWriter("History")) {
                foreach (XPathNavigator cdrEntry in cdrListDocument.Select("//ACTION/GET/CDR_SUMMARY_LS/CDR_SUMMARY")) {
                    // Check if it is ongoing..
                    var cdrEntryId = cdrEntry.GetInt("ID");
                    if (cdrEntryId == null) continue; // no CdrId, skip this entry
                    var cdrEntryStatus = cdrEntry.GetString("STATUS_STR");
                    if ("ongoing".Equals(cdrEntryStatus)) continue; // it's ongoing, skip this entry

                    DateTime startTime;
                    try {
                        startTime = DateTime.Parse(cdrEntry.GetString("START_TIME"));
                        // Start times are normalized to UTC, as stored marks are, so the
                        // comparison with endTime is made in one kind.
                        if (startTime.Kind == DateTimeKind.Unspecified) startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
                        if (startTime.Kind == DateTimeKind.Local) startTime = startTime.ToUniversalTime();
                    }
                    catch (Exception failedToParseStartTimeException) {
                        Logger.Warn(failedToParseStartTimeException, "Unable to parse start time for RMX CDR record with ID {0} for system {1} #{2}",
                            cdrEntryId, System.name, System.id);
                        continue; // can't parse the start time from the xml for some reason, skip this entry
                    }

                    DateTime calculatedFinishTime = default(DateTime);
                    try {
                        var hourPart = cdrEntry.GetInt("DURATION/HOUR");
                        var minutePart = cdrEntry.GetInt("DURATION/MINUTE");
                        var secondPart = cdrEntry.GetInt("DURATION/SECOND");
                        if (hourPart == null || minutePart == null || secondPart == null) {
                            Logger.Warn("Parsed null duration data for RMX CDR record with ID {0} for system {1} #{2}",
                                cdrEntryId, System.name, System.id);
                            continue;
                        }
                        // For example, a start of 10:00:00Z with a duration of 1 h 2 min 3 s gives
                        // a finish of 11:02:03Z.
                        calculatedFinishTime = startTime + new TimeSpan(hourPart.Value, minutePart.Value, secondPart.Value);
                    }
                    catch (Exception xmlParseException) {
                        Logger.Warn(xmlParseException, "Unable to parse duration data for RMX CDR record with ID {0} for system {1} #{2}",
                            cdrEntryId, System.name, System.id);
                        continue; // failed to parse the duration, skip this entry
                    }

                    // The comparison is "<=", so a record finishing exactly at the stored mark is
                    // not sent again.
                    if (calculatedFinishTime <= endTime) continue; // could have been missed in a previous poll

                    var cdrDocument = XPathUtil.Load(_rmxAdapter.CdrFullRaw($"{cdrEntryId}"));
                    var cdrXElement = cdrDocument.SelectSingleNode("//ACTION/GET/CDR_FULL");
                    // ImportNode needs an XmlNode, which the navigator exposes through
                    // IHasXmlNode. The cast is also null when no CDR_FULL node is found.
                    var importable = cdrXElement as IHasXmlNode;
                    if (importable == null) {
                        Logger.Warn("Unable to extract CDR log for entry with ID {0}", cdrEntryId);
                        continue;
                    }
                    var node = cdrDoc.ImportNode(importable.GetNode(), true);
                    cdrsElement.AppendChild(node);
                    // newEndTime only advances for records actually appended, so it ends up as the
                    // latest finish time among this upload's entries.
                    if (calculatedFinishTime > newEndTime) newEndTime = calculatedFinishTime;
                }
                document.Append(cdrDoc.DocumentElement);
                // A new mark is stored and the zipped document uploaded only when some record
                // finished after the old mark. Otherwise an ":empty" upload with no payload still
                // sends the metadata.
                if (newEndTime > endTime) {
                    var newEndTimeString = MetadataDateString(newEndTime);
                    _metadata[MetadataEndTime] = newEndTimeString;
                    UploadDocument(
                        string.Format("{0}:CdrLog", System.name),
                        _metadata.ComposeData(),
                        document.Close());
                }
                else {
                    UploadDocument(
                        string.Format("{0}:CdrLog:empty", System.name),
                        _metadata.ComposeData(),
                        (byte[])null);
                }
            }
        }

        public override TestConnectionStatus TestConnection() {
            try {
                // GetSystemTime goes through login, the session probe and a full API call, so any
                // failure along that path shows up here as a failed connection status.
                _rmxAdapter.GetSystemTime();
                return new TestConnectionStatus(true);
            }
            catch (Exception ex) {
                Logger.Error(ex, "Unable to make an API connection to {0}", System.host);
                return new TestConnectionStatus(false,
                    "Unable to connect to system. Please confirm that the device address and/or the username and password are correct. In addition please make sure the user account has the administrator authorization level assigned.\r\n\r\nPort Requirements: TCP port 80/443 outbound from collector");
            }
        }

        private static string MetadataDateString(DateTime date) {
            // Unspecified values are taken as UTC and local values are converted, so the appended
            // "Z" always describes the written time.
            if (date.Kind == DateTimeKind.Unspecified) date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            if (date.Kind == DateTimeKind.Local) date = date.ToUniversalTime();
            return $"{date.ToString("s")}Z";
        }

        private static DateTime MetadataDateFromString(string dateString) {
            // A string ending in "Z" parses as Local kind by default, so the next steps convert it
            // back to UTC and the round trip with MetadataDateString is preserved.
            var dt = DateTime.Parse(dateString);
            if (dt.Kind == DateTimeKind.Unspecified) dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            if (dt.Kind == DateTimeKind.Local) dt = dt.ToUniversalTime();
            return dt;
        }
    }
}
