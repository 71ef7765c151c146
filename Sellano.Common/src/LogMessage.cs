using System;

namespace Sellano.Common
{
    /// <summary>
    /// One log record on its way to the server.
    /// </summary>
    public class LogMessage
    {
        public LogMessage(string type, string message, DateTime time, object context)
        {
            Type = type;
            Message = message;
            Time = time;
            Context = context;
        }

        /// <summary>
        /// The NLog level name, e.g. "Info".
        /// </summary>
        public string Type { get; private set; }

        public string Message { get; private set; }

        public DateTime Time { get; private set; }

        /// <summary>
        /// ServerLoggingTarget.CurrentContext of the thread that logged the record (a boxed system
        /// id, or null).
        /// </summary>
        public object Context { get; private set; }
    }
}
