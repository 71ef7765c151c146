namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Takes the body that a TelePresence Server POSTs to CtpsHttpReceiver under the token the
    /// handler subscribed with.
    /// </summary>
    public interface ICtpsPayloadHandler
    {
        void OnReceiving(string payload);
    }
}
