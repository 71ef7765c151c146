/*
 * Points the generated portal admin client at the v1_1 admin service under a base URL, and adds a
 * precomputed HTTP Basic Authorization header to each web request it creates.
 */
#pragma warning disable 1591

namespace Sellano.VidyoRemoteManagement
{

    using System;
    using System.Net;
    using NLog;

    internal class VidyoPortalAdminServiceWithAuthentication : VidyoPortalAdmin.VidyoPortalAdminService
    {
        private readonly string _authValue;

        public VidyoPortalAdminServiceWithAuthentication(string url, string username, string password)
        {
            Url = string.Format("{0}/services/v1_1/VidyoPortalAdminService/", url.Trim('/'));

            // Encoded once here; ASCII encoding turns any non-ASCII credential character into '?'.
            _authValue = string.Format("Basic {0}", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password)));
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            request.Headers.Add("Authorization", _authValue);
            return request;
        }
    }

}

#pragma warning restore 1591
