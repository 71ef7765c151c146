using System.Collections.Generic;
using NLog;

namespace Sellano.Common
{
    /// <summary>
    /// Re-posts raw payloads to a list of URLs. A failure at one URL is logged and does not stop
    /// the others; nothing is thrown to the caller.
    /// </summary>
    public class HttpUrlsForwarder
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly List<string> _urls = new List<string>();
        private readonly HttpInterface _httpInterface = new HttpInterface();

        /// <summary>
        /// Adds the URLs to forward to; blank entries are skipped.
        /// </summary>
        public void AddUrls(string[] urls)
        {
            lock (_urls)
            {
                foreach (var url in urls)
                {
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        _urls.Add(url.Trim());
                    }
                }
            }
        }

        /// <summary>
        /// POSTs the payload to every URL in turn.
        /// </summary>
        public void SendPayload(string payload)
        {
            string[] urls;
            lock (_urls)
            {
                urls = _urls.ToArray();
            }
            foreach (var url in urls)
            {
                try
                {
                    var response = _httpInterface.Post(url, payload);
                    Logger.Trace("Payload forwarded to {0}, response: {1}", url, response);
                }
                catch (System.Exception e)
                {
                    Logger.Warn(e, "Unable to forward payload to {0}", url);
                }
            }
        }
    }
}
