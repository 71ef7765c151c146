/*
 * Groups the calls into four areas: the server connection, the component list, the component
 * currently being added or edited, and the collector service. The current-component members act on
 * whichever component SetCurrentComponentForEdit or SetCurrentComponentForAdd selected. Settings
 * arrive through separate setters and checks per area (app server, database, TMS sync, Acano,
 * Skype front end, Exchange), and SaveCurrentComponentOnServer takes a flag saying whether the
 * component was validated.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using Sellano.Common;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// What the wizard pages and the settings controls ask of the configuration tool: the server
    /// connection, the infrastructure components and the one being added or edited, and the
    /// data collector service. ConfigManager is the implementation.
    /// </summary>
    public interface IManageConfigurations
    {
        #region Server connection

        R2Config AppConnectionSettings { get; }

        void SetAppsConnectionProperties(string serverURL, string username, string password);

        void SetProxyProperties(string proxyServer, string port);

        void SetProxyAuthProperties(string username, string password);

        void UnSetProxyProperties();

        void UnSetProxyAuthProperties();

        bool ValidateConnectionToConfigServices();

        bool ValidateConnectionToReceiverServices();

        bool ValidateConnectionToRealtimeServices();

        /// <summary>
        /// Looks up a configuration value by key; defaultValue is default(T) when omitted.
        /// </summary>
        T GetConfigValue<T>(string cfgKey, T defaultValue = default);

        #endregion

        #region Components

        /// <summary>
        /// reload defaults to false.
        /// </summary>
        List<Component> GetComponents(bool reload = false);

        List<string> GetAllowedComponentTypes();

        /// <summary>
        /// These three take a component type string and tell a page which groups of fields or
        /// options apply to it.
        /// </summary>
        bool ShowAppServerFields(string componentType);

        bool ShowDatabaseFields(string componentType);

        bool ShowTMSSyncOptions(string componentType);

        string GetComponentAdminURLFormat(string componentType);

        void DisableComponent(long id);

        bool CheckDuplicateServerSettings(string server, long compId, string compType);

        #endregion

        #region Current component

        Component CurrentComponent { get; }

        string ShortInfrastructureType { get; }

        bool IsCurrentComponentInEdit { get; }

        void SetCurrentComponentForEdit(long Id);

        void SetCurrentComponentForAdd();

        void SaveCurrentComponentGeneralInfo(string componentType, string componentName, string componentDescription);

        void SaveCurrentComponentOnServer(bool validated);

        /// <summary>
        /// useSsl is nullable and defaults to null when omitted.
        /// </summary>
        void SetCurrentComponentAppServer(string appServer, bool? useSsl = null);

        void SetCurrentComponentAppServerCredentials(string username, string password);

        bool ValidateCurrentComponentAppSettings(string componentType);

        /// <summary>
        /// An overload of the check above that also takes a protocol string.
        /// </summary>
        bool ValidateCurrentComponentAppSettings(string componentType, string protocol);

        void SetCurrentComponentDBServerSettings(string dbserver, string port);

        /// <summary>
        /// authType defaults to SQLServer; DbAuthenticationType also has None, Default and Windows.
        /// </summary>
        void SetCurrentComponentDBInstanceSettings(string instance, string database, string username, string password, DbAuthenticationType authType = DbAuthenticationType.SQLServer);

        /// <summary>
        /// Unlike the two database setters above, this one takes an id and all of the database
        /// settings in a single call.
        /// </summary>
        void SetCurrentComponentDbSettings(int id, string host, string port, string instance, string databaseName, string username, string password);

        void SetCurrentComponentDBTimeZone(string tz);

        bool ValidateCurrentComponentDBSettings(string componentType);

        void SetCurrentComponentTMSSyncSetting(bool sync);

        string SyncTMS();

        void SetCurrentComponentAcanoSetting(string url);

        /// <summary>
        /// The capacity values arrive as strings, mediaTokenLimit included, with acanoIsEdgeOnly as
        /// a flag; GetAcanoURL takes the same flag.
        /// </summary>
        void SetCurrentComponentAcanoCapacitySetting(string serverType, string mediaTokenLimit, bool acanoIsEdgeOnly);

        string GetAcanoURL(bool acanoIsEdgeOnly);

        void SetCurrentComponentSkypeFrontEndSettings(string hostName, string username, string password);

        void SetCurrentComponentExchangeType(bool useOffice365);

        #endregion

        #region Service

        /// <summary>
        /// The status is a System.ServiceProcess.ServiceControllerStatus, for example Running or
        /// Stopped.
        /// </summary>
        ServiceControllerStatus GetServiceStatus();

        void StartServices();

        #endregion
    }
}
