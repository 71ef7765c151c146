using System.Configuration;

namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// Setting Configuration - a key/value entry of an infrastructure's Settings
    /// </summary>
    public class Setting : ConfigurationElement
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

    /// <summary>
    /// The collections below list their items as elements named after the item class, e.g.
    /// &lt;Infrastructures&gt;&lt;Infrastructure Type="default"&gt;...&lt;/Infrastructure&gt;&lt;/Infrastructures&gt;.
    /// </summary>
    public class InfrastructureCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "Infrastructure"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new Infrastructure();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Infrastructure)element).Type;
        }
    }

    public class MessageCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "Message"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new Message();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Message)element).Type;
        }
    }

    public class SettingCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "Setting"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new Setting();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Setting)element).Key;
        }
    }

    public class DatabaseCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "Database"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new Database();
        }

        /// <summary>
        /// The key attribute may be left out, so an entry is told apart by all its values.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            Database database = (Database)element;
            return string.Join("|", database.Key, database.DbName, database.Instance, database.DefaultTable,
                database.Priority, database.ServerPort, database.DbProvider);
        }
    }

    public class ApiConfigCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "ApiConfig"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ApiConfig();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ApiConfig)element).Key;
        }
    }
}
