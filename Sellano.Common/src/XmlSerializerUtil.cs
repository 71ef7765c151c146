using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Sellano.Common
{
    /// <summary>
    /// XmlSerializer round trips. Serialize writes one line: no declaration, no indentation, and
    /// line breaks inside values as character references, so records can be stored one a line.
    /// </summary>
    public static class XmlSerializerUtil
    {
        public static string Serialize<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = false,
                NewLineHandling = NewLineHandling.Entitize
            };
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, settings))
                {
                    serializer.Serialize(writer, obj);
                }
                // Entitize leaves line feeds of text nodes as they are; in text and attribute
                // values a character reference reads back as the same character.
                return text.ToString().Replace("\n", "&#xA;");
            }
        }

        public static T Deserialize<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
