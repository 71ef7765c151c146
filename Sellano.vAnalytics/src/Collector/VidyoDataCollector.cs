using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using NLog;
using Sellano.VidyoRemoteManagement;
using Sellano.VidyoRemoteManagement.VidyoPortalSuper;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// The API part of a Vidyo system: reads the portal's super API (SOAP, Basic authentication
    /// sent with every request) and uploads each answer as XML. The call records come from the
    /// portal database through VidyoCdrDataCollector.
    /// </summary>
    public sealed class VidyoDataCollector : UrlDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly VidyoPortalSuperServiceWithAuthentication _superService;

        internal VidyoDataCollector(ViSystem system)
            : base(system)
        {
            _superService = new VidyoPortalSuperServiceWithAuthentication(Url, system.username, system.password);
        }

        /// <summary>
        /// Uploads the tenants, licences, network components, router pools and location tags,
        /// each as "&lt;system name&gt;:&lt;part&gt;".
        /// </summary>
        /// <returns>always true; failures surface as exceptions</returns>
        public override bool Poll()
        {
            UploadApiData("tenants", _superService.getListOfTenants(null, null, null, false, null, false,
                                                                    default(TenantSortingField), false, default(SortingDirection), false));
            UploadApiData("licenses", _superService.getLicenseData(null, false));
            UploadApiData("networkComponents", _superService.listNetworkComponents(null, default(SystemComponentType), false,
                                                                                   default(ComponentStatus), false));
            UploadApiData("routerPools", _superService.getRouterPoolList());
            UploadApiData("locationTags", _superService.getLocationTags());
            return true;
        }

        private void UploadApiData<T>(string part, T data)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, data);
                UploadDocument(String.Format("{0}:{1}", System.name, part), null, writer.ToString());
            }
        }

        /// <summary>
        /// Passes when the portal answers a licence query. A 401 is reported as Unauthorized, a
        /// fault of the API as an API call error.
        /// </summary>
        public override TestConnectionStatus TestConnection()
        {
            try
            {
                _superService.getLicenseData(null, false);
                return new TestConnectionStatus(true);
            }
            catch (WebException ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                var response = ex.Response as HttpWebResponse;
                if (ex.Status == WebExceptionStatus.ProtocolError && response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new TestConnectionStatus(false, new TestConnectionError(ex.Message, TestConnectionStatus.ErrorCode.Unauthorized));
                }
                return new TestConnectionStatus(false, ErrorUnableToConnect);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
                return new TestConnectionStatus(false, new TestConnectionError(ErrorUnableToConnectApi + ": " + ex.Message, TestConnectionStatus.ErrorCode.ApiCallError));
            }
        }

        public override void Dispose()
        {
            _superService.Dispose();
        }
    }
}
