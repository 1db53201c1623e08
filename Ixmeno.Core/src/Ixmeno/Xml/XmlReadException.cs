/*
 * XML reading error exception whose three constructors pass an optional message and inner
 * exception straight to ApplicationException.
 */
using System;

namespace Ixmeno.Xml
{
	public class XmlReadException : ApplicationException
	{
		public XmlReadException() { }
		public XmlReadException(string message) : base(message) { }
		public XmlReadException(string message, Exception innerException) : base(message, innerException) { }
	}
}
