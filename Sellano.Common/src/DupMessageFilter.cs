namespace Sellano.Common
{
    /// <summary>
    /// Keeps a repeated error from flooding the log: a message is included only when it differs from
    /// the message passed just before it.
    /// </summary>
    public class DupMessageFilter
    {
        private string _last;

        /// <summary>
        /// True when the message should be logged, false when it repeats the previous one.
        /// </summary>
        public bool Include(string message)
        {
            bool include = message != _last;
            _last = message;
            return include;
        }
    }
}
