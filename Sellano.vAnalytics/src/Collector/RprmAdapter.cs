/*
 * Exposes the internal RprmConnector to outside callers: GetDevices returns the raw device-list
 * SOAP response, and Dispose clears the connector's session token.
 */
using System;
using Sellano.Common;

namespace Sellano.vAnalytics.Collector
{
    public class RprmAdapter : IDisposable
    {
        private readonly RprmConnector _connector;

        public RprmAdapter(string url, string username, string password)
        {
            _connector = new RprmConnector(url, username, password);
        }

        public string GetDevices()
        {
            return _connector.GetDevicesRaw();
        }

        public void Dispose()
        {
            _connector.Dispose();
        }
    }
}
