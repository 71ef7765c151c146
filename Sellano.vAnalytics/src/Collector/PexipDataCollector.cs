/*
 * Base for collectors that read a Pexip management REST API, where each JSON response carries an
 * objects array and a meta/next link to the following page. Responses are converted to XML with
 * Json.NET. They are then either batched into upload documents by CreatePexipDocument with the
 * ref-based GetPexipData, or merged into one string by the private GetPexipData overload behind
 * the internal Get...Data methods. The _remainingDeltaRows counter is instance state reset at the
 * start of each CreatePexipDocument call, so it assumes calls on one instance run one at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using Sellano.vAnalytics.Utils;
using Newtonsoft.Json;
using Sellano.Common;
using System.Xml.XPath;
using System.Collections.Generic;

namespace Sellano.vAnalytics.Collector
{
    public abstract class PexipDataCollector : HttpUrlDataCollector
    {
        // API versions
        protected const string ConfigUrlRestApi = @"/api/admin/configuration/v1";
        protected const string HistoryUrlRestApi = @"/api/admin/history/v1";
        protected const string StatusUrlRestApi = @"/api/admin/status/v1";

        // Path constants
        protected const string ConferenceList = @"/conference/";
        protected const string LicenseList = @"/licence/";
        protected const string ParticipantList = @"/participant/";
        /// <summary>
        /// Same path as ConferenceList, but it is combined with HistoryUrlRestApi rather than
        /// ConfigUrlRestApi.
        /// </summary>
        protected const string ConferenceHistoryList = @"/conference/";
        protected const string BackplanesList = @"/backplane/";
        protected const string WorkerVm = @"/worker_vm/";
        protected const string SystemLocation = @"/system_location/";
        /// <summary>
        /// Its trailing slash lets a backplane id follow directly, before media_stream is added.
        /// </summary>
        protected const string Backplane = @"/backplane/";

        // Metadata forward time mark
        protected const string MetaDataForwardTimeMark = @"forwardTimeMark";

        // Max records to be uploaded per call
        private const int MaxDeltaRowsPerUpload = 10000;

        // Root element of the new response
        internal const string RootNameResponse = @"response";
        // Objects attribute of the new response
        private const string ResponseAttrObjects = @"objects";
        // Next attribute of the new response
        private const string ResponsePathNextUrl = RootNameResponse + @"/meta/next";
        
        // Number of uploaded rows for each call
        private int _remainingDeltaRows = 0;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        protected PexipDataCollector(VAS.ViSystem system) : base(system)
        {
        }

        /// <summary>
        /// Succeeds only if the configuration conference list returns at least one objects node, so
        /// a reachable system with no conferences is reported as an invalid response.
        /// </summary>
        public override TestConnectionStatus TestConnection()
        {
            // Going to test by calling to the conference list
            string query = String.Format(@"{0}{1}", ConfigUrlRestApi, ConferenceList);
            try
            {
                var url = String.Format(@"{0}{1}", Url, query);
                // query is passed by ref only because the overload requires it; the next-page link
                // written into it is not followed here.
                XmlNodeList pexipConferenceNodes = GetPexipData(url, @"PexipConference", ref query);
                // A null response body makes GetPexipData return null, and the Count access then
                // throws, which lands in the general catch below.
                if (pexipConferenceNodes.Count > 0)
                    return new TestConnectionStatus(true);

                Logger.Warn("No Data Returned");
                return new TestConnectionStatus(false, new TestConnectionError(@"Invalid system response." +
                    "Please confirm that the device address and/or the username and password are correct. " +
                    "In addition please make sure the user account has PEXIP admin privileges. " +
                    "If PEXIP is LDAP integrated please make sure you use the 'admin' account. \r\n\r\n" +
                    "Port requirements: TCP port 443 outbound from collector", TestConnectionStatus.ErrorCode.ApiCallError));
            }
            catch (WebException exception)
            {
                Logger.Error(exception, @"Test connection failed for system {0} #{1}, {2}", System.name, System.id, exception.Message);
                // Only a protocol error carries an HTTP response, so the cast is reached only in
                // that case. A 401 becomes ErrorCode.Unauthorized, and anything else gets a
                // generic message.
                if (exception.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new TestConnectionStatus(false, new TestConnectionError(exception.Message, TestConnectionStatus.ErrorCode.Unauthorized));
                }
                return new TestConnectionStatus(false, @"Unable to connect to system." +
                    "Please confirm that the device address and/or the username and password are correct. " +
                    "In addition please make sure the user account has PEXIP admin privileges. " +
                    "If PEXIP is LDAP integrated please make sure you use the 'admin' account. \r\n\r\n" +
                    "Port requirements: TCP port 443 outbound from collector");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, @"Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                return new TestConnectionStatus(false, @"Please confirm that the device address and/or the username and password are correct. " +
                    "In addition please make sure the user account has PEXIP admin privileges. " +
                    "If PEXIP is LDAP integrated please make sure you use the 'admin' account. \r\n\r\n" +
                    "Port requirements: TCP port 443 outbound from collector");
            }
        }

        /// <summary>
        /// Builds documents of at most MaxDeltaRowsPerUpload records, decrementing the counter
        /// before each record is placed, so records 1 to 10000 fit. On record 10001 the counter
        /// reaches -1, and the document is uploaded with the end_time of the last placed record as
        /// its time mark. The document is then emptied and that record starts a new one, leaving
        /// 9999 slots. After the last page the rest is uploaded with lastTimeMark, even when it
        /// holds no records.
        /// </summary>
        protected virtual void CreatePexipDocument(string queryPath, 
            string startTimeMark, string lastTimeMark, string docName, string rootName)
        {
            _remainingDeltaRows = MaxDeltaRowsPerUpload;
            var query = queryPath;
            var xmlDocument = new XmlDocument();
            XmlNode importNode = null;
            try
            {
                // The declaration node is created but not appended, so OuterXml starts at the root
                // element.
                xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
                // Create a new root element 
                var rootElement = xmlDocument.CreateElement(rootName);
                xmlDocument.AppendChild(rootElement);

                // Request until there is not more results
                do
                {
                    var url = String.Format(@"{0}{1}", Url, query);
                    // GetPexipData overwrites query with this page's meta/next value, which drives
                    // the loop; an empty link ends it.
                    var responseNodes = GetPexipData(url, rootName, ref query);
                    foreach (XmlNode responseNode in responseNodes)
                    {
                        _remainingDeltaRows--;
                        // If we have space, append the data to the document
                        if (_remainingDeltaRows >= 0)
                        {
                            importNode = xmlDocument.ImportNode(responseNode, true);
                            // PrependChild puts each record first, so records sit in reverse order
                            // of arrival and importNode is always the latest one placed.
                            xmlDocument.DocumentElement.PrependChild(importNode);
                        }
                        else // send current document and create a new one
                        {
                            var nextTimeMark = importNode.SelectSingleNode("end_time").InnerText;
                            UploadPexipDocument(docName, nextTimeMark, xmlDocument.OuterXml);

                            // Hold this record in a new document 
                            _remainingDeltaRows = MaxDeltaRowsPerUpload;
                            // RemoveAll on the document drops the root too, so the same root
                            // element is appended again to keep rootName as the document element.
                            rootElement.RemoveAll();
                            xmlDocument.RemoveAll();
                            xmlDocument.AppendChild(rootElement);
                            importNode = xmlDocument.ImportNode(responseNode, true);
                            xmlDocument.DocumentElement.PrependChild(importNode);
                            _remainingDeltaRows--;
                        }
                    }

                } while (!string.IsNullOrEmpty(query));

                // Runs even with no records, so lastTimeMark still reaches UploadPexipDocument as
                // the next time mark.
                UploadPexipDocument(docName, lastTimeMark, xmlDocument.OuterXml);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, @"Unable to extract XML data at URL: {0} for system {1} #{2}", this.Url, this.System.name, this.System.id);
                // Rethrown after logging so the caller sees the failure; batches uploaded earlier
                // in this call stay uploaded.
                throw;
            }
        }

        /// <summary>
        /// Fetches one page and converts the JSON body to XML under an element named root. It reads
        /// meta/next into nextUrl and returns the root/objects nodes, one per array item, since
        /// Json.NET maps arrays to repeated elements. When the body is null, nextUrl is left
        /// unchanged and null is returned.
        /// </summary>
        protected virtual XmlNodeList GetPexipData(string url, string root, ref string nextUrl)
        {
            var metaPath = String.Format(@"{0}{1}", root, @"/meta");
            XmlNodeList responseNodes = null;
            try
            {
                var strResponse = HttpIntf.Get(url);
                if (strResponse != null)
                {
                    // Convert Json string response to Xml content
                    var xmlResponse = JsonConvert.DeserializeXmlNode(strResponse, root);
                    // The next link is read through a separate XPathDocument over the converted
                    // XML, while the records are selected from the XmlDocument itself.
                    using (var input = new StringReader(xmlResponse.InnerXml))
                    {
                        var xPathDoc = new XPathDocument(input);
                        var navigator = xPathDoc.CreateNavigator();

                        // Catch the next url for query
                        nextUrl = XPathUtil.GetString(navigator, String.Format(@"{0}{1}", metaPath, @"/next"));
                    }

                    // Only process rows inside the objects path
                    var objPath = String.Format(@"{0}{1}", root, @"/objects");
                    responseNodes = xmlResponse.SelectNodes(objPath);
                }

            }
            catch (Exception exception)
            {
                Logger.Error(exception, @"Unable to extract XML data at URL: {0} for system {1} #{2}", url, this.System.name, this.System.id);
                throw;
            }
            return responseNodes;
        }

        /// <summary>
        /// Parses a time string and converts it to local time; ToLocalTime treats a string without
        /// zone information as UTC.
        /// </summary>
        protected static DateTime PexipDateFromString(string dateString)
        {
            return DateTime.Parse(dateString).ToLocalTime();
        }

        /// <summary>
        /// Formats in UTC with the sortable pattern yyyy-MM-ddTHH:mm:ss, which has no zone suffix.
        /// An Unspecified value is treated as local before conversion.
        /// </summary>
        protected static string PexipDateString(DateTime date)
        {
            return string.Format(@"{0}", date.ToUniversalTime().ToString("s"));
        }

        /// <summary>
        /// Only documents of type PexipCdrLog carry the forward time mark. For other types the
        /// metadata stays null and the mark is dropped.
        /// </summary>
        protected virtual void UploadPexipDocument(string docName, string nextTimeMark, string xmlResponse)
        {
            var metaDataDict = new Dictionary<string, string>();
            string metaData = null;
            // List of Conference/Participants using time mark
            if (String.Equals(this.DocumentType, @"PexipCdrLog"))
            {
                metaDataDict[MetaDataForwardTimeMark] = nextTimeMark;
                metaData = StringDataUtil.ComposeData(metaDataDict);
            }
            UploadDocument(docName, metaData, xmlResponse);
        }

        /// <summary>
        /// Like the getters below, builds a status or configuration URL and returns every page
        /// merged into one XML string by the private overload.
        /// </summary>
        internal string GetLicenceData()
        {
            var url = String.Format(@"{0}{1}{2}", Url, ConfigUrlRestApi, LicenseList);
            return GetPexipData(url);
        }

        internal string GetParticipantData()
        {
            var url = String.Format(@"{0}{1}{2}", Url, StatusUrlRestApi, ParticipantList);
            return GetPexipData(url);
        }

        internal string GetWorkerVmData()
        {
            var url = String.Format(@"{0}{1}{2}", Url, StatusUrlRestApi, WorkerVm);
            return GetPexipData(url);
        }

        internal string GetSystemLocationData()
        {
            var url = String.Format(@"{0}{1}{2}", Url, StatusUrlRestApi, SystemLocation);
            return GetPexipData(url);
        }

        internal string GetWorkerVmConfigData()
        {
            var url = String.Format(@"{0}{1}{2}", Url, ConfigUrlRestApi, WorkerVm);
            return GetPexipData(url);
        }

        internal string GetSystemLocationConfigData()
        {
            var url = String.Format(@"{0}{1}{2}", Url, ConfigUrlRestApi, SystemLocation);
            return GetPexipData(url);
        }

        internal string GetBackplanesListData()
        {
            var url = String.Format(@"{0}{1}{2}", Url, StatusUrlRestApi, BackplanesList);
            return GetPexipData(url);
        }

        /// <summary>
        /// Builds base URL, status path, /backplane/, the id, then /media_stream; for example, id 7
        /// gives .../backplane/7/media_stream.
        /// </summary>
        internal string GetBackplaneMediaStreamData(string backplaneId)
        {
            var url = String.Format(@"{0}{1}{2}{3}/{4}", Url, StatusUrlRestApi, Backplane, backplaneId, "media_stream");
            return GetPexipData(url);
        }
        /// <summary>
        /// Follows meta/next links until none is left, appends every objects element of each page
        /// under one response root, and returns the document's XML. A null body or null conversion
        /// stops early and returns what was gathered so far, which on the first page is only the
        /// empty root.
        /// </summary>
        private string GetPexipData(string url)
        {
            var responseXmlResult = new XmlDocument();
            responseXmlResult.CreateXmlDeclaration("1.0", "UTF-8", null);
            // Create a new root element 
            var rootElement = responseXmlResult.CreateElement(RootNameResponse);
            responseXmlResult.AppendChild(rootElement);
            do
            {
                Logger.Trace("Begin Pexip GET to URL {0}", url);
                // GET Json response from pexip
                var strResponse = HttpIntf.Get(url);
                if (strResponse == null)
                {
                    return responseXmlResult.InnerXml;
                }

                // Convert Json string response to Xml content
                var xmlResponse = JsonConvert.DeserializeXmlNode(strResponse, RootNameResponse);
                if (xmlResponse == null)
                {
                    return responseXmlResult.InnerXml;
                }

                // For each result concat to the new response
                var responseData = xmlResponse.GetElementsByTagName(ResponseAttrObjects);
                foreach (XmlNode xmlNode in responseData)
                {
                    var importNode = responseXmlResult.ImportNode(xmlNode, true);
                    rootElement.AppendChild(importNode);
                }

                // Catch the next url 
                var nextUrl = XPathUtil.GetString(xmlResponse.CreateNavigator(), ResponsePathNextUrl);
                // The next link is appended to Url, so it is taken as a path relative to the
                // system address.
                url = string.IsNullOrEmpty(nextUrl) ? null : Url + nextUrl;
            } while (url != null);

            return responseXmlResult.InnerXml;
        }
    }
}
