/*
 * Redeclares GetEnumerator with new, hiding the inherited generic member.
 */
using System.Collections.Generic;

namespace Ixmeno.Collections {
	public interface IEnumerable<T> : System.Collections.Generic.IEnumerable<T> {
		new IEnumerator<T> GetEnumerator();
	}
}
