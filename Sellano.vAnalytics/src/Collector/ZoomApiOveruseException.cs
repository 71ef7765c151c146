/*
 * Groups overuse errors under the base API exception, passing message, code and trace through
 * unchanged.
 */
namespace Sellano.vAnalytics.Collector
{
    public class ZoomApiOveruseException : ZoomApiException
    {
        public ZoomApiOveruseException(string message, int code, string originalStackTrace) : base(message, code, originalStackTrace) { }
    }
}
