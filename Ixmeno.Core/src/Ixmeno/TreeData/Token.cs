using System;
using System.Linq;

using Ixmeno.Serialization;

namespace Ixmeno.TreeData
{
    /// <summary>
    /// Represents a Token from a TreeData.Parser
    /// </summary>
    public class Token : Ixmeno.Parsing.Token
    {
        public Token()
            : base()
        {
        }

        public Token(string value)
            : base(value)
        { }

        public Token(string value, Parsing.Position pos)
            : base(value, pos)
        { }

        /// <summary>
        /// Copies the text through the base string conversion and keeps the original position.
        /// </summary>
        public Token(Parsing.Token token)
            : base((string)token, token.Position) { }

        #region Properties

        /// <summary>
        /// Gets whether the token is insignificant syntactically
        /// </summary>
        public bool IsInsignificant
        {
            get
            {
                return value.Length <= 0 || value[0] == ' ' || value[0] == '\n' || value[0] == '\r' || value[0] == '\t' || value.StartsWith("/*") || value.StartsWith("//");
            }
        }

        /// <summary>
        /// Gets whether the token is a quoted string
        /// </summary>
        public bool IsQuotedString
        {
            get
            {
                // Accepts plain and @-prefixed strings. Only the opening and closing characters
                // are checked; the content is not examined.
                return (value.Length > 0 && (value.StartsWith("\"") || value.StartsWith("@\"")) && value.EndsWith("\""));
            }
        }

        /// <summary>
        /// Gets whether the token could be an object/class identifier
        /// </summary>
        public bool IsIdentifier
        {
            get
            {
                if (value.Length > 0)
                {
                    // A leading digit is rejected. char.IsLetterOrDigit accepts any Unicode letter
                    // or digit, not just ASCII.
                    if (char.IsDigit(value[0]))
                        return false;
                    foreach (char c in value)
                    {
                        if (!(char.IsLetterOrDigit(c) || c == '_'))
                            return false;
                    }

                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets whether the token could be an array index
        /// </summary>
        public bool IsIndex
        {
            get
            {
                // An empty value has no non-digit characters, so it counts as an index.
                foreach (char c in value)
                {
                    if (!char.IsDigit(c))
                        return false;
                }

                return true;
            }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Converts the Token to its inner string representation
        /// </summary>
        /// <param name="token">The token to convert</param>
        public static implicit operator string(Token token)
        {
            // Redeclared so conversions from string produce a TreeData.Token rather than the base
            // type.
            if (token != null)
                return token.value;
            else
                return null;
        }

        /// <summary>
        /// Converts a string to its corresponding TreeData.Token
        /// </summary>
        /// <param name="str">The string to convert</param>
        public static implicit operator Token(string str)
        {
            if (str != null)
                return new Token(str);
            else
                return null;
        }

        #endregion
    }
}
