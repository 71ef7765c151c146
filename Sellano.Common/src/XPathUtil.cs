using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace Sellano.Common
{
    /// <summary>
    /// XPath readers over an XML text. Each typed reader gives null (false for GetBool) when the
    /// node is missing or empty.
    /// </summary>
    public static class XPathUtil
    {
        /// <summary>
        /// Parses the XML text and returns an editable navigator at its root (callers add
        /// attributes and nodes to it, e.g. the utcOffset of a CDR page).
        /// </summary>
        public static XPathNavigator Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.CreateNavigator();
        }

        /// <summary>
        /// Value of the first node that the XPath selects from the XML text; null when absent.
        /// </summary>
        public static string Extract(string xml, string xpath)
        {
            return Load(xml).GetString(xpath);
        }

        /// <summary>
        /// The navigator of the first node that the XPath selects; null when absent.
        /// </summary>
        public static XPathNavigator GoTo(this XPathNavigator nav, string xpath)
        {
            return nav?.SelectSingleNode(xpath);
        }

        public static string GetString(this XPathNavigator nav, string xpath)
        {
            return nav.GoTo(xpath)?.Value;
        }

        public static int? GetInt(this XPathNavigator nav, string xpath)
        {
            string value = nav.GetString(xpath);
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            return int.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        public static double? GetDouble(this XPathNavigator nav, string xpath)
        {
            string value = nav.GetString(xpath);
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            return double.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the node holds "true" (any case) or "1".
        /// </summary>
        public static bool GetBool(this XPathNavigator nav, string xpath)
        {
            string value = nav.GetString(xpath)?.Trim();
            return "1" == value || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The values of all nodes that the XPath selects.
        /// </summary>
        public static List<string> GetChildNodeValues(XPathNavigator nav, string xpath)
        {
            var values = new List<string>();
            foreach (XPathNavigator node in nav.Select(xpath))
            {
                values.Add(node.Value);
            }
            return values;
        }

        /// <summary>
        /// For each node that the XPath selects, the value of its child element childName (null
        /// where that child is missing).
        /// </summary>
        public static List<string> GetChildNodeValues(XPathNavigator nav, string xpath, string childName)
        {
            var values = new List<string>();
            foreach (XPathNavigator node in nav.Select(xpath))
            {
                values.Add(node.GetString(childName));
            }
            return values;
        }
    }
}
