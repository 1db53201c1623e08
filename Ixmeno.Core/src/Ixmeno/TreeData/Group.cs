using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// A node whose children are named members.
	/// </summary>
	public abstract class Group : Parent
	{
		internal Group(Parent parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Gets the member of that name written in this group, or null.
		/// </summary>
		internal INode getLocal(string name)
		{
			foreach (Node n in LocalChildren.nodes)
			{
				if (n.Name == name)
					return n;
			}
			return null;
		}

		internal override INode getChild(string name)
		{
			INode n = getLocal(name);
			foreach (Parent p in bases())
			{
				if (n != null)
					break;
				n = p.getChild(name);
			}
			return n;
		}

		/// <summary>
		/// Inherited members that are not written here come first, then the local ones.
		/// </summary>
		internal override List<INode> all()
		{
			List<INode> r = new List<INode>();
			foreach (Parent p in bases())
			{
				foreach (INode n in p.all())
				{
					if (getLocal(n.Name) == null && !r.Exists(x => x.Name == n.Name))
						r.Add(n);
				}
			}
			r.AddRange(LocalChildren.nodes);
			return r;
		}

		public bool Contains(string name)
		{
			return getChild(name) != null;
		}

		/// <summary>
		/// Checks that a member can take the new name.
		/// </summary>
		internal void renameChild(string oldName, string newName)
		{
			if (getLocal(newName) != null)
				throw new ArgumentException("A member named \"" + newName + "\" already exists in node at path \"" + FullPath + "\".");
		}

		public override void Format(IFormatter formatter)
		{
			formatBody(formatter, slots => formatter.Format(this, slots));
		}

		/// <summary>
		/// Makes the node a group holding members of the given names: a group keeps its members
		/// and gets placeholders for missing names; any other node is replaced by a group of the
		/// same kind and name with placeholders only.
		/// </summary>
		public static Group Replace(INode node, string[] childNames)
		{
			Group g = node as Group;
			if (g == null)
				g = (Group)replaceNew(node, node is IGroupedNode ? ((IGroupedNode)node).Name + "{}" : "{}");
			foreach (string name in childNames)
			{
				if (g.getLocal(name) == null)
					g.LocalChildren.addNew(name + ";");
			}
			return g;
		}
	}

	/// <summary>
	/// A group in braces, with an optional colon and inheritance list before them.
	/// </summary>
	public class GroupEx : Group
	{
		private Token colon, beginBracket, endBracket;
		private InheritenceList inheritenceList;

		/// <summary>
		/// Reads the body up to and including the closing brace from tok.
		/// </summary>
		internal GroupEx(Parent parent, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok)
			: base(parent)
		{
			this.colon = colon;
			this.inheritenceList = inheritenceList;
			inheritenceList.setParent(this);
			this.beginBracket = beginBracket;
			endBracket = TreeParser.ParseBody(this, tok, "}");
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
}
