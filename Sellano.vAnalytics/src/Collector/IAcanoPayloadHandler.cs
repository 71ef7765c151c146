namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Takes the body that a device POSTs to AcanoHttpReceiver under the token the handler
    /// subscribed with.
    /// </summary>
    public interface IAcanoPayloadHandler
    {
        void OnReceiving(string payload);
    }
}
