using System;

namespace Ixmeno.Input
{
	/// <summary>
	/// A keyboard representation.
	/// </summary>
	public abstract class Keyboard : IDisposable
	{
        #region Abstract
        /// <summary>
        /// Updates the keyboard state.
        /// </summary>
		public abstract void Poll();
        /// <summary>
        /// Returns whether or not all of the provided Keys were down on the last poll.
        /// </summary>
        /// <param name="keys">The keys to check.</param>
        /// <returns>True if all of the keys were down on the last poll; otherwise, false.</returns>
        public abstract bool KeysAreDown(params Key[] keys);
        /// <summary>
        /// Returns whether or not all of the provided Keys were down on the second-to-last poll.
        /// </summary>
        /// <param name="keys">The keys to check.</param>
        /// <returns>True if all of the keys were down on the second-to-last poll; otherwise, false.</returns>
        public abstract bool KeysWereDown(params Key[] keys);
        /// <summary>
        /// Returns whether or not all of the provided Keys were just pressed on the last poll.
        /// </summary>
        /// <param name="keys">The keys to check.</param>
        /// <returns>True if all of the keys were just pressed on the last poll; otherwise, false.</returns>
        public abstract bool KeysWerePressed(params Key[] keys);
        /// <summary>
        /// Returns whether or not all of the provided Keys were just released on the last poll.
        /// </summary>
        /// <param name="keys">The keys to check.</param>
        /// <returns>True if all of the keys were just released on the last poll; otherwise, false.</returns>
        public abstract bool KeysWereReleased(params Key[] keys);
        /// <summary>
        /// Removes and returns the first typed character from the buffer.
        /// </summary>
        public abstract char DequeueTypedChar();
        /// <summary>
        /// Returns the first typed character from the buffer without removing it.
        /// </summary>
        /// <remarks>
        /// The character will be returned in its "as typed" state.  That is, if the shift key was down when it was typed, it would be upper case.
        /// If the character was typed when num lock was on, the character would correspond to a number; otherwise, it would correspond to an arrow or other directional key.
        /// This method differs from DequeueTypedChar() in that the character is not removed from the buffer.</remarks>
        public abstract char PeekTypedChar();
        /// <summary>
        /// Returns the number of typed characters that are in the buffer.
        /// </summary>
        public abstract int TypedCharacterCount { get; }
        /// <summary>
        /// Returns a list of keys that are currently down.
        /// </summary>
        public abstract Key[] GetKeyDownSet();
        /// <summary>
        /// Returns a list of keys that were down on the last poll.
        /// </summary>
        public abstract Key[] GetKeyWasDownSet();
        /// <summary>
        /// Returns a string that shows the state of the keyboard.  This method is mostly intended for internal and debugging purposes.
        /// </summary>
        /// <returns>A string that shows the state of the keyboard.</returns>
        public abstract string GetDebugText();
        #endregion

        #region Single-Key Polling
        /// <summary>
        /// Returns whether or not the provided Key was down on the last poll.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>True if the key was down on the last poll; otherwise, false.</returns>
        public bool KeyIsDown(Key key)
        {
            // Wraps the key in a one-element array, so single-key queries follow the same rules as
            // the params form.
            return this.KeysAreDown(key);
        }
        /// <summary>
        /// Returns whether or not the provided Key was down on the second-to-last poll.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>True if the key was down on the second-to-last poll; otherwise, false.</returns>
        public bool KeyWasDown(Key key)
        {
            return this.KeysWereDown(key);
        }
        /// <summary>
        /// Returns whether or not the provided Key was just pressed on the last poll.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>True if the key was just pressed on the last poll; otherwise, false.</returns>
        public bool KeyWasPressed(Key key)
        {
            return this.KeysWerePressed(key);
        }
        /// <summary>
        /// Returns whether or not the provided Key was just released on the last poll.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>True if the key was just released on the last poll; otherwise, false.</returns>
        public bool KeyWasReleased(Key key)
        {
            return this.KeysWereReleased(key);
        }
        #endregion

		#region IDisposable implementation
		/// <summary>
		/// The base class holds no resources. Subclasses that hold device handles override this.
		/// </summary>
		public virtual void Dispose()
		{
		}
		#endregion
	}

    /// <summary>
    /// Each filter returns the typed character when it is accepted and '\0' when it is rejected. A
    /// typed '\0' therefore cannot be told apart from a rejected character.
    /// </summary>
    public static class CharFilters
    {
        public static char Default(char typedChar)
        {
            return typedChar;
        }
        public static char Identifier(char typedChar)
        {
            // Letters and digits from any script pass, not only ASCII. A leading digit is not
            // refused, because each call sees only one character.
            if (Char.IsLetterOrDigit(typedChar) || typedChar == '_')
                return typedChar;
            else
                return '\0';
        }
        public static char NonWhiteSpace(char typedChar)
        {
            // Rejects spaces, tabs, line breaks and all other Unicode white space.
            if (!Char.IsWhiteSpace(typedChar))
                return typedChar;
            else
                return '\0';
        }
        public static char NonNewline(char typedChar)
        {
            // Only '\n' is rejected; '\r' and tabs pass.
            if (typedChar != '\n')
                return typedChar;
            else
                return '\0';
        }
        public static char Alphabetical(char typedChar)
        {
            if (Char.IsLetter(typedChar))
                return typedChar;
            else
                return '\0';
        }
        public static char Numeric(char typedChar)
        {
            // IsNumber covers every Unicode numeric character, including superscripts and
            // fractions such as '½', which IsDigit would refuse.
            if (Char.IsNumber(typedChar))
                return typedChar;
            else
                return '\0';
        }
        public static char AlphaNumeric(char typedChar)
        {
            if (Char.IsLetterOrDigit(typedChar))
                return typedChar;
            else
                return '\0';
        }
        public static char Decimal(char typedChar)
        {
            // Checks one character at a time, so where '-' and '.' appear and how often is left to
            // the caller.
            if (Char.IsDigit(typedChar) || typedChar == '-' || typedChar == '.')
                return typedChar;
            else
                return '\0';
        }
        public static char Filename(char typedChar)
        {
            // Letters and digits are accepted first, so the checks below only see other
            // characters.
            if (Char.IsLetterOrDigit(typedChar))
                return typedChar;
            // Control characters, tab and newline among them, are rejected.
            if (Char.IsControl(typedChar))
                return '\0';
            switch (typedChar)
            {
                // These are the characters reserved in Windows file names. Space and '.' still
                // pass.
                case '\\':
                case '/':
                case ':':
                case '*':
                case '?':
                case '"':
                case '<':
                case '>':
                case '|':
                    return '\0';
                default:
                    return typedChar;
            }
        }
    }
}
