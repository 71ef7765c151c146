/*
 * Exception that holds only a message, passed straight to Exception.
 */
using System;

namespace Sellano.vAnalytics.Collector
{
    public class RmxException : Exception
    {
        public RmxException(string message) : base(message)
        {
        }
    }
}
