namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Direction of delta polling in database collectors. Default and Forward read rows newer than
    /// the stored progress; Default starts with no lower date bound, Forward from a start date
    /// (van.poll.delta.forceStartDateUtc, else one day back). Backward reads older rows, newest
    /// first, down to van.poll.delta.backwardLimitInDays before that start date.
    /// </summary>
    public enum CollectorDirection
    {
        Default,
        Forward,
        Backward
    }
}
