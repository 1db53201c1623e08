/*
 * Splits a text stream into tree-data tokens by running one shared finite-state machine through a
 * Parsing.Tokenizer. The static constructor builds that machine once from the transition rules
 * declared above it. Each instance wraps a stream, and Read turns every token the inner tokenizer
 * returns into a TreeData Token with the same text and position. Words, whitespace with comments,
 * quoted strings and @-prefixed strings each follow their own states, and ReadAll collects tokens
 * until the end-of-file token.
 */
using Ixmeno.Parsing;
using System.IO;
using System.Collections.Generic;

namespace Ixmeno.TreeData
{

    public class Tokenizer
    {
        /// <summary>
        /// This field is shared by every instance and is set only by the static constructor. C#
        /// runs the static field initializers for the rules below before that constructor's body,
        /// so each rule is already set when the state array uses it.
        /// </summary>
        private static TokenizerFSM fsm;

        #region State Fields
        #region Start Rules
        /// <summary>
        /// Only ASCII letters, digits and underscore count. Other letters do not continue a word.
        /// </summary>
        private static TransitionRule wordCharacterRule = new TransitionRule(
            delegate(int input)
            {
                // Input arrives as an int and is cast to char before the range checks.
                char c = (char)input;
                return
                    ('a' <= c && c <= 'z') ||
                    ('A' <= c && c <= 'Z') ||
                    ('0' <= c && c <= '9') ||
                    c == '_';
            });
        /// <summary>
        /// Only space, LF, CR and tab count here, a narrower set than char.IsWhiteSpace used in
        /// Misc.
        /// </summary>
        private static TransitionRule whiteRule = new TransitionRule(
            delegate(int input)
            {
                char c = (char)input;
                return
                    c == ' ' || c == '\x0A' || c == '\x0D' || c == '\x09';
            });
        private static TransitionRule slashRule = new TransitionRule(
            delegate(int input)
            {
                return (ushort)input == '/';
            });
        private static TransitionRule backslashRule = new TransitionRule(
            delegate(int input)
            {
                return (ushort)input == '\\';
            });
        private static TransitionRule asteriskRule = new TransitionRule(
            delegate(int input)
            {
                return (ushort)input == '*';
            });
        private static TransitionRule newlineRule = new TransitionRule(
            delegate(int input)
            {
                return (ushort)input == '\x0A';
            });
        private static TransitionRule quoteRule = new TransitionRule(
            delegate(int input)
            {
                return (ushort)input == '"';
            });
        /// <summary>
        /// Starts the @-string path. From 13 a quote enters 14, a quote in 14 returns to 13, and
        /// another quote there re-enters 14, so a doubled quote keeps the string going.
        /// </summary>
        private static TransitionRule atRule = new TransitionRule(
            delegate(int input)
            {
                return (ushort)input == '@';
            });
        #endregion
        #endregion

        /// <summary>
        /// Whitespace, line comments and block comments share one path. A slash in state 3 goes to
        /// 4, where a second slash opens a line comment in 7 or an asterisk opens a block comment
        /// in 8. A newline ends 7, and an asterisk then slash ends the block comment through 9;
        /// both lead back into 3, so following whitespace joins on. After the opening quote, 10
        /// goes to 11 on the closing quote and to 12 after a backslash, and a newline in 10 or 12
        /// leads to -2.
        /// </summary>
        static Tokenizer()
        {
            // Transition targets are indices into this array, so reordering states changes every
            // path. From state 0: word characters loop in 1, whitespace in 3, a slash goes to 6, a
            // quote to 10, @ to 13.
            fsm = new TokenizerFSM(new State[]
        {
            new State(
                Task.Add,
                2,
                -1,
                new Transition(wordCharacterRule, 1),
                new Transition(whiteRule, 3),
                new Transition(slashRule, 6),
                new Transition(quoteRule, 10),
                new Transition(atRule, 13)
            ),
            new State(
                Task.Add,
                -1,
                -1,
                new Transition(wordCharacterRule, 1)
            ),
            new State(
                Task.Add,
                -1,
                -1
            ),
            new State(
                Task.Add,
                -1,
                -1,
                new Transition(whiteRule, 3),
                new Transition(slashRule, 4)
            ),
            new State(
                Task.Add,
                5,
                5,
                new Transition(slashRule, 7),
                new Transition(asteriskRule, 8)
            ),
            new State(
                Task.Back,
                -1,
                -1
            ),
            new State(
                Task.Add,
                -1,
                -1,
                new Transition(slashRule, 7),
                new Transition(asteriskRule, 8)
            ),
            new State(
                Task.Add,
                7,
                -1,
                new Transition(newlineRule, 3)
            ),
            new State(
                Task.Add,
                8,
                -1,
                new Transition(asteriskRule, 9)
            ),
            new State(
                Task.Add,
                8,
                -1,
                new Transition(slashRule, 3),
                new Transition(asteriskRule, 9)
            ),
            new State(
                Task.Add,
                10,
                -2,
                new Transition(quoteRule, 11),
                new Transition(backslashRule, 12),
                new Transition(newlineRule, -2)
            ),
            new State(
                Task.Add,
                -1,
                -1
            ),
            new State(
                Task.Add,
                10,
                -2,
                new Transition(newlineRule, -2)
            ),
            new State(
                Task.Add,
                -1,
                -1,
                new Transition(quoteRule, 14)
            ),
            new State(
                Task.Add,
                14,
                -2,
                new Transition(quoteRule, 13)
            )
        });
        }
        private Parsing.Tokenizer tok;

        internal Tokenizer(StreamReader stream)
        {
            tok = new Parsing.Tokenizer(stream, fsm);
        }
        internal Tokenizer(StreamReader stream, Position pos)
        {
            tok = new Parsing.Tokenizer(stream, pos, fsm);
        }

        public Token Read()
        {
            // The local tok shadows the field, so the field is reached through this.tok. The inner
            // token's text and Position carry over unchanged to the returned Token.
            Parsing.Token tok = this.tok.Read();
            return new Token((string)tok, tok.Position);
        }
        public Token[] ReadAll()
        {
            List<Token> tokens = new List<Token>();
            Token token;
            // The end-of-file token is not included, so an empty stream yields an empty array.
            while (!(token = Read()).IsEndOfFile)
            {
                tokens.Add(token);
            }
            return tokens.ToArray();
        }
        public StreamReader Stream
        {
            get
            {
                return tok.Stream;
            }
        }
    }
}
