namespace Ixmeno.Parsing {
    
    
    /// <summary>
    /// Establishes a Finite Accepter Machine for tokenizing a character in a ASCII text file.
    /// </summary>
    public class Tokenizer {
        
        /// <summary>
        /// The stream from which characters are to be read from.
        /// </summary>
        private System.IO.StreamReader stream;
        
        /// <summary>
        /// The FSM to follow in tokenizing characters from the stream.
        /// </summary>
        private TokenizerFSM fsm;
        
        /// <summary>
        /// The position of the next character in the stream.
        /// </summary>
        private Position pos;
        
        /// <summary>
        /// Initializes a new instance of the Tokenizer class on the specified stream such that
        /// the character at the initial position is read first.
        /// </summary>
        /// <param name="stream">The stream to read characters from.</param>
        /// <param name="fsm">The FSM to follow in tokenizing characters.</param>
        /// <exception cref="System.ArgumentException">'stream.BaseStream.CanRead' or 'stream.BaseStream.CanSeek' is false.</exception>
        public Tokenizer(System.IO.StreamReader stream, TokenizerFSM fsm) : 
                this(stream, Position.Initial, fsm) {
        }
        
        /// <summary>
        /// For use in Read.
        /// </summary>
        private System.Collections.Generic.List<ProcessedChar> chars = new System.Collections.Generic.List<ProcessedChar>();
        
        /// <summary>
        /// Reused by every Read call together with chars, so one Tokenizer must not be read from
        /// several threads at once.
        /// </summary>
        private System.Text.StringBuilder ret = new System.Text.StringBuilder();
        
        /// <summary>
        /// Initializes a new instance of the Tokenizer class on the specified stream
        /// such that the character read first is at 'pos'.
        /// </summary>
        /// <param name="stream">The stream to read characters from.</param>
        /// <param name="pos">The position of the character to read first.</param>
        /// <param name="fsm">The FSM to follow in tokenizing characters.</param>
        /// <exception cref="System.ArgumentException">'stream.BaseStream.CanRead' or 'stream.BaseStream.CanSeek' is false.</exception>
        public Tokenizer(System.IO.StreamReader stream, Position pos, TokenizerFSM fsm) {
            // The stream must be seekable as well as readable, although reading never seeks it.
            if ((stream.BaseStream.CanRead == false)) {
                throw new System.ArgumentException("The specified stream does not support reading.");
            }
            if ((stream.BaseStream.CanSeek == false)) {
                throw new System.ArgumentException("The specified stream does not support seeking.");
            }
            this.stream = stream;
            this.pos = pos;
            this.fsm = fsm;
        }
        
        /// <summary>
        /// Reads the next token in the stream, or a Token.EndOfFile if the end of the stream
        /// has been reached.
        /// </summary>
        /// <exception cref="TokenizeException">The next character in the stream could
        /// not possibly be tokenized, meaning that the string does not meet the criteria
        /// of the finite accepter machine (FSM).</exception>
        public Token Read() {
            // The token reports the position of its first character, taken before any advancing.
            Position start = pos;
            // States[0] is the start state of every token.
            State state = fsm.States[0];
            ret.Length = 0;
            chars.Clear();
            while (true) {
                // Peek returns -1 at the end of the stream, and the FSM receives that value like
                // any other input.
                int c = (pending >= 0) ? pending : stream.Peek();
                int next = state.GetNextState(c);
                // Return ends the token without consuming c. Error rejects c.
                if ((next == Transition.Return)) {
                    break;
                }
                if ((next == Transition.Error)) {
                    // On rejection, pos moves past the accepted characters and the bad one. The
                    // exception therefore reports the position after c, and those characters stay
                    // consumed.
                    for (int i = 0; (i < chars.Count); i = (i + 1)) {
                        pos = pos.Advance(chars[i].Value);
                    }
                    pos = pos.Advance(((char)(c)));
                    throw new TokenizeException(c, pos);
                }
                state = fsm.States[next];
                if ((state.Task == Task.Add)) {
                    chars.Add(new ProcessedChar(((char)(c)), false));
                    readChar();
                    continue;
                }
                else {
                    // Skipped characters are consumed and still advance the position, but they are
                    // left out of the token text.
                    if ((state.Task == Task.Skip)) {
                        chars.Add(new ProcessedChar(((char)(c)), true));
                        readChar();
                        continue;
                    }
                    else {
                        // Back needs at least one accepted character; with an empty list, RemoveAt
                        // throws ArgumentOutOfRangeException.
                        if ((state.Task == Task.Back)) {
                            // The character given back is kept in pending, which is read before
                            // the stream.
                            pending = chars[(chars.Count - 1)].Value;
                            chars.RemoveAt((chars.Count - 1));
                            continue;
                        }
                        else {
                            throw new System.NotImplementedException(("Unknown task \"" 
                                            + (state.Task + "\".")));
                        }
                    }
                }
            }
            // pos advances only once the token is complete, so characters undone by Back never
            // move it.
            for (int i = 0; (i < chars.Count); i = (i + 1)) {
                ProcessedChar value = chars[i];
                if ((value.Skipped == false)) {
                    ret.Append(value.Value);
                }
                pos = pos.Advance(value.Value);
            }
            return new Token(ret.ToString(), start);
        }
        
        /// <summary>
        /// A character given back by the Back task, read before the stream; -1 if none.
        /// </summary>
        private int pending = -1;
        
        private void readChar() {
            if ((pending >= 0)) {
                pending = -1;
            }
            else {
                stream.Read();
            }
        }
        
        /// <summary>
        /// Reads all tokens until a Token.EndOfFile is reached.
        /// </summary>
        public Token[] ReadAll() {
            System.Collections.Generic.List<Token> ret = new System.Collections.Generic.List<Token>();
            Token tok;
            // The end-of-file token ends the loop and is not included in the result.
            while (((tok = this.Read()).IsEndOfFile == false)) {
                ret.Add(tok);
            }
            return ret.ToArray();
        }
        
        /// <summary>
        /// Returns the stream this parser reads from.
        /// </summary>
        public System.IO.StreamReader Stream {
            get {
                return stream;
            }
        }
        
        /// <summary>
        /// Returns the FSM that defines this parser.
        /// </summary>
        public TokenizerFSM FSM {
            get {
                return fsm;
            }
        }
        
        /// <summary>
        /// Get or set the current position being read.
        /// </summary>
        public Position Position {
            get {
                return pos;
            }
            set {
                pos = value;
            }
        }
        
        /// <summary>
        /// For use in Read.
        /// </summary>
        private struct ProcessedChar {
            
            public char Value;
            
            /// <summary>
            /// True for characters that count toward position but not toward token text.
            /// </summary>
            public bool Skipped;
            
            public ProcessedChar(char value, bool skipped) {
                this.Value = value;
                this.Skipped = skipped;
            }
        }
    }
}
