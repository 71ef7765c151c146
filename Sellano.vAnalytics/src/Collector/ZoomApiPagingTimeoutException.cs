/*
 * Reports a paging timeout, which has no API code, so Code is fixed at -1.
 */
namespace Sellano.vAnalytics.Collector
{
    public class ZoomApiPagingTimeoutException : ZoomApiException
    {
        public ZoomApiPagingTimeoutException(string message, string originalStackTrace) : base(message, -1, originalStackTrace) { }
    }
}
