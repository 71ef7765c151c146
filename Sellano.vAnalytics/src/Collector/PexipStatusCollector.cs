/*
 * Gathers status data from a Pexip system on each poll and uploads it as XML documents, with one
 * key per topic: conferences, licences, version, system locations, conferencing nodes and
 * backplanes. Poll runs the six collectors in a fixed sequence. Conferences and licences are
 * handed to CreatePexipDocument with a REST path. The version JSON is converted to XML here, and
 * locations and nodes upload data fetched by base-class helpers. Backplanes are built in two
 * stages: the list is parsed, then each backplane's media stream document is fetched and spliced
 * in beside its id before the combined document is uploaded.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.IO.Compression;
using Newtonsoft.Json;

namespace Sellano.vAnalytics.Collector
{
    public sealed class PexipStatusCollector : PexipDataCollector
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        internal PexipStatusCollector(VAS.ViSystem system) : base(system)
        {
        }
        /// <summary>
        /// The method always returns true. Steps that get no usable response, such as the version
        /// or backplanes fetch, return early without stopping the steps after them.
        /// </summary>
        public override bool Poll()
        {
            GetPexipConferences();
            GetPexipLicenses();
            GetPexipVersion();
            GetPexipSystemLocations();
            GetPexipConferencingNodes();
            GetPexipBackplanes();
            return true;
        }
        private void GetPexipConferences()
        {
            var targetUrl = string.Format("{0}{1}", ConfigUrlRestApi, "/conference/");
            // Destination keys follow "<system name>:status:<topic>". For example, a system named
            // "nyc" stores conferences under "nyc:status:Conferences".
            var destinationUrl = string.Format("{0}:status:Conferences", this.System.name);

            CreatePexipDocument(targetUrl, "", "", destinationUrl, "PexipConference");
        }
        private void GetPexipLicenses()
        {
            var targetUrl = string.Format("{0}{1}", ConfigUrlRestApi, LicenseList);
            var destinationUrl = string.Format("{0}:status:Licenses", this.System.name);

            CreatePexipDocument(targetUrl, "", "", destinationUrl, "PexipLicence");
        }
        private void GetPexipVersion()
        {
            // The version is read as JSON from a static file under the base Url, not from the REST
            // config endpoint.
            var targetUrl = string.Format("{0}{1}", Url, "/static/version/version.json");
            var destinationUrl = string.Format("{0}:status:Version", this.System.name);
            
            var adhocGetResp = HttpIntf.Get(targetUrl);
            // On a null response no version document is uploaded for this poll.
            if (adhocGetResp == null)
            {
                return;
            }
            // The JSON is wrapped under a root element named PexipVersion, so the upload receives
            // XML like the other topics.
            XmlDocument xdoc = JsonConvert.DeserializeXmlNode(adhocGetResp, "PexipVersion");
            UploadPexipDocument(destinationUrl, "", xdoc.OuterXml);
        }
        private void GetPexipSystemLocations()
        {
            var destinationUrl = string.Format("{0}:status:SystemLocations", this.System.name);
            UploadPexipDocument(destinationUrl, "", GetSystemLocationConfigData());
        }
        private void GetPexipConferencingNodes()
        {
            var destinationUrl = string.Format("{0}:status:ConferencingNodes", this.System.name);
            UploadPexipDocument(destinationUrl, "", GetWorkerVmConfigData());
        }
        private void GetPexipBackplanes()
        {
            string backplanesListData = GetBackplanesListData();
            XDocument backplanesXDocument = SafeXmlParse(backplanesListData);
            if (backplanesXDocument == null)
            {
                Logger.Error("Unable to parse backplanes data xml, response received from system {0} #{1}", this.System.name, this.System.id);
                return;
            }

            // The root is renamed first because both XPath queries below select from
            // /PexipBackplanes/objects/id; under the original root name they would match nothing.
            backplanesXDocument.Root.Name = "PexipBackplanes";
            // Empty ids are dropped, so no media stream request is made for a blank id.
            var backplaneIdList = backplanesXDocument.Root.XPathSelectElements(string.Format("/{0}/objects/id", "PexipBackplanes"))
                                                               .Select(backplaneId => backplaneId.Value)
                                                               .Where(backplaneId => !string.IsNullOrEmpty(backplaneId));
            if (backplaneIdList != null)
            {
                foreach (string backplaneId in backplaneIdList)
                {
                    // Each backplane costs one extra request. A response that fails to parse is
                    // logged, and that backplane is left without media data while the rest
                    // continue.
                    string backplaneMediaStreamData = GetBackplaneMediaStreamData(backplaneId);
                    XDocument backplaneMediaStreamXDocument = SafeXmlParse(backplaneMediaStreamData);
                    if (backplaneMediaStreamXDocument == null)
                    {
                        Logger.Error("Unable to parse backplanes media stream data xml, response received from system {0} #{1}", this.System.name, this.System.id);
                        continue;
                    }

                    // The stream root is renamed to MediaStreamData and inserted as a sibling
                    // right after the matching id element, so each objects entry carries its
                    // stream data next to its id.
                    backplaneMediaStreamXDocument.Root.Name = "MediaStreamData";
                    XElement elementToAppend = backplanesXDocument.Root.XPathSelectElements(string.Format("/{0}/objects/id", "PexipBackplanes"))
                                                                      .Single(id => id.Value == backplaneId);
                    if (elementToAppend != null)
                    {
                        elementToAppend.AddAfterSelf(backplaneMediaStreamXDocument.Root);
                    }
                }
            }

            var destinationUrl = string.Format("{0}:status:Backplanes", this.System.name);
            // If no ids were found, the bare backplane list is uploaded.
            UploadPexipDocument(destinationUrl, "", backplanesXDocument.ToString());
        }
        /// <summary>
        /// Returns a document with a root element. It returns null after logging when the input is
        /// null or empty, is not well-formed XML, or has no root, so callers test for null instead
        /// of catching XmlException.
        /// </summary>
        private XDocument SafeXmlParse(string rawXmlString)
        {
            if (string.IsNullOrEmpty(rawXmlString))
            {
                Logger.Error("Provided raw XML string is null or empty, response received from system {0} #{1}", this.System.name, this.System.id);
                return null;
            }

            XDocument xDocument = null;
            try
            {
                xDocument = XDocument.Parse(rawXmlString);
            }
            catch (XmlException xmle)
            {
                Logger.Error(xmle, "Unable to parse raw XML string, invalid XML document received from system {0} #{1}", this.System.name, this.System.id);
                return null;
            }
            if (xDocument == null || xDocument.Root == null)
            {
                Logger.Error("Parsed XML data is null, invalid XML document received from system {0} #{1}", this.System.name, this.System.id);
                return null;
            }

            return xDocument;
        }
    }
}
