using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics
{
    /// <summary>
    /// What collectors need from the back-end connection: configuration values, the last document
    /// uploaded for a system and document type, and uploads. ServiceWrapper implements it, and every
    /// DataCollector and RealTimeCollector holds it as Helper.
    /// </summary>
    public interface ICollectorHelper
    {
        /// <summary>
        /// The server's configuration value for key, or defaultValue when it is unset or empty.
        /// </summary>
        string GetConfigValue(string key, string defaultValue);

        /// <summary>
        /// The server's configuration value for key converted to T, or defaultValue when it is
        /// unset, empty or does not convert.
        /// </summary>
        T GetConfigValue<T>(string key, T defaultValue);

        /// <summary>
        /// The last document of docType for the system, from the local queue first and then from
        /// the receiver; null when there is none.
        /// </summary>
        Document GetLastDocument(long systemId, string docType);

        /// <summary>
        /// Queues the document for upload; -1 signals failure.
        /// </summary>
        long UploadDocument(Document doc);

        /// <summary>
        /// Sends one real-time frame (JSON) for a system.
        /// </summary>
        void UploadRealTimeSystemDoc(string rtDoc);
    }
}
