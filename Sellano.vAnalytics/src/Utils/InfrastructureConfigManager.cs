/*
 * Loads infrastructure entries from the application's custom configuration section into a static
 * cache and answers lookups for messages, settings, database settings and API settings by
 * infrastructure type. The static constructor calls Reload once, Reload swaps in a freshly built
 * cache, and every getter reads that cache. Lookups try the named infrastructure first and then
 * fall back to the entry whose type is "default", which must exist exactly once for those
 * fallbacks. The database and API getters write default values into the cached objects they
 * return, so those changes last until the next Reload. The map classes hold plain copies of the
 * configuration elements.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq; 

namespace Sellano.vAnalytics.Utils
{
    public static class InfrastructureConfigManager
    {
        #region #Properties#

        /// <summary>
        /// Shared cache read by every getter; Reload replaces the reference as a whole, so a caller
        /// that already holds entries from the old cache keeps them.
        /// </summary>
        private static IEnumerable<InfrastructureConfig> Infrastructures { get; set; }

        #endregion
        
        #region #Constructor#

        /// <summary>
        /// Runs once, before the first member of the class is used; an exception thrown while
        /// reading the configuration surfaces as a TypeInitializationException.
        /// </summary>
        static InfrastructureConfigManager()
        {
            Reload();
        }

        #endregion
        
        #region #Methods#

        /// <summary>
        /// Rebuilds every entry from configuration, which also drops any ports or API labels that
        /// earlier getter calls filled in from the default infrastructure.
        /// </summary>
        public static void Reload()
        {
            Infrastructures = LoadDataFromConfig();
        }

        /// <summary>
        /// Resolution order: the named infrastructure's message of the given type, then the default
        /// infrastructure's message of that type, then the default infrastructure's message typed
        /// "default", then defaultError. Empty content counts as missing at each step. For example,
        /// an unknown type "x" with Default goes straight to the default infrastructure and returns
        /// its "Default" message.
        /// </summary>
        public static string GetMessage(InfrastructureMessageType messageType = InfrastructureMessageType.Default, string infrastructureType = "default", string defaultError = "Something went wrong. Please contact Sellano technical support.")
        {
            // The infrastructure type match is case-sensitive, and SingleOrDefault throws
            // InvalidOperationException if two cached entries share the type.
            InfrastructureConfig infrastructureConfig = Infrastructures.SingleOrDefault(record => record.InfrastructureType == infrastructureType);
            if (infrastructureConfig != null)
            {
                // The message type is compared, ignoring case, with the enum member's name, so an
                // enum value Default matches "default" in configuration.
                MessageMap message = infrastructureConfig.Messages.SingleOrDefault(msg => msg.Type.Equals(messageType.ToString(), StringComparison.InvariantCultureIgnoreCase));
                if (message != null && !string.IsNullOrEmpty(message.Content))
                {
                    return message.Content;
                }
            }

            // GetDefaultConfig uses Single, so this throws when configuration has no "default"
            // infrastructure or has more than one.
            InfrastructureConfig defaultConfig = GetDefaultConfig();
            if (defaultConfig != null && defaultConfig.Messages != null)
            {
                MessageMap message = defaultConfig.Messages.SingleOrDefault(msg => msg.Type.Equals(messageType.ToString(), StringComparison.InvariantCultureIgnoreCase));
                if (message != null && !string.IsNullOrEmpty(message.Content))
                {
                    return message.Content;
                }

                // Unlike the lookup above, this match is exact and case-sensitive on the literal
                // "default".
                MessageMap defaultMessage = defaultConfig.Messages.SingleOrDefault(msg => msg.Type == "default");
                if (defaultMessage != null && !string.IsNullOrEmpty(defaultMessage.Content))
                {
                    return defaultMessage.Content;
                }
            }
            return defaultError; 
        }

        /// <summary>
        /// Works like GetMessage but for key/value settings, with keys compared after lower-casing
        /// both sides. An empty stored value falls through to the default infrastructure and then
        /// to defaultValue.
        /// </summary>
        public static string GetSetting(string key, string infrastructureType = "default", string defaultValue = null)
        {
            InfrastructureConfig infrastructureConfig = Infrastructures.SingleOrDefault(record => record.InfrastructureType == infrastructureType);
            if (infrastructureConfig != null)
            {
                SettingMap setting = infrastructureConfig.Settings.SingleOrDefault(set => set.Key.ToLower() == key.ToLower());
                if (setting != null && !string.IsNullOrEmpty(setting.Value))
                {
                    return setting.Value;
                }
            }

            InfrastructureConfig defaultConfig = GetDefaultConfig();
            if (defaultConfig != null && defaultConfig.Messages != null)
            {
                SettingMap setting = defaultConfig.Settings.SingleOrDefault(set => set.Key.ToLower() == key.ToLower());
                if (setting != null && !string.IsNullOrEmpty(setting.Value))
                {
                    return setting.Value;
                }
            }
            return defaultValue ?? null;
        }

        /// <summary>
        /// Returns the database entries of the named infrastructure, optionally narrowed to one
        /// provider. An unknown type gives an empty list, and the "default" type skips the port
        /// fill-in.
        /// </summary>
        public static IEnumerable<DatabaseSettingsMap> GetDefaultDbSettings(string infrastructureType = "default", DbProvider dbProvider = DbProvider.None)
        {
            InfrastructureConfig infrastructureConfig = Infrastructures.SingleOrDefault(record => record.InfrastructureType == infrastructureType);
            // When the infrastructure exists, this is the cached list itself, not a copy, so the
            // loop below and any caller edits change the cache.
            List<DatabaseSettingsMap> config = infrastructureConfig != null ? infrastructureConfig.DefaultDbSettings : new List<DatabaseSettingsMap>();

            if (infrastructureType != "default")
            {
                InfrastructureConfig defaultConfig = GetDefaultConfig();
                foreach (DatabaseSettingsMap dataCfg in config)
                {
                    if (dataCfg.ServerPort <= 0)
                    {
                        // A port of zero or less takes the first positive port of the same
                        // provider in the default infrastructure, when it has one; otherwise the
                        // port stays as it is. The port is written into the cached entry, so it
                        // stays there until Reload.
                        DatabaseSettingsMap defaultSetting = defaultConfig.DefaultDbSettings.FirstOrDefault(cfg => cfg.ServerPort > 0 && cfg.DbProvider == dataCfg.DbProvider);
                        if (defaultSetting != null)
                        {
                            dataCfg.ServerPort = defaultSetting.ServerPort;
                        }
                    }
                }
            }

            // DbProvider.None means no filtering. Filtering builds a new list, so removing entries
            // from the result then leaves the cache alone.
            if (dbProvider != DbProvider.None && config != null && config.Any())
            {
                config = config.Where(r => r.DbProvider == dbProvider).ToList();
            }

            return config;
        }

        /// <summary>
        /// For a non-default type, each empty or null label and the hostname value are taken from
        /// the default infrastructure and written into the returned object; CustomSettings are not
        /// merged.
        /// </summary>
        public static ApiSettingsMap GetDefaultApiSettings(string infrastructureType = "default")
        {
            InfrastructureConfig infrastructureConfig = Infrastructures.SingleOrDefault(record => record.InfrastructureType == infrastructureType);
            // An unknown type yields a new empty map, which the block below fills entirely from
            // the default infrastructure, so callers still get usable labels.
            ApiSettingsMap config = infrastructureConfig != null ? infrastructureConfig.DefaultApiSettings : new ApiSettingsMap();

            if (infrastructureType != "default")
            {
                InfrastructureConfig defaultConfig = GetDefaultConfig();
                if (string.IsNullOrEmpty(config.DefaultApiHostnameLabel))
                {
                    config.DefaultApiHostnameLabel = defaultConfig.DefaultApiSettings.DefaultApiHostnameLabel;
                }
                if (string.IsNullOrEmpty(config.DefaultApiHostnameValue))
                {
                    config.DefaultApiHostnameValue = defaultConfig.DefaultApiSettings.DefaultApiHostnameValue;
                }
                if (string.IsNullOrEmpty(config.DefaultApiPasswordLabel))
                {
                    config.DefaultApiPasswordLabel = defaultConfig.DefaultApiSettings.DefaultApiPasswordLabel;
                }
                if (string.IsNullOrEmpty(config.DefaultApiUsernameLabel))
                {
                    config.DefaultApiUsernameLabel = defaultConfig.DefaultApiSettings.DefaultApiUsernameLabel;
                }
            }
            return config;
        }
        #endregion

        #region #Non Public Members#

        /// <summary>
        /// Builds one InfrastructureConfig per element of the configuration section's
        /// infrastructure collection, in the order the section enumerates them.
        /// </summary>
        private static IEnumerable<InfrastructureConfig> LoadDataFromConfig()
        {
            List<InfrastructureConfig> infrastructures = new List<InfrastructureConfig>();

            foreach (Infrastructure infrastructureConfig in InfrastructuresConfiguration.GetConfig().Infrastructures)
            {
                infrastructures.Add(new InfrastructureConfig(infrastructureConfig));
            }

            return infrastructures;
        }

        /// <summary>
        /// With a predicate, the result is null when no default entry matches it; without one,
        /// Single demands exactly one default entry.
        /// </summary>
        private static InfrastructureConfig GetDefaultConfig(Func<InfrastructureConfig, bool> predicate = null)
        {
            if (predicate != null)
            {
                return Infrastructures.Where(record => record.InfrastructureType == "default").SingleOrDefault(predicate);
            }

            return Infrastructures.Single(record => record.InfrastructureType == "default");
        }

        #endregion
    }

    /// <summary>
    /// Mutable snapshot of one configured infrastructure; the parameterless constructor ensures all
    /// four collections are never null.
    /// </summary>
    public class InfrastructureConfig
    {
        #region #Properties#

        public string InfrastructureType { get; set; }
        public List<MessageMap> Messages { get; set; }
        public List<SettingMap> Settings { get; set; }
        public List<DatabaseSettingsMap> DefaultDbSettings { get; set; }
        public ApiSettingsMap DefaultApiSettings { get; set; }

        #endregion

        #region #Constructor#

        public InfrastructureConfig()
        {
            Messages = new List<MessageMap>();
            Settings = new List<SettingMap>();
            DefaultDbSettings = new List<DatabaseSettingsMap>();
            DefaultApiSettings = new ApiSettingsMap();
        }

        /// <summary>
        /// A null element returns after the parameterless constructor, leaving InfrastructureType
        /// null and every collection empty.
        /// </summary>
        public InfrastructureConfig(Infrastructure infrastructureConfig) : this()
        {
            if (infrastructureConfig == null)
            {
                return;
            }

            InfrastructureType = infrastructureConfig.Type;
            foreach (Message message in infrastructureConfig.Messages)
            {
                Messages.Add(new MessageMap { Type = message.Type, Content = message.Content });
            }

            foreach (Setting setting in infrastructureConfig.Settings)
            {
                Settings.Add(new SettingMap { Key = setting.Key, Value = setting.Value });
            }

            foreach (Database database in infrastructureConfig.DefaultDbSettings)
            {
                DefaultDbSettings.Add(new DatabaseSettingsMap
                {
                    Key = database.Key,
                    DbName = database.DbName,
                    Instance = database.Instance,
                    DefaultTable = database.DefaultTable,
                    Priority = database.Priority,
                    ServerPort = database.ServerPort,
                    DbProvider = EnumUtil.GetEnumValue(database.DbProvider, DbProvider.MsSql)
                });
            }

            DefaultApiSettings = new ApiSettingsMap(infrastructureConfig.DefaultApiSettings);
        }
        #endregion
    }

    public class MessageMap
    {
        public string Type { get; set; }
        public string Content { get; set; }
    }

    public class SettingMap
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class DatabaseSettingsMap
    {
        public string Key { get; set; }
        public string DbName { get; set; }
        public string Instance { get; set; }
        public string DefaultTable { get; set; }
        public int ServerPort { get; set; }
        public int Priority { get; set; }
        public DbProvider DbProvider { get; set; }
    }

    public class ApiSettingsMap
    {
        #region #Constants#

        /// <summary>
        /// Key names with no case in the constructor's switch, so values under them land in
        /// CustomSettings and are read through GetCustomSetting.
        /// </summary>
        public const string DefaultEwsUrl = "defaultEwsUrl";
        public const string DefaultBackQueryDays = "defaultBackQueryDays";

        #endregion
        
        #region #Properties#

        public string DefaultApiHostnameLabel { get; set; }
        public string DefaultApiHostnameValue { get; set; }
        public string DefaultApiUsernameLabel { get; set; }
        public string DefaultApiPasswordLabel { get; set; }
        public Dictionary<string, string> CustomSettings { get; set; }
         
        #endregion

        #region #Constructor#

        public ApiSettingsMap()
        {
            CustomSettings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Routes the four known keys, matched case-sensitively, to their properties; a repeated
        /// known key keeps its last value. Every other key goes into CustomSettings.
        /// </summary>
        public ApiSettingsMap(ApiConfigCollection collection) : this()
        {
            if (collection != null && collection.Count > 0)
            {
                foreach (ApiConfig config in collection)
                {
                    switch (config.Key)
                    {
                        case "defaultApiHostnameLabel":
                            {
                                DefaultApiHostnameLabel = config.Value;
                                break;
                            }
                        case "defaultApiHostnameValue":
                            {
                                DefaultApiHostnameValue = config.Value;
                                break;
                            }
                        case "defaultApiUsernameLabel":
                            {
                                DefaultApiUsernameLabel = config.Value;
                                break;
                            }
                        case "defaultApiPasswordLabel":
                            {
                                DefaultApiPasswordLabel = config.Value;
                                break;
                            }
                        default:
                            {
                                // Dictionary.Add throws ArgumentException if the collection
                                // repeats an unknown key.
                                CustomSettings.Add(config.Key, config.Value);
                                break;
                            }
                    }
                }
            }
        }

        #endregion
        
        #region #Methods#
        /// <summary>
        /// Returns defaultValue for a null or empty key, an empty dictionary or an absent key. Keys
        /// match case-sensitively, and a stored empty value is returned as it is.
        /// </summary>
        public string GetCustomSetting(string key, string defaultValue = "")
        {
            if (string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            if (!CustomSettings.Any())
            {
                return defaultValue;
            }

            if (!CustomSettings.ContainsKey(key))
            {
                return defaultValue;
            }

            return CustomSettings[key];
        }

        #endregion
    }

    public class InfrastructureMessageBox
    {
        #region #Properties#

        public string Message { get; set; }
        public string Title { get; set; }

        #endregion

        #region #Methods#

        /// <summary>
        /// Joins title and message with one space; a null part renders as empty, so Title "Error"
        /// and a null Message give "Error ".
        /// </summary>
        public override string ToString()
        {
            return $"{Title} {Message}";
        }

        #endregion  

    }
}
