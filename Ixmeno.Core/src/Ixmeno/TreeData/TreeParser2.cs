/*
 * Declares a delegate that tests a single Token and returns a bool.
 */
using Ixmeno.Parsing;

namespace Ixmeno.TreeData {
	public delegate bool StopRule(Token token);
}
