namespace Sellano.vAnalytics.RealTime.Presence
{
    /// <summary>
    /// Presence of an address or endpoint as the real-time collectors report it. The order of the
    /// values matters: when several systems report one address, InCall wins and otherwise the
    /// highest numeric value does. The name (ToString) is what the endpoint frames upload.
    /// </summary>
    public enum PresenceStatus
    {
        None = 0,
        NotAvailable = 1,
        Registered = 2,
        Available = 3,
        InCall = 4
    }
}
