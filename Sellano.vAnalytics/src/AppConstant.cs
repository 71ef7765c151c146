/*
 * Holds process-wide constants and settings: web service paths, the client app type, the data
 * folder, and the config file name and collector service name, which both change when the optional
 * InstanceName is set.
 */
using System;
using System.IO;

namespace Sellano.vAnalytics
{
    internal class AppConstant
    {
        public const string AppName = "vAnalytics";
        public const string CollectorServicePath = "/vdp/services/vAnalyticsDataCollectorService?wsdl";
        public const string ReceiverServicePath = "/adr/services/vReceiverService?wsdl";
        public const string RealTimeServicePath = "/adr/services/vrtReceiverService?wsdl";
        public const string RoomServicePath = "/vdp/services/roomService?wsdl";

        public static string ClientAppType = "vAnalytics";

        private static string _appDataHome = null;
        public static string AppDataHome
        {
            // Lazily defaults to the machine-wide application data folder plus Sellano\vAnalytics.
            // Assigning null makes the next read fall back to that default.
            get { return _appDataHome ?? (_appDataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sellano\\vAnalytics")); }
            set { _appDataHome = value; }
        }

        public static string InstanceName { get; set; }
        /// <summary>
        /// With InstanceName "east" this gives AppDataHome\vAnalytics-east.config; a null or blank
        /// InstanceName gives AppDataHome\vAnalytics.config.
        /// </summary>
        public static string ConfigFilename
        {
            get
            {
                var filename = AppName;
                if (!String.IsNullOrWhiteSpace(InstanceName))
                    filename += "-" + InstanceName;
                return Path.Combine(AppDataHome, filename + ".config");
            }
        }

        /// <summary>
        /// For InstanceName "east" this yields "vAnalyticsDataCollectorService$east"; a null or
        /// blank name gives the bare service name.
        /// </summary>
        public static string AnalyticsDataCollectorServiceName
        {
            get { return "vAnalyticsDataCollectorService" + (String.IsNullOrWhiteSpace(InstanceName) ? "" : "$" + InstanceName); }
        }
    }
}
