/*
 * Builds Exchange Web Services clients for a service account, acting either as itself or as
 * another mailbox given by SMTP address. When the account has no EWS URL yet, autodiscovery runs
 * with a redirect check that accepts only https. The URL it finds is written back into the shared
 * IUserData, so later calls skip discovery. Impersonating clients are looked up in a per-address
 * cache first and stored there after creation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.Collector.Exchange
{
    public static class Service
    {
        public const int TTL = 1;

        private static readonly Logger Logger;
        private static ServiceCache _cache;
        static Service()
        {
            Service.Logger = LogManager.GetCurrentClassLogger();
            _cache = new ServiceCache();
        }


        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            // A malformed redirect string makes this constructor throw instead of returning false.
            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            // Return the result.
            return result;
        }

        public static ExchangeService ConnectToService(IUserData userData)
        {
            return ConnectToService(userData, null);
        }

        public static ExchangeService ConnectToService(IUserData userData, System.String extra)
        {
            ExchangeService service = new ExchangeService(AdapterConstant.Version);

            // The account's email address serves as the user name of the network credential.
            service.Credentials = new NetworkCredential(userData.EmailAddress, userData.Password);
            if (userData.AutodiscoverUrl == null)
            {
                Logger.Debug(string.Format("Using Autodiscover to find EWS URL for {0}. Please wait... ", userData.EmailAddress));
                service.AutodiscoverUrl(userData.EmailAddress, RedirectionUrlValidationCallback);
                // Writing the discovered URL back changes the caller's IUserData, so the next
                // connection for that account takes the else branch.
                userData.AutodiscoverUrl = service.Url;
                Logger.Debug(string.Format("Autodiscover Complete"));
            }
            else
            {
                Logger.Debug("Using EWS URL from config: {0}", userData.AutodiscoverUrl);
                service.Url = userData.AutodiscoverUrl;
            }
            return service;
        }

        public static ExchangeService ConnectToServiceWithImpersonation(IUserData userData, String impersonatedUserSMTPAddress)
        {
            return ConnectToServiceWithImpersonation(userData, impersonatedUserSMTPAddress, null);
        }
        public static ExchangeService ConnectToServiceWithImpersonation(IUserData userData, String impersonatedUserSMTPAddress, System.String extra)
        {
            // A cache hit returns the stored client without reading userData, so later credential
            // or URL changes reach only newly built clients.
            var service = _cache.Get(impersonatedUserSMTPAddress);
            if (service != null)
            {
                return service;
            }
            ExchangeService newService = new ExchangeService(AdapterConstant.Version);
            newService.Credentials = new NetworkCredential(userData.EmailAddress, userData.Password);
            ImpersonatedUserId impersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, impersonatedUserSMTPAddress);
            newService.ImpersonatedUserId = impersonatedUserId;
            if (userData.AutodiscoverUrl == null)
            {
                Logger.Debug(string.Format("Impersonate using Autodiscover to find EWS URL for {0}. Please wait... ", userData.EmailAddress));
                newService.AutodiscoverUrl(userData.EmailAddress, RedirectionUrlValidationCallback);
                userData.AutodiscoverUrl = newService.Url;
                Logger.Debug(string.Format("Autodiscover Complete"));
            }
            else
            {
                Logger.Trace("EWS URL: {0}", userData.AutodiscoverUrl);
                newService.Url = userData.AutodiscoverUrl;
            }
            // The entry is keyed by the impersonated address alone, not by the service account.
            _cache.Add(impersonatedUserSMTPAddress, newService, newService.Url);
            return newService;
        }

        internal class SvcInstanceHolder
        {
            public string User;
            public Uri AutoDiscoverUrl;
            public ExchangeService ServiceInstance;
            /// <summary>
            /// Defaults to one day ahead, but Add sets its own value.
            /// </summary>
            public DateTime SrvInstanceExpiry = DateTime.Now.AddDays(1);
        }
        /// <summary>
        /// Reads and writes are serialized by a lock that is shared across all instances.
        /// </summary>
        internal class ServiceCache
        {
            private static readonly object CacheLock = new object();
            private readonly Dictionary<string, SvcInstanceHolder> _cache = new Dictionary<string, SvcInstanceHolder>();
            /// <summary>
            /// Replaces any entry for the same user, and the expiry it records is the time of the
            /// call.
            /// </summary>
            public void Add(string user, ExchangeService instance, Uri url)
            {
                lock (CacheLock)
                {
                    _cache[user] = new SvcInstanceHolder{
                        User = user,
                        ServiceInstance = instance,
                        SrvInstanceExpiry = DateTime.Now,
                        AutoDiscoverUrl = url
                    };
                }
            }

            /// <summary>
            /// The lock covers only the lookup. The method returns the client only when the entry
            /// exists, has a URL and expires later than now; otherwise it returns null and the
            /// caller builds a new client.
            /// </summary>
            public ExchangeService Get(string user)
            {
                SvcInstanceHolder holder;
                bool found;
                // The calendar queries run in parallel: a read while another thread adds can throw.
                lock (CacheLock) found = this._cache.TryGetValue(user, out holder);
                if (found)
                {
                    if (holder.AutoDiscoverUrl != null)
                    {
                        if (holder.SrvInstanceExpiry > DateTime.Now)
                        {
                            return holder.ServiceInstance;
                        }
                    }
                }
                return null;
            }
        }
    }
}
