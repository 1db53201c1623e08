using System;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// Thrown when an invalid path is found when navigating a path in TreeNodeTraverser.
	/// </summary>
	public class TreeNavigateException : ApplicationException
	{
		/// <summary>
		/// Constructors are internal, so other assemblies can catch this exception but not create
		/// it.
		/// </summary>
		internal TreeNavigateException() { }
		internal TreeNavigateException(string message) : base(message) { }
		internal TreeNavigateException(string message, Exception innerException) : base(message, innerException) { }
	}
}
