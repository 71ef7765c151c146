using System.Configuration;

namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// Setting Configuration - a key/value entry of an infrastructure's Settings, the same entry as ApiConfig
    /// </summary>
    public class Setting : ApiConfig
    {
    }

    /// <summary>
    /// The collections below list their items as elements named after the item class, e.g.
    /// &lt;Infrastructures&gt;&lt;Infrastructure Type="default"&gt;...&lt;/Infrastructure&gt;&lt;/Infrastructures&gt;.
    /// </summary>
    public abstract class NamedElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return typeof(T).Name; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }
    }

    public class InfrastructureCollection : NamedElementCollection<Infrastructure>
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Infrastructure)element).Type;
        }
    }

    public class MessageCollection : NamedElementCollection<Message>
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Message)element).Type;
        }
    }

    public class SettingCollection : NamedElementCollection<Setting>
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Setting)element).Key;
        }
    }

    public class DatabaseCollection : NamedElementCollection<Database>
    {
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

    public class ApiConfigCollection : NamedElementCollection<ApiConfig>
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ApiConfig)element).Key;
        }
    }
}
