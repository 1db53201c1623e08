using System;
using Ixmeno.Parsing;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// Thrown when an unexpected token is found when parsing a tree file.
	/// </summary>
	public class TreeParseException : ParseException
	{
		/// <summary>
		/// Constructors are internal, so only this assembly can create it. Other code can only
		/// catch it.
		/// </summary>
		internal TreeParseException() { }
		internal TreeParseException(string message) : base(message) { }
		/// <summary>
		/// Only the constructors taking a token and path set them. With the others, Token and
		/// FilePath stay null.
		/// </summary>
		internal TreeParseException(string message, Token token, AbsolutePath filepath) : base(message) {
			this.token = token;
			this.filepath = filepath;
		}
		internal TreeParseException(string message, Exception innerException) : base(message, innerException) { }
		internal TreeParseException(string message, Exception innerException, Token token, AbsolutePath filepath) : base(message, innerException) {
			this.token = token;
			this.filepath = filepath;
		}
		/// <summary>
		/// Builds the message from the token text, its Position and the path. The token must not be
		/// null here because it is read while the message is built.
		/// </summary>
		internal TreeParseException(Token token, AbsolutePath filepath) : this("Unexpected token " + Misc.FormatString((string)token, true) +
			" at position " + token.Position + " in file \"" + (string)filepath + "\".", token, filepath) { }
		
		/// <summary>
		/// The token that wasn't expected.
		/// </summary>
		public Token Token {
			get { return token; }
		}
		
		/// <summary>
		/// The absolute path and file name of the file that the token was in.
		/// </summary>
		public AbsolutePath FilePath {
			get { return filepath; }
		}
		
		Token token;
		AbsolutePath filepath;
	}
}
