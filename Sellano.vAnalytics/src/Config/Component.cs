/*
 * Holds the settings of one configured system and converts them to and from a VAS.ViSystem record.
 * The record's connInfo string is split into a key/value dictionary by
 * StringDataUtil.DecomposeData and rebuilt by ComposeData. The converting constructor and
 * UpdateValues read that dictionary, and GetViSystem writes the properties back over it, so keys
 * this class does not handle survive a round trip. Which keys are read or written depends on the
 * component type description, tested by the static HasDBSettings, HasAppSettings and IsSystem
 * helpers. Passwords kept inside connInfo pass through a PwdCipher built from the matching user
 * name: they are decrypted on read and encrypted on write.
 */
using System.Net;

namespace Sellano.vAnalytics.Config
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using System.Globalization;
    using Sellano.vAnalytics.Collector;
    using Sellano.vAnalytics.Utils;

    public class Component
    {
        /// <summary>
        /// Default for ExchangeRoomsSyncSchedule, set by the parameterless constructor. An
        /// "ExchgRoomsSync.poll.schedule" entry read from connInfo replaces it, and GetViSystem
        /// writes the current value back for Exchange types when it is not blank.
        /// </summary>
        private const string DefaultExchangeSyncSchedule = "0000I0300";

        public long Id { get; set; }

        /// <summary>
        /// Holds the type description, not a raw type code. Every type test here, such as
        /// HasDBSettings(_componentType), compares against SysDef.TypeToDesc results.
        /// </summary>
        private string _componentType;
        /// <summary>
        /// Setting the description also recomputes ComponentSysDefType through SysDef.DescToType,
        /// keeping the two in step. Code that sets ComponentSysDefType afterwards overrides that
        /// derived value.
        /// </summary>
        public string ComponentType
        {
            get
            {
                return _componentType;
            }
            set
            {
                _componentType = value;
                ComponentSysDefType = SysDef.DescToType(value);
            }
        }

        /// <summary>
        /// Raw type code that GetViSystem copies into viSystem.type. Because the setter is
        /// protected, outside code changes it only through ComponentType.
        /// </summary>
        public string ComponentSysDefType { get; protected set; }
        public string ComponentName { get; set; }
        public string ComponentDescription { get; set; }
        public string AppServer { get; set; }

        /// <summary>
        /// These host entries are not assigned anywhere in this class. AppOrDBServerIPHostEntry
        /// prefers the application entry and falls back to the database one.
        /// </summary>
        public IPHostEntry AppServerIPHostEntry { get; set; }
        public IPHostEntry DBServerIPHostEntry { get; set; }

        public string AppProtocol { get; set; }

        public string AppUsername { get; set; }

        public string AppPassword { get; set; }

        public string DatabaseServer { get; set; }

        public string DatabasePort { get; set; }

        public string DatabaseInstance { get; set; }

        public string DatabaseName { get; set; }

        public string DBUserName { get; set; }

        public string DBPassword { get; set; }

        /// <summary>
        /// True for types with database settings but no application settings. The readers set it
        /// true in the database block and back to false in the application block, so with the
        /// current type lists it ends true for TMS, TPE, LYNC, VBRICK, SKYPE and WIRE.
        /// </summary>
        public bool isDBOnly { get; set; }

        public bool TMSEndpointSync { get; set; }

        public bool Enabled { get; set; }

        public string Token { get; set; }

        public string CDRForwardUrl { get; set; }

        public string ConnInfo { get; set; }

        public string AcanoServerType { get; set; }

        public int? AcanoMediaTokenLimit { get; set; }

        public bool? AcanoIsEdgeOnly { get; set; }

        public string SkypeFEServer { get; set; }

        public string SkypeFEServerUsername { get; set; }

        public string SkypeFEServerPassword { get; set; }

        /// <summary>
        /// Extra database connections, keyed by their connInfo key suffix, which starts at 2 in the
        /// readers' loops. GetViSystem writes each entry back under the keys built for that same
        /// suffix.
        /// </summary>
        public IDictionary<int, DbConnectionSettings> AdditionalDatabaseConnectionInfo { get; set; }

        public string TimeZone { get; set; }

        public DbAuthenticationType AuthenticationType { get; set; }

        public string ExchangeRoomsSyncSchedule { get; set; }

        public string ExchangeWebServiceUrl { get; set; }


        /// <summary>
        /// Uses a case-sensitive ordinal substring test, so a URL containing "Office" but not
        /// "office" yields false. A null or blank URL yields false without calling Contains.
        /// </summary>
        public bool IsExchangeOffice365
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ExchangeWebServiceUrl)
                    && ExchangeWebServiceUrl.Contains("office");
            }
        }

        /// <summary>
        /// Falls back to DatabaseServer whenever AppServer is null, empty or whitespace. That is
        /// the case for database-only types, because the readers set AppServer only when
        /// HasAppSettings is true.
        /// </summary>
        public string AppOrDBServer
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(AppServer))
                {
                    return AppServer;
                }
                else
                {
                    return DatabaseServer;
                }
            }
        }

        /// <summary>
        /// Unlike AppOrDBServer, the fallback here happens only when AppServerIPHostEntry is null;
        /// an entry is never tested for being empty.
        /// </summary>
        public IPHostEntry AppOrDBServerIPHostEntry
        {
            get
            {
                return AppServerIPHostEntry ?? DBServerIPHostEntry;
            }
        }

        /// <summary>
        /// The ViSystem constructor chains to this one, so the extra-database dictionary is never
        /// null and the Exchange schedule starts at its default.
        /// </summary>
        public Component()
        {
            ExchangeRoomsSyncSchedule = DefaultExchangeSyncSchedule;
            AdditionalDatabaseConnectionInfo = new Dictionary<int, DbConnectionSettings>();
        }

        /// <summary>
        /// MemberwiseClone copies field values only, so the copy shares the same
        /// AdditionalDatabaseConnectionInfo dictionary and IPHostEntry objects. Adding or changing
        /// an entry through one copy shows in the other.
        /// </summary>
        public Component ShallowCopy()
        {
            return (Component)this.MemberwiseClone();
        }

        /// <summary>
        /// A null record leaves only the defaults and a null ComponentType. ComponentType must
        /// therefore be set before GetViSystem, whose type tests call Equals on it.
        /// </summary>
        public Component(VAS.ViSystem viSystem) : this()
        {
            if (viSystem == null)
            {
                return;
            }

            Id = viSystem.id;
            // The setter derives ComponentSysDefType from the description, and the lines below
            // then replace it with viSystem.type. The stored code wins even if DescToType would
            // map the description differently.
            ComponentType = SysDef.TypeToDesc(viSystem.type);
            ComponentName = viSystem.name;
            ComponentDescription = viSystem.description;
            ComponentSysDefType = viSystem.type;
            Enabled = viSystem.pollEnabled;

            // The raw string is kept so that GetViSystem called without a record can start from it
            // and keep keys this class does not parse.
            ConnInfo = viSystem.connInfo;
            IDictionary<string, string> connInfos = StringDataUtil.DecomposeData(viSystem.connInfo);

            // Database settings
            if (HasDBSettings(_componentType) == true)
            {
                // These keys are read only for types in HasDBSettings. A missing key leaves the
                // property at its default in this constructor.
                if (connInfos.ContainsKey("PortNumber") == true)
                {
                    DatabasePort = connInfos["PortNumber"];
                }

                if (connInfos.ContainsKey("DatabaseName") == true)
                {
                    DatabaseName = connInfos["DatabaseName"];
                }

                if (connInfos.ContainsKey("TimeZone"))
                {
                    TimeZone = connInfos["TimeZone"];
                }

                if (connInfos.ContainsKey("Authentication") == true)
                {
                    // None is passed as the fallback value, so text that does not name an enum
                    // member gives DbAuthenticationType.None.
                    AuthenticationType = EnumUtil.GetEnumValue<DbAuthenticationType>(connInfos["Authentication"], DbAuthenticationType.None);
                }

                // Host has the form server or server\instance. For "sql01\INST", dbHost is
                // ["sql01","INST"]; for "sql01" only the server is set. Empty parts are dropped,
                // so "\sql01" gives server "sql01". The host must be non-null and contain some
                // text besides backslashes, or the index below throws.
                var dbHost = viSystem.host.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                DatabaseServer = dbHost[0];

                if (dbHost.Length > 1)
                {
                    DatabaseInstance = dbHost[1];
                }

                // For a database-only type, the record's own credentials are the database login.
                // For types with both settings they are only a starting value, which Username2 and
                // Password2 replace below.
                DBUserName = viSystem.username;
                DBPassword = viSystem.password;

                this.isDBOnly = true;

                // Types with both settings (TCS and VIDYO in the current lists) keep the
                // application login in the record's host, username and password. Their database
                // login therefore lives in Host2, Username2 and Password2, mirroring what
                // GetViSystem writes.
                if (HasAppSettings(_componentType) == true)
                {
                    if (connInfos.ContainsKey("Username2") == true)
                    {
                        DBUserName = connInfos["Username2"];
                    }

                    if (connInfos.ContainsKey("Password2") == true)
                    {
                        // Retrieve the ciphered password and decrypt it
                        DBPassword = connInfos["Password2"];
                        
                        // The cipher is built from DBUserName, so Username2 has to be applied
                        // before this step. GetViSystem encrypts Password2 with a cipher built
                        // from the same name.
                        var cipher = CipherFactory.Create("SimpleCipher", DBUserName);
                        DBPassword = cipher.Decrypt(DBPassword);
                    }

                    if (connInfos.ContainsKey("Host2") == true)
                    {
                        DatabaseServer = connInfos["Host2"];
                    }
                }
            }

            // With a count of 2, the loop below reads suffixes 2 and 3 and stores them under
            // dictionary keys 2 and 3.
            int customDbSettingsCount = DbConnectionSettings.GetCustomDbSettingsCount(connInfos, "DatabaseName");
            if (customDbSettingsCount > 0)
            {
                // The flag from IsDataInOldFormat, computed from the two given key names, is
                // handed to DbConnectionKeys, which builds the key names for each suffix in the
                // loop.
                bool isOldFormat = DbConnectionSettings.IsDataInOldFormat(connInfos, "DatabaseName2", "secondaryDatabaseName");
                var dbKeys = new DbConnectionKeys(0, isOldFormat);
                for (int i = 2; i <= customDbSettingsCount + 1; i++)
                {
                    dbKeys.SetKeySuffix(i);
                    var dbInfo = new DbConnectionSettings();

                    // Each missing key yields null rather than an exception, so a partly filled
                    // entry is still stored.
                    dbInfo.Host = connInfos.ContainsKey(dbKeys.Host)
                        ? connInfos[dbKeys.Host] : null;
                    dbInfo.Port = connInfos.ContainsKey(dbKeys.Port)
                        ? connInfos[dbKeys.Port] : null;
                    dbInfo.DatabaseName = connInfos.ContainsKey(dbKeys.DatabaseName)
                        ? connInfos[dbKeys.DatabaseName] : null;
                    dbInfo.Instance = connInfos.ContainsKey(dbKeys.Instance)
                        ? connInfos[dbKeys.Instance] : null;

                    // The password is read only when the user name key exists, and then the
                    // password key must also exist or the indexer throws KeyNotFoundException. The
                    // cipher is built from that user name.
                    if (connInfos.ContainsKey(dbKeys.Username))
                    {
                        dbInfo.Username = connInfos[dbKeys.Username];

                        // Retrieve the ciphered password and decrypt it
                        var cipher = CipherFactory.Create("SimpleCipher", dbInfo.Username);
                        var encryptedPassword = connInfos[dbKeys.Password];
                        dbInfo.Password = cipher.Decrypt(encryptedPassword);
                    }

                    // Add cannot hit a duplicate because the dictionary was freshly created by the
                    // parameterless constructor and each suffix occurs once. UpdateValues uses the
                    // indexer so it can overwrite.
                    AdditionalDatabaseConnectionInfo.Add(i, dbInfo);
                }
            }

            // This block runs after the database block. For types with both settings, isDBOnly
            // therefore ends false, and the whole host, instance part included, becomes AppServer.
            if (HasAppSettings(_componentType) == true)
            {
                if (connInfos.ContainsKey("Protocol") == true)
                {
                    AppProtocol = connInfos["Protocol"];
                }

                AppServer = viSystem.host;

                AppPassword = viSystem.password;

                // An ApiUsername entry takes precedence over the record's username for the
                // application login. The application password always comes from the record.
                AppUsername = connInfos.ContainsKey("ApiUsername") ? connInfos["ApiUsername"] : viSystem.username;

                isDBOnly = false;
            }

            // The front-end password is decrypted only when a user name is known, since the cipher
            // is built from it. A password entry without a user name is left unread.
            if (IsSystemSkype(_componentType) == true)
            {
                if (connInfos.ContainsKey("skypeFEServer"))
                {
                    SkypeFEServer = connInfos["skypeFEServer"];
                }

                if (connInfos.ContainsKey("skypeFEServerUsername"))
                {
                    SkypeFEServerUsername = connInfos["skypeFEServerUsername"];
                }

                if (!string.IsNullOrEmpty(SkypeFEServerUsername) && connInfos.ContainsKey("skypeFEServerPassword"))
                {
                    PwdCipher cipher = CipherFactory.Create("SimpleCipher", SkypeFEServerUsername);

                    SkypeFEServerPassword = connInfos["skypeFEServerPassword"];
                    SkypeFEServerPassword = cipher.Decrypt(SkypeFEServerPassword);
                }
            }

            if (IsSystemTms(_componentType) && connInfos.ContainsKey("SyncTmsEndpoints"))
            {
                // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
                // FormatException on other text. GetViSystem writes this value with the invariant
                // culture, so it reads back.
                TMSEndpointSync = Convert.ToBoolean(connInfos["SyncTmsEndpoints"]);
            }

            if (IsSystemAcano(_componentType))
            {
                if (connInfos.ContainsKey("cdrForwardUrl"))
                {
                    CDRForwardUrl = connInfos["cdrForwardUrl"];
                }
                if (connInfos.ContainsKey("serverType"))
                {
                    AcanoServerType = connInfos["serverType"];
                }
                // Text that does not parse as an int, such as "10.5", sets the limit to null
                // instead of failing. A missing key leaves the limit unchanged.
                if (connInfos.ContainsKey("mediaTokensLimit"))
                {
                    int i;
                    if (Int32.TryParse(connInfos["mediaTokensLimit"], out i))
                    {
                        AcanoMediaTokenLimit = i;
                    }
                    else
                    {
                        AcanoMediaTokenLimit = null;
                    }
                }
                // Same rule as the token limit: unparsable text gives null. bool.TryParse accepts
                // "true" and "false" in any letter case.
                if (connInfos.ContainsKey("acanoIsEdgeOnly"))
                {
                    bool b;
                    if (bool.TryParse(connInfos["acanoIsEdgeOnly"], out b))
                    {
                        AcanoIsEdgeOnly = b;
                    }
                    else
                    {
                        AcanoIsEdgeOnly = null;
                    }
                }
            }

            // Only Exchange types read these two keys. Without the schedule key, the default from
            // the parameterless constructor stays.
            if (IsSystemExchange(_componentType))
            {
                if (connInfos.ContainsKey("ExchgRoomsSync.poll.schedule"))
                {
                    ExchangeRoomsSyncSchedule = connInfos["ExchgRoomsSync.poll.schedule"];
                }
                if (connInfos.ContainsKey("van.exchg.ewsUrl"))
                {
                    ExchangeWebServiceUrl = connInfos["van.exchg.ewsUrl"];
                }
            }

            // Token is read for every type, after all the type-specific keys.
            if (connInfos.ContainsKey("Token") == true)
            {
                Token = connInfos["Token"];
            }
        }

        /// <summary>
        /// When viSystem is null a new record is created from ConnInfo; otherwise the given
        /// record's connInfo is the base. The dictionary is then overwritten or trimmed per type
        /// and composed back. isValidate forces Protocol to be written even when polling is
        /// disabled.
        /// </summary>
        public VAS.ViSystem GetViSystem(VAS.ViSystem viSystem = null, bool isValidate = false)
        {
            if (viSystem == null)
            {
                viSystem = new VAS.ViSystem();

                // Only a new record is seeded from ConnInfo. A passed-in record keeps its own
                // connInfo as the base, so keys not handled here come from that record.
                viSystem.connInfo = ConnInfo;
            }

            viSystem.pollEnabled = Enabled;
            viSystem.id = Id;
            viSystem.name = ComponentName;
            viSystem.description = ComponentDescription;
            viSystem.type = ComponentSysDefType;

            // Writing over the decomposed base, rather than a fresh dictionary, keeps unrelated
            // keys. Keys disappear only where the code below removes them.
            var dictionary = StringDataUtil.DecomposeData(viSystem.connInfo);

            // Database settings
            if (HasDBSettings(_componentType))
            {
                // These two keys are written for every database type even when their values are
                // null. How ComposeData renders a null value decides what is stored.
                dictionary["PortNumber"] = DatabasePort;
                dictionary["DatabaseName"] = DatabaseName;
                if (!string.IsNullOrEmpty(TimeZone))
                {
                    dictionary["TimeZone"] = TimeZone;
                }

                // Only Windows authentication is stored, and any other value removes the key. A
                // component read back from such a record keeps its default AuthenticationType.
                if (AuthenticationType == DbAuthenticationType.Windows)
                {
                    dictionary["Authentication"] = AuthenticationType.ToString();
                }
                else
                {
                    if (dictionary.ContainsKey("Authentication"))
                    {
                        dictionary.Remove("Authentication");
                    }
                }

                // Rebuilds the form the readers split: server "sql01" with instance "INST" gives
                // "sql01\INST", and a blank instance gives just the server.
                viSystem.host = DatabaseServer;
                if (!String.IsNullOrWhiteSpace(DatabaseInstance))
                {
                    viSystem.host = viSystem.host + "\\" + DatabaseInstance;
                }
                viSystem.username = DBUserName;
                viSystem.password = DBPassword;
            }

            if (AdditionalDatabaseConnectionInfo.Count > 0)
            {
                // Here DbConnectionKeys uses its parameterless constructor, while the readers pass
                // the format flag. An empty host or port removes that key, but an empty name,
                // instance or user leaves any existing key as it was.
                var dbKeys = new DbConnectionKeys();
                foreach (var kvp in AdditionalDatabaseConnectionInfo)
                {
                    dbKeys.SetKeySuffix(kvp.Key);

                    if (string.IsNullOrEmpty(kvp.Value.Host))
                    {
                        dictionary.Remove(dbKeys.Host);
                    }
                    else
                    {
                        dictionary[dbKeys.Host] = kvp.Value.Host;
                    }

                    if (string.IsNullOrEmpty(kvp.Value.Port))
                    {
                        dictionary.Remove(dbKeys.Port);
                    }
                    else
                    {
                        dictionary[dbKeys.Port] = kvp.Value.Port;
                    }

                    if (!string.IsNullOrEmpty(kvp.Value.DatabaseName))
                    {
                        dictionary[dbKeys.DatabaseName] = kvp.Value.DatabaseName;
                    }

                    if (!string.IsNullOrEmpty(kvp.Value.Instance))
                    {
                        dictionary[dbKeys.Instance] = kvp.Value.Instance;
                    }

                    if (!string.IsNullOrEmpty(kvp.Value.Username))
                    {
                        dictionary[dbKeys.Username] = kvp.Value.Username;
                    }

                    // The password is written only together with a user name, because the cipher
                    // is built from it. This matches the readers, which decrypt only when the user
                    // name key exists.
                    if (!string.IsNullOrEmpty(kvp.Value.Username))
                    {

                        var cipher = CipherFactory.Create("SimpleCipher", kvp.Value.Username);
                        dictionary[dbKeys.Password] = cipher.Encrypt(kvp.Value.Password);
                    }
                }
            }

            if (HasAppSettings(_componentType))
            {
                PwdCipher cipher;

                // Protocol is kept while polling is enabled or during validation, and removed
                // otherwise.
                if (Enabled || isValidate)
                {
                    dictionary["Protocol"] = AppProtocol;
                }
                else if (dictionary.ContainsKey("Protocol"))
                {
                    dictionary.Remove("Protocol");
                }

                // Only types with both settings reach this block. A null DBUserName skips the user
                // and the password, so Password2 is written only alongside its Username2.
                if (HasDBSettings(_componentType))
                {
                    // Cipher the secondary credentials
                    if (DBUserName != null)
                    {
                        dictionary["Username2"] = DBUserName;

                        cipher = CipherFactory.Create("SimpleCipher", DBUserName);
                        dictionary["Password2"] = cipher.Encrypt(DBPassword);
                    }

                    if (DatabaseServer != null)
                    {
                        dictionary["Host2"] = DatabaseServer;
                    }
                }

                // These assignments come after the database block. For types with both settings,
                // they replace the database host and credentials written to the record, which is
                // why those are copied into Host2, Username2 and Password2 above.
                viSystem.host = this.AppServer;
                viSystem.password = this.AppPassword;
                viSystem.username = this.AppUsername;
            }

            // Front-end entries are written only when not empty and are not removed here, so
            // blanking a property leaves the old value in connInfo.
            if (IsSystemSkype(_componentType) == true)
            {
                if (!string.IsNullOrEmpty(SkypeFEServer))
                {
                    dictionary["skypeFEServer"] = SkypeFEServer;
                }
                if (!string.IsNullOrEmpty(SkypeFEServerUsername))
                {
                    dictionary["skypeFEServerUsername"] = SkypeFEServerUsername;
                }

                if (!string.IsNullOrEmpty(SkypeFEServerUsername))
                {
                    // Built from the same user name the reader uses for decryption.
                    PwdCipher cipher = CipherFactory.Create("SimpleCipher", SkypeFEServerUsername);
                    dictionary["skypeFEServerPassword"] = cipher.Encrypt(SkypeFEServerPassword);
                }
            }

            if (IsSystemTms(_componentType) == true)
            {
                // The invariant culture yields "True" or "False", which Convert.ToBoolean in the
                // readers parses back.
                dictionary["SyncTmsEndpoints"] = TMSEndpointSync.ToString(CultureInfo.InvariantCulture);
            }

            if (IsSystemAcano(_componentType))
            {
                if (!String.IsNullOrWhiteSpace(CDRForwardUrl))
                {
                    dictionary["cdrForwardUrl"] = CDRForwardUrl;
                }

                if (!String.IsNullOrWhiteSpace(AcanoServerType))
                {
                    dictionary["serverType"] = AcanoServerType;
                }
                // A null limit leaves any existing entry unchanged. A limit of 25 is stored as
                // "25" and read back by Int32.TryParse.
                if (AcanoMediaTokenLimit != null)
                {
                    dictionary["mediaTokensLimit"] = "" + AcanoMediaTokenLimit.Value;
                }

                // bool.ToString gives "True" or "False", which bool.TryParse reads back regardless
                // of case. A null flag keeps any existing entry.
                if (AcanoIsEdgeOnly != null)
                {
                    dictionary["acanoIsEdgeOnly"] = AcanoIsEdgeOnly.Value.ToString();
                }
            }

            // For Exchange types the else branch is skipped, so an existing cdrForwardUrl entry
            // stays.
            if (IsSystemExchange(_componentType))
            {
                if (!string.IsNullOrWhiteSpace(ExchangeRoomsSyncSchedule))
                {
                    dictionary["ExchgRoomsSync.poll.schedule"] = ExchangeRoomsSyncSchedule;
                }

                if (!string.IsNullOrWhiteSpace(ExchangeWebServiceUrl))
                {
                    dictionary["van.exchg.ewsUrl"] = ExchangeWebServiceUrl;
                }
            }
            else if (dictionary.ContainsKey("cdrForwardUrl") && (!IsSystemAcano(_componentType) || String.IsNullOrWhiteSpace(CDRForwardUrl)))
            {
                // For other types the entry is dropped unless the type is Acano with a non-blank
                // URL, which was written just above. An Acano with a blank URL loses the key.
                dictionary.Remove("cdrForwardUrl");
            }

            // Token is written only when not blank and is not removed here, so clearing it keeps
            // the previously stored token.
            if (!String.IsNullOrWhiteSpace(Token))
            {
                dictionary["Token"] = Token;
            }

            // The merged dictionary becomes the record's connInfo. The component's own ConnInfo
            // property is not updated.
            viSystem.connInfo = StringDataUtil.ComposeData(dictionary);

            return viSystem;
        }

        /// <summary>
        /// These type tests compare with case-sensitive Equals against SysDef.TypeToDesc
        /// descriptions. Calling them with a null componentType throws NullReferenceException.
        /// </summary>
        public static bool IsSystemTms(string componentType)
        {
            return componentType.Equals(SysDef.TypeToDesc("TMS"));
        }

        public static bool IsSystemAcano(string componentType)
        {
            return componentType.Equals(SysDef.TypeToDesc("ACANO"));
        }

        public static bool IsSystemSkype(string componentType)
        {
            return componentType.Equals(SysDef.TypeToDesc("SKYPE"));
        }

        public static bool IsSystemExchange(string componentType)
        {
            return componentType.Equals(SysDef.TypeToDesc("EXCHG"));
        }

        /// <summary>
        /// Every type except these six has application settings, including TCS and VIDYO, which
        /// also have database settings.
        /// </summary>
        public static bool HasAppSettings(string componentType)
        {
            if (componentType.Equals(SysDef.TypeToDesc("TMS")) ||
                componentType.Equals(SysDef.TypeToDesc("TPE")) ||
                componentType.Equals(SysDef.TypeToDesc("LYNC")) ||
                componentType.Equals(SysDef.TypeToDesc("VBRICK")) ||
                componentType.Equals(SysDef.TypeToDesc("SKYPE")) ||
                componentType.Equals(SysDef.TypeToDesc("WIRE")))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Eight types have database settings. Combined with HasAppSettings, TCS and VIDYO have
        /// both, and the other six are database-only.
        /// </summary>
        public static bool HasDBSettings(string componentType)
        {
            if (componentType.Equals(SysDef.TypeToDesc("TMS")) ||
                componentType.Equals(SysDef.TypeToDesc("TPE")) ||
                componentType.Equals(SysDef.TypeToDesc("LYNC")) ||
                componentType.Equals(SysDef.TypeToDesc("VBRICK")) ||
                componentType.Equals(SysDef.TypeToDesc("TCS")) ||
                componentType.Equals(SysDef.TypeToDesc("VIDYO")) ||
                componentType.Equals(SysDef.TypeToDesc("SKYPE")) ||
                componentType.Equals(SysDef.TypeToDesc("WIRE")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for the WEBEX and ZOOM descriptions.
        /// </summary>
        public static bool IsCloudComponent(string componentType)
        {
            if (componentType.Equals(SysDef.TypeToDesc("WEBEX")) ||
                componentType.Equals(SysDef.TypeToDesc("ZOOM")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null, not an empty list, for a null array. A null element becomes a component
        /// holding only defaults, because the constructor returns early.
        /// </summary>
        public static List<Component> BuildComponentsFromViSystems(VAS.ViSystem[] viSystems)
        {
            List<Component> components = null;
            if (viSystems != null)
            {
                components = new List<Component>();
                Array.ForEach(viSystems, x => components.Add(new Component(x)));
            }
            return components;
        }

        /// <summary>
        /// Returns a format string whose {0} placeholder takes a host through string.Format. Types
        /// other than TCS, MCU and VCS give null, so the result must be checked before formatting.
        /// </summary>
        public static string GetComponentAdminURLFormat(string componentType)
        {
            if (componentType.Equals(SysDef.TypeToDesc("TCS")))
            {
                return "https://{0}/tcs";
            }
            else if (componentType.Equals(SysDef.TypeToDesc("MCU")))
            {
                return "http://{0}";
            }
            else if (componentType.Equals(SysDef.TypeToDesc("VCS")))
            {
                return "https://{0}/login";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Refreshes an existing component with the constructor's reading steps. Id, name,
        /// description, type codes and ConnInfo stay unchanged, and other properties are
        /// overwritten only where their keys are present.
        /// </summary>
        internal void UpdateValues(VAS.ViSystem viSystem)
        {
            if (viSystem == null)
            {
                return;
            }

            Enabled = viSystem.pollEnabled;

            IDictionary<string, string> connInfos = StringDataUtil.DecomposeData(viSystem.connInfo);

            //DB SEttings
            if (HasDBSettings(_componentType) == true)
            {
                // Missing keys leave earlier values in place rather than resetting them.
                if (connInfos.ContainsKey("PortNumber") == true)
                {
                    DatabasePort = connInfos["PortNumber"];
                }

                if (connInfos.ContainsKey("DatabaseName") == true)
                {
                    DatabaseName = connInfos["DatabaseName"];
                }

                if (connInfos.ContainsKey("TimeZone"))
                {
                    TimeZone = connInfos["TimeZone"];
                }

                if (connInfos.ContainsKey("Authentication") == true)
                {
                    AuthenticationType = EnumUtil.GetEnumValue<DbAuthenticationType>(connInfos["Authentication"], DbAuthenticationType.None);
                }

                // Same split as the constructor. A host without an instance keeps any
                // DatabaseInstance read earlier, since nothing clears it.
                var dbHost = viSystem.host.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                DatabaseServer = dbHost[0];

                if (dbHost.Length > 1)
                {
                    DatabaseInstance = dbHost[1];
                }

                DBUserName = viSystem.username;
                DBPassword = viSystem.password;

                this.isDBOnly = true;

                if (HasAppSettings(_componentType) == true)
                {
                    if (connInfos.ContainsKey("Username2") == true)
                    {
                        DBUserName = connInfos["Username2"];
                    }

                    if (connInfos.ContainsKey("Password2") == true)
                    {
                        // Retrieve the ciphered password and decrypt it
                        DBPassword = connInfos["Password2"];

                        var cipher = CipherFactory.Create("SimpleCipher", DBUserName);
                        DBPassword = cipher.Decrypt(DBPassword);
                    }

                    if (connInfos.ContainsKey("Host2") == true)
                    {
                        DatabaseServer = connInfos["Host2"];
                    }
                }
            }

            int customDbSettingsCount = DbConnectionSettings.GetCustomDbSettingsCount(connInfos, "DatabaseName");
            if (customDbSettingsCount > 0)
            {
                bool isOldFormat = DbConnectionSettings.IsDataInOldFormat(connInfos, "DatabaseName2", "secondaryDatabaseName");
                var dbKeys = new DbConnectionKeys(0, isOldFormat);
                for (int i = 2; i <= customDbSettingsCount + 1; i++)
                {
                    dbKeys.SetKeySuffix(i);
                    var dbInfo = new DbConnectionSettings();

                    dbInfo.Host = connInfos.ContainsKey(dbKeys.Host)
                        ? connInfos[dbKeys.Host] : null;
                    dbInfo.Port = connInfos.ContainsKey(dbKeys.Port)
                        ? connInfos[dbKeys.Port] : null;
                    dbInfo.DatabaseName = connInfos.ContainsKey(dbKeys.DatabaseName)
                        ? connInfos[dbKeys.DatabaseName] : null;
                    dbInfo.Instance = connInfos.ContainsKey(dbKeys.Instance)
                        ? connInfos[dbKeys.Instance] : null;

                    if (connInfos.ContainsKey(dbKeys.Username))
                    {
                        dbInfo.Username = connInfos[dbKeys.Username];

                        // Retrieve the ciphered password and decrypt it
                        var cipher = CipherFactory.Create("SimpleCipher", dbInfo.Username);
                        var encryptedPassword = connInfos[dbKeys.Password];
                        dbInfo.Password = cipher.Decrypt(encryptedPassword);
                    }

                    // The indexer overwrites suffixes read before, while suffixes no longer
                    // present stay. With earlier keys 2 and 3 and a new count of 1, key 3 is left
                    // untouched.
                    AdditionalDatabaseConnectionInfo[i] = dbInfo;
                }
            }

            // As in the constructor, this block runs after the database block, so isDBOnly is
            // recomputed and AppServer takes the whole host.
            if (HasAppSettings(_componentType) == true)
            {
                if (connInfos.ContainsKey("Protocol") == true)
                {
                    AppProtocol = connInfos["Protocol"];
                }

                AppServer = viSystem.host;

                AppPassword = viSystem.password;

                AppUsername = connInfos.ContainsKey("ApiUsername") ? connInfos["ApiUsername"] : viSystem.username;

                isDBOnly = false;
            }

            if (IsSystemSkype(_componentType) == true)
            {
                if (connInfos.ContainsKey("skypeFEServer"))
                {
                    SkypeFEServer = connInfos["skypeFEServer"];
                }

                if (connInfos.ContainsKey("skypeFEServerUsername"))
                {
                    SkypeFEServerUsername = connInfos["skypeFEServerUsername"];
                }

                if (!string.IsNullOrEmpty(SkypeFEServerUsername) && connInfos.ContainsKey("skypeFEServerPassword"))
                {
                    PwdCipher cipher = CipherFactory.Create("SimpleCipher", SkypeFEServerUsername);

                    SkypeFEServerPassword = connInfos["skypeFEServerPassword"];
                    SkypeFEServerPassword = cipher.Decrypt(SkypeFEServerPassword);
                }
            }

            // Parsed with the same Convert.ToBoolean rule as in the constructor; a missing key
            // keeps the earlier value.
            if (IsSystemTms(_componentType) && connInfos.ContainsKey("SyncTmsEndpoints"))
            {
                TMSEndpointSync = Convert.ToBoolean(connInfos["SyncTmsEndpoints"]);
            }

            if (IsSystemAcano(_componentType))
            {
                if (connInfos.ContainsKey("cdrForwardUrl"))
                {
                    CDRForwardUrl = connInfos["cdrForwardUrl"];
                }
                if (connInfos.ContainsKey("serverType"))
                {
                    AcanoServerType = connInfos["serverType"];
                }
                if (connInfos.ContainsKey("mediaTokensLimit"))
                {
                    int i;
                    if (Int32.TryParse(connInfos["mediaTokensLimit"], out i))
                    {
                        AcanoMediaTokenLimit = i;
                    }
                    else
                    {
                        AcanoMediaTokenLimit = null;
                    }
                }
                if (connInfos.ContainsKey("acanoIsEdgeOnly"))
                {
                    bool b;
                    if (bool.TryParse(connInfos["acanoIsEdgeOnly"], out b))
                    {
                        AcanoIsEdgeOnly = b;
                    }
                    else
                    {
                        AcanoIsEdgeOnly = null;
                    }
                }
            }

            if (IsSystemExchange(_componentType))
            {
                if (connInfos.ContainsKey("ExchgRoomsSync.poll.schedule"))
                {
                    ExchangeRoomsSyncSchedule = connInfos["ExchgRoomsSync.poll.schedule"];
                }
                if (connInfos.ContainsKey("van.exchg.ewsUrl"))
                {
                    ExchangeWebServiceUrl = connInfos["van.exchg.ewsUrl"];
                }
            }

            // Read last for every type; a record without the key keeps the earlier token.
            if (connInfos.ContainsKey("Token") == true)
            {
                Token = connInfos["Token"];
            }
        }
    }
}
