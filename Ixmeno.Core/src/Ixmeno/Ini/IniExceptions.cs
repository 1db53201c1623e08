using System;

namespace Ixmeno.Ini
{
	/// <summary>
	/// Thrown when a section that does not exist is asked for.
	/// </summary>
	public class SectionNotFoundException : ApplicationException
	{
		public SectionNotFoundException(string sectionName) : base("Section \"" + sectionName + "\" not found.") { }
	}

	/// <summary>
	/// Thrown when an ini file cannot be read.
	/// </summary>
	public class IniReadException : ApplicationException
	{
		public IniReadException(string message) : base(message) { }
	}
}
