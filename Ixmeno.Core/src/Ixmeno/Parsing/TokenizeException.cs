namespace Ixmeno.Parsing {
    
    
    /// <summary>
    /// Represents an exception that is thrown upon encounting an unexpected character.
    /// </summary>
    public class TokenizeException : ParseException {
        
        /// <summary>
        /// The unexpected character.
        /// </summary>
        private int input;
        
        /// <summary>
        /// The position of the unexpected character.
        /// </summary>
        private Position pos;
        
        /// <summary>
        /// Initialies a new instance of a TokenizeException exception on the specified character and position.
        /// </summary>
        public TokenizeException(int input, Position pos) : 
                base((("An unexpected character (" 
                            + (input + (") was found at position " 
                            + (pos + " while parsing the stream.")))))) {
            // Input is an int because it comes from Peek, so the end of the stream appears as -1.
            // The message shows the numeric code, not the character.
            this.input = input;
            this.pos = pos;
        }
        
        /// <summary>
        /// Gets the character which threw this exception.
        /// </summary>
        public int Input {
            get {
                return input;
            }
        }
        
        /// <summary>
        /// Gets the position of the character which threw this exception.
        /// </summary>
        public Position Position {
            // The Tokenizer reports the position just after the offending character.
            get {
                return pos;
            }
        }
    }
}
