/*
 * Empty interfaces deriving the .NET generic comparer and equality-comparer interfaces.
 */
namespace Ixmeno.Collections
{
	public interface IComparer<T> : System.Collections.Generic.IComparer<T> { }
	public interface IEqualityComparer<T> : System.Collections.Generic.IEqualityComparer<T> { }
}
