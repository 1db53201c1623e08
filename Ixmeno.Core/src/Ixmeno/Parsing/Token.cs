using System.Linq;

namespace Ixmeno.Parsing
{
    /// <summary>
    /// Represents a Token from a Parser
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{value} {pos}")]
    public class Token
    {
        protected readonly string value;
        protected readonly Position pos;

        public Token()
        {
            // An empty value is what IsEndOfFile treats as end of file.
            this.value = "";
            this.pos = new Position();
        }

        /// <summary>
        /// value must not be null: Length and IsEndOfFile dereference it.
        /// </summary>
        public Token(string value)
        {
            this.value = value;
            this.pos = new Position();
        }

        public Token(string value, Position pos)
        {
            this.value = value;
            this.pos = pos;
        }

        #region Properties
        /// <summary>
        /// Gets whether the token is the end of file token
        /// </summary>
        public bool IsEndOfFile
        {
            get
            {
                return (value.Length == 0);
            }
        }

        /// <summary>
        /// Gets the length of the token
        /// </summary>
        public int Length
        {
            get
            {
                return value.Length;
            }
        }

        /// <summary>
        /// Gets the position of the token
        /// </summary>
        public Position Position
        {
            get
            {
                return this.pos;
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
            // null converts to null in both directions instead of to an empty token.
            if (token != null)
                return token.value;
            else
                return null;
        }

        /// <summary>
        /// Converts a string to its corresponding Token
        /// </summary>
        /// <param name="str">The string to convert</param>
        public static implicit operator Token(string str)
        {
            if (str != null)
                return new Token(str);
            else
                return null;
        }

        /// <summary>
        /// Returns the string representation of the Token
        /// </summary>
        /// <returns>The string representation of the token</returns>
        public sealed override string ToString()
        {
            // Sealed, so every derived token prints exactly its raw text.
            return value;
        }
        #endregion
    }
}
