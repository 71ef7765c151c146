/*
 * Polls an RPRM system. When the per-system dashboard API setting is on, it fetches the device
 * list through an adapter built from the system URL and credentials, validates it, and uploads it
 * under the system name plus "RprmDevices". In every case it then uploads the file data for
 * Devices and reports success.
 */
using Sellano.vAnalytics.Config;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public sealed class RprmDataCollector : RprmCollector
    {
        private const string DocTypeRprmDevices = "RprmDevices";

        private readonly RprmAdapter _adapter;

        /// <summary>
        /// Enabled per system through configuration.
        /// </summary>
        private readonly bool _dashboardApiEnabled;
        internal RprmDataCollector(ViSystem system) : base(system)
        {
            _dashboardApiEnabled = system.GetConfig("van.rprm.dashboard.api.enabled", false);

            _adapter = new RprmAdapter(Url, this.System.username, this.System.password);
        }

        public override bool Poll()
        {
            if (_dashboardApiEnabled)
            {
                var devices = _adapter.GetDevices();
                ValidateResponseData(DocTypeRprmDevices, devices);
                UploadDocument(string.Format("{0}:{1}", System.name, DocTypeRprmDevices), metadata: null, contents: devices);
            }

            UploadFileData(Devices);
            return true;
        }
    }
}
