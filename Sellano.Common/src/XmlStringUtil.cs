using System.Security;
using System.Text;
using System.Xml;

namespace Sellano.Common
{
    /// <summary>
    /// Helpers for XML held in strings.
    /// </summary>
    public static class XmlStringUtil
    {
        /// <summary>
        /// Parses the XML and returns a copy in which every element and attribute has its local
        /// name only and no namespace, and the xmlns declarations are gone, so un-prefixed XPaths
        /// such as "/Envelope/Body/getUserResponse/return" select the nodes of a SOAP response.
        /// Where two attributes of an element share a local name, the first one is kept.
        /// </summary>
        public static XmlDocument LoadAndRemoveNamespace(string xml)
        {
            var source = new XmlDocument { XmlResolver = null };
            source.LoadXml(xml);
            var target = new XmlDocument { XmlResolver = null };
            if (source.DocumentElement != null)
            {
                target.AppendChild(CopyWithoutNamespace(source.DocumentElement, target));
            }
            return target;
        }

        private static XmlNode CopyWithoutNamespace(XmlNode node, XmlDocument target)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Element:
                    var element = target.CreateElement(node.LocalName);
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        if (attribute.Prefix == "xmlns" || attribute.Name == "xmlns" || element.HasAttribute(attribute.LocalName))
                        {
                            continue;
                        }
                        element.SetAttribute(attribute.LocalName, attribute.Value);
                    }
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        var copy = CopyWithoutNamespace(child, target);
                        if (copy != null)
                        {
                            element.AppendChild(copy);
                        }
                    }
                    return element;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    return target.CreateTextNode(node.Value);
                default:
                    // comments and processing instructions are left out
                    return null;
            }
        }

        /// <summary>
        /// Makes an XML body fit to travel inside a SOAP message: characters that XML does not
        /// allow are removed, and so is anything (a byte order mark, white space) before the
        /// first '&lt;'. Null stays null.
        /// </summary>
        public static string CleanupXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            string cleaned = CleanCharacter(xml);
            int start = cleaned.IndexOf('<');
            return start > 0 ? cleaned.Substring(start) : cleaned;
        }

        /// <summary>
        /// Escapes &amp;, &lt;, &gt;, " and ' for use inside an XML element or attribute.
        /// </summary>
        public static string EscapeSpecialCharacters(string text)
        {
            return SecurityElement.Escape(text);
        }

        /// <summary>
        /// Removes the characters that XML 1.0 does not allow (control characters other than tab,
        /// line feed and carriage return, lone surrogates, U+FFFE and U+FFFF). Null stays null.
        /// </summary>
        public static string CleanCharacter(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            StringBuilder sb = null;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (XmlConvert.IsXmlChar(c))
                {
                    sb?.Append(c);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], c))
                {
                    sb?.Append(c).Append(text[i + 1]);
                    i++;
                }
                else if (sb == null)
                {
                    // first character to drop: copy what came before it
                    sb = new StringBuilder(text.Length).Append(text, 0, i);
                }
            }
            return sb == null ? text : sb.ToString();
        }
    }
}
