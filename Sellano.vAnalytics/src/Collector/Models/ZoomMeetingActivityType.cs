namespace Sellano.vAnalytics.Collector.Models
{
    /// <summary>
    /// Which meetings a Zoom v1 metrics request asks for; the numeric value is sent as its "type"
    /// parameter.
    /// </summary>
    public enum ZoomMeetingActivityType
    {
        LiveMeeting = 1,
        PastMeeting = 2
    }
}
