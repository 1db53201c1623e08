/*
 * Parsing error exception over ApplicationException; TreeParseException derives from it to carry
 * the offending token and file path.
 */
using System;

namespace Ixmeno.Parsing
{
	public class ParseException : ApplicationException
	{
		public ParseException() { }
		public ParseException(string message) : base(message) { }
		public ParseException(string message, Exception innerException) : base(message, innerException) { }
	}
}
