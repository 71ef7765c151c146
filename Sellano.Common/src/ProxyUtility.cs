using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Sellano.Common
{
    public static class ProxyUtility
    {
        private static string[] _bypassList = new string[0];

        /// <summary>
        /// The bypass list as WebProxy takes it (regular expressions), for R2Config.ApplyProxySettings.
        /// </summary>
        internal static string[] BypassList
        {
            get { return _bypassList; }
        }

        /// <summary>
        /// Sets the hosts reached without the process-wide proxy: names or addresses, '*' standing
        /// for any text (e.g. "*.example.com"). Applies to the proxy set by
        /// R2Config.ApplyProxySettings, now and when it is set again.
        /// </summary>
        public static void SetBypassList(string[] hosts)
        {
            _bypassList = hosts.Select(h => Regex.Escape(h).Replace("\\*", ".*")).ToArray();
            var proxy = WebRequest.DefaultWebProxy as WebProxy;
            if (proxy != null)
            {
                proxy.BypassList = _bypassList;
            }
        }
    }
}
