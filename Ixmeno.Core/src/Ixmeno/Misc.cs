/*
 * Converts strings between plain text and a quoted, escaped form. FormatString quotes and escapes
 * a string only when shouldFormat finds a character that needs quoting, or when quoting is forced.
 * DeformatString reverses this. It accepts a verbatim @"..." string with doubled quotes, or one or
 * more regular quoted runs separated by whitespace, which it joins. Any other text comes back
 * trimmed but unchanged.
 */
using System;
using System.IO;
using System.Text;

namespace Ixmeno
{
    internal static class Misc
    {
        public static string DeformatString(string s)
        {
            string intermediateResult = s.Trim();
            if (intermediateResult.StartsWith("@\"") && intermediateResult.EndsWith("\""))
            {
                // Drops the two-character @" prefix and the closing quote, then collapses doubled
                // quotes. For example @"a""b" (7 chars) becomes a""b, then a"b.
                intermediateResult = intermediateResult.Substring(2, intermediateResult.Length - 3);
                intermediateResult = intermediateResult.Replace("\"\"", "\"");
                return intermediateResult;
            }
            if (intermediateResult.StartsWith("\"") && intermediateResult.EndsWith("\""))
            {
                StringReader sr = new StringReader(intermediateResult);
                StringBuilder sb = new StringBuilder(intermediateResult.Length);
                // Toggles at each quote, so separate runs such as "ab" "cd" are joined into abcd.
                bool inQuotedSection = false;
                while (sr.Peek() != -1)
                {
                    char c = (char)sr.Read();
                    if (inQuotedSection)
                    {
                        if (c == '"')
                        {
                            inQuotedSection = false;
                        }
                        else if (c == '\\')
                        {
                            // Escape letters are lowercased first, so \N decodes the same as \n.
                            c = char.ToLower((char)sr.Read());
                            if (c == '\"') sb.Append('"');
                            else if (c == '\\') sb.Append('\\');
                            else if (c == 'a') sb.Append('\x07');
                            else if (c == 'b') sb.Append('\x08');
                            else if (c == 'f') sb.Append('\x0c');
                            else if (c == 'n') sb.Append('\x0a');
                            else if (c == 'r') sb.Append('\x0d');
                            else if (c == 't') sb.Append('\x09');
                            else if (c == 'v') sb.Append('\x0b');
                            else throw new ArgumentException("Escape sequence \"\\" + c + "\" not recognized in string \"" + s + "\".");
                        }
                        else
                        {
                            // A raw line feed inside quotes is rejected, so a newline must be
                            // written as an escape.
                            if (c == '\x0a') throw new ArgumentException("Carriage return characters are not permitted inside of quoted regions in string \"" + s + "\".");
                            sb.Append(c);
                        }
                    }
                    else
                    {
                        if (c == '"') inQuotedSection = true;
                        else if (!char.IsWhiteSpace(c)) throw new ArgumentException("Only whitespace characters are allowed outside of quoted regions in string \"" + s + "\".");
                    }
                }
                return sb.ToString();
            }
            // Unquoted text can only have come from FormatString when it contained no whitespace
            // or special character, so trimming it loses nothing.
            return intermediateResult;
        }
        public static string FormatString(string s, bool forceFormat)
        {
            // The escapes written here are the same set DeformatString decodes, so quoting and
            // then unquoting restores the input. For example, a tab becomes \t inside the quotes.
            if (shouldFormat(s) || forceFormat)
            {
                StringBuilder sb = new StringBuilder(s.Length);
                sb.Append("\"");
                foreach (char c in s)
                {
                    if (c == '\"') sb.Append("\\\"");
                    else if (c == '\\') sb.Append("\\\\");
                    else if (c == '\x07') sb.Append("\\a");
                    else if (c == '\x08') sb.Append("\\b");
                    else if (c == '\x0c') sb.Append("\\f");
                    else if (c == '\x0a') sb.Append("\\n");
                    else if (c == '\x0d') sb.Append("\\r");
                    else if (c == '\x09') sb.Append("\\t");
                    else if (c == '\x0b') sb.Append("\\v");
                    else sb.Append(c);
                }
                sb.Append("\"");
                return sb.ToString();
            }
            else
            {
                // Returned as is because shouldFormat found nothing that would be misread when
                // left unquoted.
                return s;
            }
        }
        /// <summary>
        /// Any whitespace, any character with a named escape, a quote, a backslash or tree-data
        /// punctuation makes quoting necessary.
        /// </summary>
        private static bool shouldFormat(string s)
        {
            foreach (char c in s)
            {
                if (char.IsWhiteSpace(c)) return true;
                switch (c)
                {
                    case '\x07':
                    case '\x08':
                    case '\x09':
                    case '\x0a':
                    case '\x0b':
                    case '\x0c':
                    case '\x0d':
                    case '"':
                    case '\\':
                    // Tree-data punctuation would end or change the value when read back.
                    case ';':
                    case ',':
                    case '{':
                    case '}':
                    case '[':
                    case ']':
                    case '&':
                    case '?':
                    case '/':
                        return true;
                    // Letters, digits and other punctuation such as @ leave the string unquoted.
                    default:
                        continue;
                }
            }
            // An empty string has no characters to check, so it is written unquoted as empty text.
            return false;
        }
    }
}
