namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Outcome of one real-time poll. The name (ToString) goes into the status of the uploaded
    /// frame; Undefined is the state before the first poll.
    /// </summary>
    public enum RealTimeStatus
    {
        Undefined,
        OK,
        Unreachable,
        Error
    }
}
