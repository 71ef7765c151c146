/*
 * Pairs a meeting with a resolver and status fields; Id reads through to Meeting, so Meeting must
 * be set before Id is read.
 */
using Sellano.Common.Expression;
using Sellano.vAnalytics.RDS;

namespace Sellano.vAnalytics.Collector.Exchange
{
    public class MeetingContext
    {
        public string Id
        {
            get { return Meeting.Id; }
        }
        public bool WasSeen;
        public Meeting Meeting;
        public IResolver Resolver;

        internal string Notified;
        internal string NotifMessage;
    }
}
