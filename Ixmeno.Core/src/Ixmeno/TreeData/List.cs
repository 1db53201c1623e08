using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// A node whose children are items addressed by index.
	/// </summary>
	public abstract class List : Parent
	{
		internal List(Parent parent)
			: base(parent)
		{
		}

		internal override INode getChild(string name)
		{
			int i;
			if (!new Token(name).IsIndex || !int.TryParse(name, out i) || i >= Count)
				return null;
			return this[i];
		}

		public override void Format(IFormatter formatter)
		{
			formatBody(formatter, slots => formatter.Format(this, slots));
		}

		/// <summary>
		/// Makes the node a list of count items: a list keeps its first items and gets
		/// placeholders up to count; any other node is replaced by a list of the same kind and
		/// name holding count placeholders.
		/// </summary>
		public static List Replace(INode node, int count)
		{
			return Replace(node, count, null);
		}

		/// <param name="formatter">Formats a new list; null formats it normally.</param>
		public static List Replace(INode node, int count, IFormatter formatter)
		{
			List l = ensure(node);
			if (l != node && formatter != null)
				l.Format(formatter);
			while (l.LocalChildren.Count > count)
				l.LocalChildren.removeAt(l.LocalChildren.Count - 1);
			while (l.LocalChildren.Count < count)
				l.LocalChildren.addNew("?");
			return l;
		}

		/// <summary>
		/// Returns the node if it is a list, else replaces it with an empty list.
		/// </summary>
		internal static List ensure(INode node)
		{
			List l = node as List;
			if (l == null)
				l = (List)replaceNew(node, node is IGroupedNode ? ((IGroupedNode)node).Name + "[]" : "[]");
			return l;
		}
	}

	/// <summary>
	/// A list in brackets, with an optional colon and inheritance list before them.
	/// </summary>
	public class ListEx : List
	{
		private Token colon, beginBracket, endBracket;
		private InheritenceList inheritenceList;

		internal ListEx(Parent parent, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok)
			: base(parent)
		{
			this.colon = colon;
			this.inheritenceList = inheritenceList;
			inheritenceList.setParent(this);
			this.beginBracket = beginBracket;
			endBracket = TreeParser.ParseBody(this, tok, "]");
		}

		internal override InheritenceList inheritence
		{
			get { return inheritenceList; }
		}

		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)colon);
			inheritenceList.write(w, all);
			w.Write((string)beginBracket);
			writeBody(w, all);
			w.Write((string)endBracket);
		}

		public override void Format(IFormatter formatter)
		{
			bool hasColon = Is(colon, ":");
			formatter.Format(this, ref hasColon, ref leading);
			colon = hasColon ? ":" : "";
			inheritenceList.Format(formatter);
			base.Format(formatter);
		}
	}

	/// <summary>
	/// The references a group or list inherits from, written before its opening bracket.
	/// </summary>
	public class InheritenceList : List
	{
		internal InheritenceList()
			: base(null)
		{
		}

		internal override void write(TextWriter w, bool all)
		{
			writeBody(w, all);
		}

		public override void Format(IFormatter formatter)
		{
			formatBody(formatter, slots => formatter.Format(this, ref leading, slots));
		}
	}

	/// <summary>
	/// One entry of an inheritance list: a path, then an optional comma.
	/// </summary>
	public class InheritenceReference : Reference
	{
		private Token insignificant1, comma;

		internal InheritenceReference(InheritenceList parent, Token path, Token insignificant1, Token comma)
			: base(parent, path)
		{
			this.insignificant1 = insignificant1;
			this.comma = comma;
		}

		/// <summary>
		/// Paths resolve from the node that holds the inheriting group or list.
		/// </summary>
		internal override INode pathBase
		{
			get
			{
				INode owner = Parent == null ? null : Parent.Parent;
				return owner == null ? this : (owner.Parent ?? owner);
			}
		}

		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)path);
			if (all)
				w.Write((string)insignificant1);
			w.Write((string)comma);
		}

		public override void Format(IFormatter formatter)
		{
			bool hasComma = Is(comma, ",");
			formatter.Format(this, ref insignificant1, ref hasComma);
			comma = hasComma ? "," : "";
		}
	}
}
