/*
 * Hands out XmlSerializer instances keyed by type and root element name, building each one once
 * and reusing it. Serializers built with a custom root attribute are not cached by the framework,
 * so reuse avoids generating them repeatedly.
 */
namespace Sellano.vAnalytics.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public static class XmlSerializerCache
    {
        static object _dictionaryLock = new object();
        static Dictionary<string, XmlSerializer> _serializersCache = new Dictionary<string, XmlSerializer>();

        public static XmlSerializer GetXmlSerializer(Type type, string rootAttributeName = "default")
        {
            XmlSerializer serializer = null;
            // For example, typeof(string) with the default root name gives the key
            // "System.String_default".
            string hashKey = String.Format("{0}_{1}", type.ToString(), rootAttributeName);
            // The lookup and insert share one lock, so concurrent callers get a single instance
            // per key.
            lock (_dictionaryLock)
            {
                if (_serializersCache.ContainsKey(hashKey))
                {
                    serializer = _serializersCache[hashKey];
                }
                else
                {
                    serializer = new XmlSerializer(type,
                        new XmlRootAttribute
                        {
                            ElementName = rootAttributeName
                        });
                    _serializersCache.Add(hashKey, serializer);
                }
            }

            return serializer;
        }

        public static XmlSerializer GetXmlSerializer<T>(string rootAttributeName = "default")
        {
            return XmlSerializerCache.GetXmlSerializer(typeof(T), rootAttributeName);
        }
    }
}
