/*
 * Converts between a string dictionary and one flat text of key=value pairs, each pair followed by
 * ';'. ComposeData escapes and appends every pair. DecomposeData reads the text one character at a
 * time: it collects a key up to the first unescaped '=' and a value up to the next unescaped ';',
 * then hands each finished pair to AddPair, which stores it or rejects it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Sellano.Common
{
    /// <summary>
    /// The flat key/value text used on the wire (connInfo, metadata, miscData):
    /// <c>key1=value1;key2=value2</c>. A backslash escapes '\', '=' and ';' inside keys and
    /// values. ComposeData and DecomposeData are inverses.
    /// </summary>
    public static class StringDataUtil
    {
        private const char Separator = ';';
        private const char Assign = '=';
        private const char Escape = '\\';

        /// <summary>
        /// Every pair gets its own trailing ';', e.g. {a: "x=1"} gives "a=x\=1;". A null dictionary
        /// gives the empty string.
        /// </summary>
        public static string ComposeData(this IDictionary<string, string> data)
        {
            var sb = new StringBuilder();
            if (data == null)
            {
                return string.Empty;
            }
            foreach (var pair in data)
            {
                AppendEscaped(sb, pair.Key);
                sb.Append(Assign);
                AppendEscaped(sb, pair.Value);
                sb.Append(Separator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses the text into a new dictionary; null or empty text gives an empty one. A pair
        /// without '=' or a dangling escape throws FormatException.
        /// </summary>
        public static IDictionary<string, string> DecomposeData(this string data)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(data))
            {
                return result;
            }
            var token = new StringBuilder();
            string key = null;
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];
                if (c == Escape)
                {
                    // The character after a backslash is taken literally, even '=' or ';'. A
                    // backslash at the very end has nothing to escape.
                    if (++i == data.Length)
                    {
                        throw new FormatException("Dangling escape at the end of the data");
                    }
                    token.Append(data[i]);
                }
                else if (c == Assign && key == null)
                {
                    // Only the first unescaped '=' of a pair ends the key; later ones stay in the
                    // value, so "a=b=c" yields a → "b=c".
                    key = token.ToString();
                    token.Clear();
                }
                else if (c == Separator)
                {
                    AddPair(result, key, token);
                    key = null;
                }
                else
                {
                    token.Append(c);
                }
            }
            // Text without a final ';', e.g. "a=1", still yields its last pair; "a=" yields a →
            // "".
            if (key != null || token.Length > 0)
            {
                AddPair(result, key, token);
            }
            return result;
        }

        private static void AddPair(IDictionary<string, string> result, string key, StringBuilder token)
        {
            if (key == null)
            {
                if (token.Length == 0)
                {
                    return; // an empty entry, e.g. ";;"
                }
                throw new FormatException("Missing '=' in the data entry: " + token);
            }
            // A duplicate key keeps the later value.
            result[key] = token.ToString();
            token.Clear();
        }

        private static void AppendEscaped(StringBuilder sb, string text)
        {
            // A null key or value is written as empty text.
            foreach (char c in text ?? string.Empty)
            {
                if (c == Escape || c == Assign || c == Separator)
                {
                    sb.Append(Escape);
                }
                sb.Append(c);
            }
        }
    }
}
