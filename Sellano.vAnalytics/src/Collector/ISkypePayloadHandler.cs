namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Takes the body that a Skype for Business SDN manager POSTs to SkypeHttpReceiver for a front
    /// end the handler subscribed with.
    /// </summary>
    public interface ISkypePayloadHandler
    {
        void OnReceiving(string payload);
    }
}
