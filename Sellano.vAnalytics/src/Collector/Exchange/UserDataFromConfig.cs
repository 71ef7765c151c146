/*
 * Holds one process-wide service-account identity, built on the first SetUserData call and rebuilt
 * only when forceUpdate is true; later calls with other arguments return the stored instance
 * unchanged. A null URI leaves AutodiscoverUrl null, which makes the Service connect methods run
 * autodiscovery and store the URL they find here.
 */
using System;
using NLog;

namespace Sellano.vAnalytics.Collector.Exchange
{
    public class UserDataFromConfig : IUserData
    {
        public static IUserData SetUserData(string username, string password, Uri autoDiscoverUri, bool forceUpdate = false)
        {
            if (UserData == null || forceUpdate)
            {
                SetUserDataFromConfig(username, password, autoDiscoverUri);
            }
            return UserData;
        }

        private static void SetUserDataFromConfig(string username, string password, Uri autoDiscoverUri)
        {
            // Builds a new instance instead of updating the old one, so code still holding the
            // previous reference keeps the previous values.
            UserData = new UserDataFromConfig();
            UserData.EmailAddress = username;
            Logger.Debug("Service account email: " + UserData.EmailAddress);
            UserData.Password = password;
            if (autoDiscoverUri != null)
            {
                UserData.AutodiscoverUrl = autoDiscoverUri;
            }
            else
            {
                Logger.Warn("EWS Url from config is not valid: {0}. Autodiscover will be tried to find EWS URL.", autoDiscoverUri);
            }
        }

        public string EmailAddress { get; private set; }
        public string Password { get; private set; }
        public Uri AutodiscoverUrl { get; set; }
        public static UserDataFromConfig UserData;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
