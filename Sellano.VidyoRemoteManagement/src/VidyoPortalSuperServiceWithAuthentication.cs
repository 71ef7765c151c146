/*
 * Points the VidyoPortalSuperService client at a portal's super service endpoint and attaches a
 * Basic Authorization header, built once from the credentials, to each request.
 */
using System;
using System.Net;
using System.Text;
using Sellano.VidyoRemoteManagement.VidyoPortalSuper;

namespace Sellano.VidyoRemoteManagement
{
    class VidyoPortalSuperServiceWithAuthentication : VidyoPortalSuperService
    {
        private readonly string _authValue;
        
        public VidyoPortalSuperServiceWithAuthentication(string url, string username, string password)
        {
            // Slashes at both ends of url are trimmed, so "host/" and "host" both give
            // "host/services/VidyoPortalSuperService/".
            Url = String.Format("{0}/services/VidyoPortalSuperService/", url.Trim('/'));
            _authValue = String.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password)));
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest webRequest = base.GetWebRequest(uri);
            // Sent on every request instead of waiting for an authentication challenge.
            webRequest.Headers.Add("Authorization", _authValue);
            return webRequest;
        }
    }
}
