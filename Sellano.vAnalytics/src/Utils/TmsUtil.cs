namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// TMS helpers for the configuration screens.
    /// </summary>
    public static class TmsUtil
    {
        /// <summary>
        /// Whether the endpoint credentials TMS keeps encrypted in its database can be decoded on
        /// this machine, which the one-off endpoint sync of the system screen requires. This code
        /// holds no decoder for them, so the answer is false; TmsDataCollector.TmsEndpointSync
        /// sends endpoints without credentials.
        /// </summary>
        public static bool CanDecode()
        {
            return false;
        }
    }
}
