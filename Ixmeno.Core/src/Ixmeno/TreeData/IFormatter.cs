/*
 * Declares a visitor with one Format overload per tree node kind, covering the file root, list and
 * group bodies and their members. Most overloads take the Token and bool arguments by ref, for
 * tokens named insignificant and for separators such as colon, comma, semicolon and equals, so an
 * implementation may reassign them in place; list and group bodies get a Token array instead.
 */
using System.Collections.Generic;

namespace Ixmeno.TreeData {
	public interface IFormatter {
		void Format(TreeFile node, ref Token insignificant1);
		void Format(ListEx node, ref bool colon, ref Token insignificant1);
		/// <summary>
		/// Listed overloads carry a comma flag and grouped overloads a semicolon flag, matching the
		/// trailing separator each kind tracks.
		/// </summary>
		void Format(ListedReference node, ref Token insignificant1, ref Token insignificant2, ref bool comma);
		void Format(ListedList node, ref Token insignificant1, ref bool comma);
		void Format(ListedGroup node, ref Token insignificant1, ref bool comma);
		void Format(ListedField node, ref Token insignificant1, ref bool comma);
		void Format(ListedDummy node, ref Token insignificant1, ref bool comma);
		void Format(List node, Token[] bodyInsignificants);
		void Format(InheritenceReference node, ref Token insignificant1, ref bool comma);
		void Format(InheritenceList node, ref Token insignificant1, Token[] bodyInsignificants);
		void Format(GroupEx node, ref bool colon, ref Token insignificant1);
		void Format(GroupedReference node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref Token insignificant4, ref bool semicolon);
		void Format(GroupedList node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon);
		void Format(GroupedGroup node, ref Token insignificant1, ref Token equals, ref Token insignificant2, ref Token insignificant3, ref bool semicolon);
		void Format(GroupedField node, ref Token insignificant1, ref Token insignificant2, ref Token insignificant3, ref bool semicolon);
		void Format(GroupedDummy node, ref Token insignificant1, ref bool semicolon);
		void Format(Group node, Token[] bodyInsignificants);
	}
}
