/*
 * A narrower kind of overuse error, so handlers can catch the daily case alone or any overuse.
 */
namespace Sellano.vAnalytics.Collector
{
    public class ZoomApiDailyOveruseException : ZoomApiOveruseException
    {
        public ZoomApiDailyOveruseException(string message, int code, string originalStackTrace) : base(message, code, originalStackTrace) { }
    }
}
