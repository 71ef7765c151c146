using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Sellano.Common
{
    /// <summary>
    /// String helpers for log output and encodings.
    /// </summary>
    public static class StringUtil
    {
        private const string Mask = "*****";

        /// <summary>
        /// Masks a secret for log output; null or empty stays as it is.
        /// </summary>
        public static string CensorValue(string value)
        {
            return string.IsNullOrEmpty(value) ? value : Mask;
        }

        /// <summary>
        /// Masks the second group of each match of the pattern in the text, e.g.
        /// <c>(password=)(\S*)(\s*)</c> masks what follows "password=".
        /// </summary>
        public static string CensorValue(string text, string regexPattern)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return Regex.Replace(text, regexPattern, m =>
            {
                if (m.Groups.Count < 3)
                {
                    return Mask;
                }
                var sb = new StringBuilder();
                for (int i = 1; i < m.Groups.Count; i++)
                {
                    sb.Append(i == 2 ? Mask : m.Groups[i].Value);
                }
                return sb.ToString();
            });
        }

        /// <summary>
        /// The UTF-8 bytes of the text read as the named single-byte encoding: the form in which
        /// a latin1 database column holds UTF-8 text.
        /// </summary>
        public static string UTF8ToLatin(string text, string encodingName)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            Encoding latin = Encoding.GetEncoding(encodingName);
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(text);
            return latin.GetString(utf8Bytes);
        }

        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }
    }
}
