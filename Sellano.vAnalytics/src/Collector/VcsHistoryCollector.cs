/*
 * Uploads a VCS device's call, registration and search history incrementally. Each poll restores
 * per-section time marks from the metadata of the last uploaded document and keeps only those
 * three keys. It then uploads either the whole history file (in full-history mode, or when the
 * clock offset is unknown) or, section by section, only the entries newer than that section's
 * mark, plus a separate document of entries whose time could not be read. Times are normalised to
 * UTC using the offset between the device's local clock and its system clock. The shared metadata
 * dictionary is updated section by section, so later uploads in a poll carry the marks advanced by
 * earlier ones.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Sellano.Common;
using Sellano.vAnalytics.Config;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// VCS History Collector.
    /// </summary>
    public sealed class VcsHistoryCollector : VcsDataCollector
    {
        // Logger
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string XmlHistory = "history.xml";

        private const string ConnInfoKeyFullHistory = "UploadFullHistory";

        /// <summary>
        /// The root element name of a VCS history document.
        /// </summary>
        private const string RootName = "History";
        private const string MetadataCallTimeMark = "CallTimeMark";
        private const string MetadataRegistrationTimeMark = "RegTimeMark";
        private const string MetadataSearchTimeMark = "SearchTimeMark";
        /// <summary>
        /// Mark used when a section has no stored or readable mark, so every entry after this
        /// instant counts as new.
        /// </summary>
        private static readonly DateTime DefaultTimemark = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Utc);

        /// <summary>
        /// Time marks carried between polls; rebuilt from the last document at the start of each
        /// Poll and rewritten in round-trip form as sections advance.
        /// </summary>
        private IDictionary<string, string> _metadata;

        private readonly bool _uploadFullHistory;
        internal VcsHistoryCollector(ViSystem system)
            : base(system)
        {
            try
            {
                var connInfo = StringDataUtil.DecomposeData(system.connInfo);
                // Only a connection-info entry that converts to true enables full-history mode; a
                // value Convert.ToBoolean rejects throws into the catch below, which leaves the
                // mode off.
                _uploadFullHistory = connInfo.ContainsKey(ConnInfoKeyFullHistory) && Convert.ToBoolean(connInfo[ConnInfoKeyFullHistory]);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read VCS connection information for system {0} #{1}", system.name, system.id);
                _uploadFullHistory = false;
            }
        }

        public override bool Poll()
        {
            var lastDoc = GetLastDocument();
            try
            {
                // A failure here is logged and rethrown, so the poll stops before anything is
                // uploaded.
                _metadata = ExtractMetadataFromDoc(lastDoc);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "VCS History collector for system {0} #{1} failed to parse metadata", System.name, System.id);
                throw;
            }
            // Drops every key except the three time marks, leaving only those to be sent with the
            // new uploads.
            CleanMetadata();

            var systemUnitXml = GetXpath("/Status/SystemUnit");
            var xmlHistory = GetXmlFile(XmlHistory);
            // Full-history mode sends the raw file with the marks unchanged and skips all delta
            // handling.
            if (_uploadFullHistory)
            {
                UploadDocument(string.Format("{0}:history", System.name), StringDataUtil.ComposeData(_metadata), xmlHistory);
                return true;
            }

            var timeOffset = UtcTimeOffset(XPathUtil.Load(systemUnitXml));
            // Without a clock offset, local times cannot be converted, so the whole file goes up
            // under an error name and the marks stay as they were.
            if (!timeOffset.HasValue)
            {
                UploadDocument(string.Format("{0}:history:error:time", System.name), StringDataUtil.ComposeData(_metadata), xmlHistory);
                return true;
            }
            var utcOffset = timeOffset.Value;
            var historyNav = XPathUtil.Load(xmlHistory);
            var hasNew = UploadDeltaHistoryDoc(historyNav, "Calls", "/History/Calls/Call", MetadataCallTimeMark, "EndTime", utcOffset);
            // The upload call comes before "|| hasNew" so short-circuiting never skips a section;
            // Calls and Registrations are keyed by EndTime, Searches by StartTime.
            hasNew = UploadDeltaHistoryDoc(historyNav, "Registrations", "/History/Registrations/Registration", MetadataRegistrationTimeMark, "EndTime", utcOffset) || hasNew;
            hasNew = UploadDeltaHistoryDoc(historyNav, "Searches", "/History/Searches/Search", MetadataSearchTimeMark, "StartTime", utcOffset) || hasNew;
            if (!hasNew)
            {
                // force an update of metadata in database
                UploadDocument(string.Format("{0}:history:empty", System.name), StringDataUtil.ComposeData(_metadata), (byte[])null);
            }

            return true;
        }

        private void CleanMetadata()
        {
            foreach (var key in _metadata.Keys.ToList())
            {
                if (!MetadataCallTimeMark.Equals(key) && !MetadataRegistrationTimeMark.Equals(key) && !MetadataSearchTimeMark.Equals(key))
                {
                    _metadata.Remove(key);
                }
            }
        }

        /// <summary>
        /// Returns the stored mark for a key as UTC, or DefaultTimemark when the key is missing or
        /// its value cannot be parsed.
        /// </summary>
        private DateTime UtcMetadataTimeMark(string key, TimeSpan utcOffset)
        {
            if (!_metadata.ContainsKey(key))
            {
                return DefaultTimemark;
            }

            var utcTime = UtcTimeFromString(_metadata[key], utcOffset);
            if (utcTime.HasValue)
            {
                return utcTime.Value;
            }
            return DefaultTimemark;
        }

        /// <summary>
        /// A string carrying zone information comes back from DateTime.Parse as Local and is
        /// converted. One without zone information is Unspecified and treated as device-local time,
        /// so the offset is subtracted: 12:00 with an offset of +02:00 becomes 10:00 UTC. Null or
        /// unparseable input is logged and yields null.
        /// </summary>
        private DateTime? UtcTimeFromString(string dateString, TimeSpan utcOffset)
        {
            if (dateString == null)
            {
                Logger.Error("Cannot parse null datetime data on VCS system {0} #{1}", System.name, System.id);
                return null;
            }

            try
            {
                var result = DateTime.Parse(dateString);
                if (result.Kind == DateTimeKind.Utc)
                {
                    return result;
                }
                if (result.Kind == DateTimeKind.Local)
                {
                    return result.ToUniversalTime();
                }
                return DateTime.SpecifyKind(result - utcOffset, DateTimeKind.Utc);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to parse datetime string \"{0}\" on VCS system {1} #{2}", dateString, System.name, System.id);
                return null;
            }
        }

        /// <summary>
        /// Derives the device's UTC offset as LocalTime minus SystemTime from the SystemUnit
        /// status, e.g. 12:00 local against 10:00 system gives +02:00; a missing or unparseable
        /// value is logged and returns null.
        /// </summary>
        private TimeSpan? UtcTimeOffset(XPathNavigator systemNav)
        {
            try
            {
                var systemTime = DateTime.Parse(XPathUtil.GetString(systemNav, "/Status/SystemUnit/SystemTime"));
                var localTime = DateTime.Parse(XPathUtil.GetString(systemNav, "/Status/SystemUnit/LocalTime"));
                var offset = localTime - systemTime;
                return offset;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to determine local time zone offset on VCS system {0} #{1}", System.name, System.id);
                return null;
            }
        }

        /// <summary>
        /// Builds one delta for a history section. Entries selected by xpath whose time is after
        /// the stored mark go into a data document, and entries with unreadable times go into an
        /// error document; each document is rooted at subRootName with a utcOffset attribute.
        /// Returns false, uploading nothing and leaving the mark alone, when both are empty.
        /// Otherwise it advances the mark to the newest uploaded time and uploads each non-empty
        /// document.
        /// </summary>
        private bool UploadDeltaHistoryDoc(XPathNavigator historyNav, string subRootName, string xpath, string key, string relTimeDatumPath, TimeSpan utcOffset)
        {
            bool uploadData = false, uploadErrors = false;

            using (var zipData = new ZipDocumentWriter(RootName))
            using (var zipError = new ZipDocumentWriter(RootName))
            {
                var dataDoc = new XmlDocument();
                var dataRoot = dataDoc.CreateElement(subRootName);
                dataDoc.AppendChild(dataRoot);

                var dataOffsetAttribute = dataDoc.CreateAttribute("utcOffset");
                dataOffsetAttribute.Value = utcOffset.ToString();
                dataRoot.Attributes.Append(dataOffsetAttribute);

                var errorDoc = new XmlDocument();
                var errorRoot = errorDoc.CreateElement(subRootName);
                errorDoc.AppendChild(errorRoot);

                var errorOffsetAttribute = errorDoc.CreateAttribute("utcOffset");
                errorOffsetAttribute.Value = utcOffset.ToString();
                errorRoot.Attributes.Append(errorOffsetAttribute);

                var relTimes = historyNav.Select(xpath);
                var timemark = UtcMetadataTimeMark(key, utcOffset);
                var latestTimemark = timemark;
                while (relTimes.MoveNext())
                {
                    // parse the text content of a relative-time node
                    var dateStr = XPathUtil.GetString(relTimes.Current, relTimeDatumPath);
                    // If the relative path yields nothing, it is retried as a ".//" path built from
                    // the same name, searching only within the current entry.
                    if (String.IsNullOrEmpty(dateStr) && relTimeDatumPath != null)
                    {
                        var p = String.Format(".//{0}", relTimeDatumPath.TrimStart(new char[] { '/' }));
                        dateStr = XPathUtil.GetString(relTimes.Current, p);
                    }
                    var utcTime = UtcTimeFromString(dateStr, utcOffset);
                    if (!utcTime.HasValue)
                    {
                        // Unreadable entries are not covered by any mark, so they are reported
                        // again on every poll in which they remain in the file.
                        ImportXmlNode(relTimes.Current as IHasXmlNode, errorDoc, errorRoot);
                        uploadErrors = true;
                        continue;
                    }
                    var rt = utcTime.Value;
                    // Entries at or before the stored mark count as already uploaded.
                    if (rt <= timemark) continue;

                    ImportXmlNode(relTimes.Current as IHasXmlNode, dataDoc, dataRoot);
                    if (rt > latestTimemark)
                    {
                        latestTimemark = rt;
                    }
                    uploadData = true;
                }
                if (!(uploadData || uploadErrors))
                {
                    return false;
                }

                // Set even when only errors were found; the mark then stays at its previous value,
                // or DefaultTimemark if none was stored. The round-trip format keeps the UTC
                // marker, so the next parse does not apply the device offset.
                _metadata[key] = latestTimemark.ToString("o");

                // Composed after the mark is updated so both uploads below carry the new value.
                var metadata = StringDataUtil.ComposeData(_metadata);

                if (uploadData)
                {
                    zipData.Append(dataDoc.DocumentElement);
                    UploadDocument(string.Format("{0}:history:{1}", System.name, subRootName), metadata, zipData.Close());
                }
                if (uploadErrors)
                {
                    zipError.Append(errorDoc.DocumentElement);
                    UploadDocument(string.Format("{0}:history:{1}:error:time", System.name, subRootName), metadata, zipError.Close());
                }
            }

            return true;
        }

        /// <summary>
        /// Deep-copies the navigator's underlying node into the target document, because a node
        /// from the history file cannot be appended to another document directly; navigators not
        /// backed by an XmlNode arrive as null and are skipped.
        /// </summary>
        private static void ImportXmlNode(IHasXmlNode current, XmlDocument xmldoc, XmlElement parent)
        {
            if (current == null) return;

            var node = xmldoc.ImportNode(current.GetNode(), true);
            parent.AppendChild(node);
        }
    }
}
