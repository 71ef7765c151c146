using System.Net;

namespace Sellano.Common
{
    /// <summary>
    /// HttpInterface for Polycom DMA and RPRM systems, whose callers log in first (RPRM's Login,
    /// DMA's CreateConnection) and then send requests in that session: this client keeps the
    /// cookies that the responses set and sends them back with the following requests.
    /// </summary>
    public class PolycomHttpInterface : HttpInterface
    {
        private readonly CookieContainer _sessionCookies = new CookieContainer();

        protected override HttpWebRequest CreateRequest(string url, string method, string[] headers)
        {
            var request = base.CreateRequest(url, method, headers);
            // A container shared through UseCookieContainer takes precedence.
            if (request.CookieContainer == null)
            {
                request.CookieContainer = _sessionCookies;
            }
            return request;
        }
    }
}
