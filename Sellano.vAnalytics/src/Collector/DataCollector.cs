/*
 * Base for collectors bound to one system. Subclasses implement Poll and TestConnection and use
 * the protected helpers to read the last uploaded document's metadata and to upload new documents
 * stamped with the system's id, name and type and with DocumentType. Every service call goes
 * through Helper, which the constructor sets to ServiceWrapper.Instance. The upload helpers log
 * failures and return false instead of throwing. The metadata helpers return null or an empty map
 * when no document exists.
 */
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Utils;

namespace Sellano.vAnalytics.Collector
{
    public abstract class DataCollector : IDisposable
    {
        #region instance fields, attributes, properties
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public const string ConnInfoUsername2 = "Username2";
        public const string ConnInfoPassword2 = "Password2";
        public const string ConnInfoHost2 = "Host2";

        protected const string ErrorUnableToConnect = "Unable to connect to system";
        protected const string ErrorUnableToConnectApi = "API Fault";

        public static string AppDataHome
        {
            get { return AppConstant.AppDataHome; }
        }

        internal readonly ViSystem System;

        public ICollectorHelper Helper { get; private set; }

        public abstract bool Poll();

        public abstract TestConnectionStatus TestConnection();

        /// <summary>
        /// Sets the server logging context to this system's id for the duration of the test. The
        /// previous value is restored even if TestConnection throws.
        /// </summary>
        public TestConnectionStatus DoTestConnection()
        {
            var oldCtx = ServerLoggingTarget.CurrentContext;
            ServerLoggingTarget.CurrentContext = System.id;
            try
            {
                return TestConnection();
            }
            finally
            {
                ServerLoggingTarget.CurrentContext = oldCtx;
            }
        }

        /// <summary>
        /// Defaults to the class name without "Collector", so AcanoCdrLogCollector gives
        /// "AcanoCdrLog" and AppsDataCollector gives "AppsData". GetLastDocument looks documents up
        /// by this value, so subclasses that resume from stored metadata rely on it staying the
        /// same.
        /// </summary>
        public virtual string DocumentType { get { return GetType().Name.Replace("Collector", ""); } }
        #endregion

        #region c-tor
        protected DataCollector(ViSystem system)
        {
            System = system;
            Helper = ServiceWrapper.Instance;
        }
        #endregion

        #region protected utility functions
        protected Document GetLastDocument()
        {
            if (System == null)
            {
                Logger.Warn("GetLastDocument invoked with null System. Exiting...");
                return null;
            }
            return Helper.GetLastDocument(System.id, DocumentType);
        }

        /// <summary>
        /// Text bodies are treated as XML by default and passed through CleanupXml. Use the
        /// four-argument overload with false for bodies that are not XML.
        /// </summary>
        protected bool UploadDocument(string docName, string metadata, string contents)
        {
            return UploadDocument(docName, metadata, contents, true);
        }

        protected bool UploadDocument(string docName, string metadata, string data, bool bDataIsXml)
        {
            try
            {
                if (System == null)
                {
                    Logger.Warn("Call to DataCollector.UploadDocument with null System. Exiting...");
                    return false;
                }

                if (bDataIsXml)
                {
                    data = XmlStringUtil.CleanupXml(data);
                }

                var doc = new Document
                {
                    name = docName,
                    docType = DocumentType,
                    metadata = metadata,
                    systemId = System.id,
                    systemName = System.name,
                    systemType = System.type,
                    body = data
                };
                long result = Helper.UploadDocument(doc);
                // Helper.UploadDocument signals failure with -1, and any other result counts as
                // success. Exceptions are logged and turned into false.
                return result != -1L;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error uploading document with name {0}", docName);
            }
            return false;
        }

        /// <summary>
        /// Sets zipBody instead of body and skips XML cleanup. AcanoCdrLogCollector passes null
        /// here to upload a document that carries only its metadata.
        /// </summary>
        protected bool UploadDocument(string docName, string metadata, byte[] data)
        {
            try
            {
                if (System == null)
                {
                    Logger.Warn("Call to DataCollector.UploadDocument with null System. Exiting...");
                    return false;
                }

                var doc = new Document
                {
                    name = docName,
                    docType = DocumentType,
                    metadata = metadata,
                    systemId = System.id,
                    systemName = System.name,
                    systemType = System.type,
                    zipBody = data
                };
                long result = Helper.UploadDocument(doc);
                return result != -1L;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error uploading document with name {0}", docName);
            }
            return false;
        }

        /// <summary>
        /// Unlike ExtractMetadataValueFromDoc, a null document yields an empty map rather than
        /// null, so callers can query the result without a null check.
        /// </summary>
        protected IDictionary<string, string> ExtractMetadataFromDoc(Document doc)
        {
            if (doc != null)
                return StringDataUtil.DecomposeData(doc.metadata);

            var skey = System == null ? "null System" : string.Format("{0} #{1}", System.name, System.id);
            Logger.Warn("Null document found for system {0}", skey);
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns null when the document is missing, when the key is absent, or when parsing
        /// throws, and the exception is swallowed after logging. AppsDataCollector turns that null
        /// into a starting mark of 0.
        /// </summary>
        protected string ExtractMetadataValueFromDoc(string key, Document doc)
        {
            var skey = System == null ? "null System" : string.Format("{0} #{1}", System.name, System.id);
            try
            {
                if (doc == null)
                {
                    Logger.Warn("No document history found for system {0}", skey);
                    return null;
                }
                var keyValuePairs = StringDataUtil.DecomposeData(doc.metadata);
                if (keyValuePairs.ContainsKey(key))
                    return keyValuePairs[key];

                Logger.Warn("Unable to derive metadata for key {0} for system {1}", key, skey);
                return null;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception occurred while deriving metadata for system {0}", skey);
                return null;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Subclasses that hold registrations override this; AcanoCdrLogCollector unsubscribes its
        /// token here.
        /// </summary>
        public virtual void Dispose()
        {
            // nop
        }
        #endregion
    }
}
