using System;

namespace Sellano.vAnalytics.Collector.Exchange
{
    /// <summary>
    /// The service account that the EWS connections log in with. The EWS URL found by
    /// Autodiscover is stored back into it.
    /// </summary>
    public interface IUserData
    {
        string EmailAddress { get; }
        string Password { get; }
        Uri AutodiscoverUrl { get; set; }
    }
}
