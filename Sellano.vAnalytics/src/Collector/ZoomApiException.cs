/*
 * Carries a numeric error code and a stack trace supplied by the caller that is reported in place
 * of the runtime's own.
 */
using System;

namespace Sellano.vAnalytics.Collector
{
    public class ZoomApiException : Exception
    {
        public int Code { get; set; }
        public string OriginalStackTrace { get; private set; }

        public ZoomApiException(string message, int code, string originalStackTrace) : base(message)
        {
            Code = code;
            OriginalStackTrace = originalStackTrace;
        }

        /// <summary>
        /// Readers see the trace passed in, which may be null, not the place where this exception
        /// was thrown.
        /// </summary>
        public override string StackTrace
        {
            get { return OriginalStackTrace; }
        }
    }
}
