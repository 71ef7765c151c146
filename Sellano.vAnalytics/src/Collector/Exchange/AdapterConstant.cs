using Microsoft.Exchange.WebServices.Data;

namespace Sellano.vAnalytics.Collector.Exchange
{
    /// <summary>
    /// Settings shared by the EWS connections.
    /// </summary>
    public static class AdapterConstant
    {
        /// <summary>
        /// The Exchange version new connections ask for; EwsAdapter sets it from the system's config.
        /// </summary>
        public static ExchangeVersion Version { get; set; } = ExchangeVersion.Exchange2013;
    }
}
