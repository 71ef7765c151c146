namespace Sellano.vAnalytics.RealTime.Presence
{
    /// <summary>
    /// Raised by EndpointPresenceManager after UpdateEndpoints has taken in a changed endpoint
    /// list, so that listeners such as CucmAdapter can re-read the devices they watch.
    /// </summary>
    public delegate void EndpointsConfigChangeSignal();
}
