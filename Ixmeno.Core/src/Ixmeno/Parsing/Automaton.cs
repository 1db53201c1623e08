/*
 * Declares an int predicate delegate and a three-value Task enum.
 */
using System.Xml.Serialization;

namespace Ixmeno.Parsing {
	public delegate bool TransitionRule(int input);
	public enum Task { Add, Skip, Back }
}
