/*
 * Maps sections of the application config file to typed objects through System.Configuration.
 * InfrastructuresConfiguration is loaded from the section named "InfrastructuresConfig" and holds
 * Infrastructure entries. Each entry is keyed by Type and may nest its own message, setting,
 * database and API collections, which have the same shapes as the standalone sections. Every
 * getter and setter reads or writes the base attribute bag under the XML name given in its
 * ConfigurationProperty, so the name in the attribute and the name in the indexer must match. Most
 * classes override IsReadOnly so loaded values can be changed in code.
 */
using System.Configuration;
using Sellano.vAnalytics.Utils.Extensions;

namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// Parent configuration section - Contains multiple configuration sections for each service type
    /// </summary>
    public class InfrastructuresConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Because this is required, a section without an Infrastructures child fails with
        /// ConfigurationErrorsException when it is loaded.
        /// </summary>
        [ConfigurationProperty("Infrastructures", IsRequired = true, IsKey = false)]
        public InfrastructureCollection Infrastructures
        {
            get { return (InfrastructureCollection)this["Infrastructures"]; }
            set { this["Infrastructures"] = value; }
        }

        public static InfrastructuresConfiguration GetConfig()
        {
            // GetSection returns null when no section with this name exists, and the cast throws
            // if the name is registered to a different section type.
            return (InfrastructuresConfiguration)ConfigurationManager.GetSection("InfrastructuresConfig");
        }

        /// <summary>
        /// Returning false lets the setters change a section that ConfigurationManager has loaded;
        /// otherwise loaded sections are read-only and assigning to them throws.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }

    }

    /// <summary>
    /// Messages Configuration section - contains multiple messages which may be used by corresponding services
    /// </summary>
    public class MessagesConfiguration : ConfigurationSection
    {
        /// <summary>
        /// This class has no GetConfig, so callers must fetch it with
        /// ConfigurationManager.GetSection under whatever name it is registered with.
        /// </summary>
        [ConfigurationProperty("Messages", IsRequired = true, IsKey = false)]
        public MessageCollection Messages
        {
            get { return (MessageCollection)this["Messages"]; }
            set { this["Messages"] = value; }
        }
        public override bool IsReadOnly()
        {
            return false;
        }


    }

    /// <summary>
    /// Settings Configuration Section - contains multiple settings which may be used by corresponding services
    /// </summary>
    public class SettingsConfiguration : ConfigurationSection
    {
        /// <summary>
        /// This property is called Messages in code but is bound to the XML element named Settings
        /// and returns a SettingCollection.
        /// </summary>
        [ConfigurationProperty("Settings", IsRequired = true, IsKey = false)]
        public SettingCollection Messages
        {
            get { return (SettingCollection)this["Settings"]; }
            set { this["Settings"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }

    }

    /// <summary>
    /// Database configuration for a service
    /// </summary>
    public class DefaultDbSettingsConfiguration : ConfigurationSection
    {
        /// <summary>
        /// The element is optional, so a section without DefaultDbSettings still loads without
        /// error.
        /// </summary>
        [ConfigurationProperty("DefaultDbSettings", IsRequired = false, IsKey = false)]
        public DatabaseCollection DefaultDbSettings
        {
            get { return (DatabaseCollection)this["DefaultDbSettings"]; }
            set { this["DefaultDbSettings"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }

    /// <summary>
    /// Defines DefaultApiSettingsConfiguration
    /// </summary>
    public class DefaultApiSettingsConfiguration : ConfigurationSection
    {
        /// <summary>
        /// This class does not override IsReadOnly, so once ConfigurationManager has loaded it, its
        /// setter keeps the base read-only behaviour.
        /// </summary>
        [ConfigurationProperty("DefaultApiSettings", IsRequired = false, IsKey = false)]
        public ApiConfigCollection DefaultApiSettings
        {
            get { return (ApiConfigCollection)this["DefaultApiSettings"]; }
            set { this["DefaultApiSettings"] = value; }
        }
    }

    /// <summary>
    /// Infrastructure configuration section
    /// </summary>
    public class Infrastructure : ConfigurationElement
    {
        /// <summary>
        /// Type is the required identity of each infrastructure entry; the four nested collections
        /// below are optional per entry.
        /// </summary>
        [ConfigurationProperty("Type", IsRequired = true, IsKey = true)]
        public string Type
        {
            get { return (string)this["Type"]; }
            set { this["Type"] = value; }
        }
        [ConfigurationProperty("Messages", IsRequired = false, IsKey = false)]
        public MessageCollection Messages
        {
            get { return (MessageCollection)this["Messages"]; }
            set { this["Messages"] = value; }
        }
        [ConfigurationProperty("Settings", IsRequired = false, IsKey = false)]
        public SettingCollection Settings
        {
            get { return (SettingCollection)this["Settings"]; }
            set { this["Settings"] = value; }
        }
        [ConfigurationProperty("DefaultDbSettings", IsRequired = false, IsKey = false)]
        public DatabaseCollection DefaultDbSettings
        {
            get { return (DatabaseCollection)this["DefaultDbSettings"]; }
            set { this["DefaultDbSettings"] = value; }
        }
        [ConfigurationProperty("DefaultApiSettings", IsRequired = false, IsKey = false)]
        public ApiConfigCollection DefaultApiSettings
        {
            get { return (ApiConfigCollection)this["DefaultApiSettings"]; }
            set { this["DefaultApiSettings"] = value; }
        }


        public override bool IsReadOnly()
        {
            return false;
        }
    }

    /// <summary>
    /// Message Configuration
    /// </summary>
    public class Message : ConfigurationElement
    {
        /// <summary>
        /// Each message needs both a Type key and Content; leaving either out fails at load time.
        /// </summary>
        [ConfigurationProperty("Type", IsRequired = true, IsKey = true)]
        public string Type
        {
            get { return (string)this["Type"]; }
            set { this["Type"] = value; }
        }
        [ConfigurationProperty("Content", IsRequired = true)]
        public string Content
        {
            get { return (string)this["Content"]; }
            set { this["Content"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }

    /// <summary>
    /// Database Configuration
    /// </summary>
    public class Database : ConfigurationElement
    {
        /// <summary>
        /// Although key is marked as the element's identity, every attribute of a database entry is
        /// optional.
        /// </summary>
        [ConfigurationProperty("key", IsRequired = false, IsKey = true)]
        public string Key
        {
            get { return (string)this["key"]; }
            set { this["key"] = value; }
        }
        [ConfigurationProperty("name", IsRequired = false)]
        public string DbName
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }
        [ConfigurationProperty("instance", IsRequired = false)]
        public string Instance
        {
            get { return (string)this["instance"]; }
            set { this["instance"] = value; }
        }
        [ConfigurationProperty("defaultTable", IsRequired = false)]
        public string DefaultTable
        {
            get { return (string)this["defaultTable"]; }
            set { this["defaultTable"] = value; }
        }
        /// <summary>
        /// Reads as 1 when the priority attribute is left out.
        /// </summary>
        [ConfigurationProperty("priority", IsRequired = false, DefaultValue = 1)]
        public int Priority
        {
            get { return (int)this["priority"]; }
            set { this["priority"] = value; }
        }
        /// <summary>
        /// This has no DefaultValue, so an absent attribute reads as 0.
        /// DatabaseUtil.BuildConnectionString takes the port as a string, so callers must convert
        /// it.
        /// </summary>
        [ConfigurationProperty("serverPort", IsRequired = false)]
        public int ServerPort
        {
            get { return (int)this["serverPort"]; }
            set { this["serverPort"] = value; }
        }
        /// <summary>
        /// This is held as plain text; the GetEnumValue extension can turn it into a DbProvider
        /// without regard to case.
        /// </summary>
        [ConfigurationProperty("dbProvider", IsRequired = false)]
        public string DbProvider
        {
            get { return (string)this["dbProvider"]; }
            set { this["dbProvider"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }

    }

    /// <summary>
    /// A simple key and value pair for API settings, in which the key is required and the value is
    /// optional.
    /// </summary>
    public class ApiConfig : ConfigurationElement
    {
        [ConfigurationProperty("key", IsRequired = true, IsKey = true)]
        public string Key
        {
            get { return (string)this["key"]; }
            set { this["key"] = value; }
        }
        [ConfigurationProperty("value", IsRequired = false)]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }

    }

}
