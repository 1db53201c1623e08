using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// Base of every tree node: its text, its parent, its place in the file and path navigation.
	/// Paths are '/'-separated names (list items by index), "." and ".." steps, and a head of
	/// "/" (the file root), "~" (the original root) or "&lt;file&gt;" (another tree file).
	/// The empty path is the node itself.
	/// </summary>
	public abstract class Node : INode, INodeEx
	{
		private Parent parent;

		internal Node(Parent parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Writes the text of this node: all of it, or only its significant tokens.
		/// </summary>
		internal abstract void write(TextWriter w, bool all);

		public virtual string GetDefiningText()
		{
			StringWriter sw = new StringWriter();
			write(sw, true);
			return sw.ToString();
		}

		public virtual string GetSignificantText()
		{
			StringWriter sw = new StringWriter();
			write(sw, false);
			return sw.ToString();
		}

		public virtual void WriteTo(TextWriter stream)
		{
			write(stream, true);
		}

		public abstract void Format(IFormatter formatter);

		internal virtual void setParent(Parent parent)
		{
			this.parent = parent;
		}

		void INodeEx.setParent(Parent parent)
		{
			setParent(parent);
		}

		internal static bool Is(Token token, string text)
		{
			return (string)token == text;
		}

		#region Position

		public Parent Parent
		{
			get { return parent; }
		}

		public TreeFile FileRoot
		{
			get { return top(this) as TreeFile; }
		}

		public TreeFile OriginalRoot
		{
			get { return FileRoot; }
		}

		/// <summary>
		/// The name of a group member, or the index of a list item.
		/// </summary>
		public string Name
		{
			get
			{
				IGroupedNode g = this as IGroupedNode;
				if (g != null)
					return g.Name;
				if (parent is List && !(parent is InheritenceList))
					return Index.ToString();
				return null;
			}
		}

		public int Index
		{
			get { return parent == null ? -1 : parent.LocalChildren.IndexOf(this); }
		}

		/// <summary>
		/// The level of nesting within the file; the file is 0 and its members 1.
		/// </summary>
		public int FileDepth
		{
			get { return parent == null ? 0 : parent.FileDepth + 1; }
		}

		public string FullPath
		{
			get
			{
				if (parent == null)
					return this is TreeFile ? "/" : "";
				string p = parent.FullPath;
				return (p.EndsWith("/") ? p : p + "/") + Name;
			}
		}

		#endregion

		#region Paths

		private static INode top(INode node)
		{
			while (node.Parent != null)
				node = node.Parent;
			return node;
		}

		/// <summary>
		/// Splits a path into its head ("/", "~", "&lt;file&gt;" or null) and its steps.
		/// </summary>
		private static List<string> splitPath(string path, out string head)
		{
			path = path.Trim();
			if (path.StartsWith("&"))
				path = path.Substring(1).TrimStart();
			head = null;
			if (path.StartsWith("<"))
			{
				int end = path.IndexOf('>');
				if (end < 0)
					throw new TreeNavigateException("Invalid path \"" + path + "\".");
				head = path.Substring(0, end + 1);
				path = path.Substring(end + 1);
			}
			else if (path.StartsWith("/"))
				head = "/";
			else if (path.StartsWith("~"))
			{
				head = "~";
				path = path.Substring(1);
			}
			List<string> steps = new List<string>();
			foreach (string s in path.Split('/'))
			{
				string step = s.Trim();
				if (step != "" && step != ".")
					steps.Add(step);
			}
			return steps;
		}

		private static INode headNode(INode node, string head)
		{
			if (head == null)
				return node;
			if (head != "/" && head != "~")
			{
				string file = head.Substring(1, head.Length - 2).Trim();
				TreeFile root = node.FileRoot;
				if (root != null && root.FilePath != null)
					file = System.IO.Path.Combine(root.FilePath.Directory, file);
				return new TreeFile(file);
			}
			return top(node);
		}

		/// <summary>
		/// Gets the named child of a node, following references; null if there is none.
		/// </summary>
		private static INode child(INode node, string name)
		{
			try
			{
				if (node is Reference)
					node = ((Reference)node).FindFinalTarget();
			}
			catch (TreeNavigateException)
			{
				return null;
			}
			Parent p = node as Parent;
			return p == null ? null : p.getChild(name);
		}

		public bool TryFindAtPath(string path, out INode node)
		{
			node = null;
			string head;
			List<string> steps;
			try
			{
				steps = splitPath(path, out head);
			}
			catch (TreeNavigateException)
			{
				return false;
			}
			INode cur = headNode(this, head);
			foreach (string step in steps)
			{
				cur = step == ".." ? cur.Parent : child(cur, step);
				if (cur == null)
					return false;
			}
			node = cur;
			return true;
		}

		/// <exception cref="TreeNavigateException">No node is found at the path.</exception>
		public INode FindAtPath(string path)
		{
			INode node;
			if (!TryFindAtPath(path, out node))
				throw new TreeNavigateException("No node found at path \"" + path + "\" relative to node at path \"" + FullPath + "\".");
			return node;
		}

		/// <summary>
		/// Gets whether the path is well formed and leads to an existing node.
		/// </summary>
		public bool ValidatePath(string path)
		{
			INode node;
			return Validator.ValidatePath(path) && TryFindAtPath(path, out node);
		}

		public INode MakeAtPath(string path)
		{
			INode node = this;
			return MakeAtPath(ref node, path);
		}

		/// <summary>
		/// Finds the node at the path, creating placeholders for missing steps. A node that must
		/// hold children but is not a group (for a name) or list (for an index) is replaced by an
		/// empty one; if that is the starting node, node is set to its replacement.
		/// </summary>
		public static INode MakeAtPath(ref INode node, string path)
		{
			string head;
			List<string> steps = splitPath(path, out head);
			INode cur = headNode(node, head);
			bool atStart = head == null;
			foreach (string step in steps)
			{
				if (step == "..")
				{
					cur = cur.Parent;
					if (cur == null)
						throw new TreeNavigateException("The path \"" + path + "\" leads above the root.");
					atStart = false;
					continue;
				}
				if (cur is Reference)
					cur = ((Reference)cur).FindFinalTarget();
				Parent p;
				INode next;
				if (new Token(step).IsIndex)
				{
					List l = List.ensure(cur);
					int i = int.Parse(step);
					while (l.LocalChildren.Count <= i)
						l.LocalChildren.addNew("?");
					p = l;
					next = l.LocalChildren[i];
				}
				else
				{
					Group g = Group.Replace(cur, new string[] { step });
					p = g;
					next = g.getLocal(step);
				}
				if (atStart && p != cur)
					node = p;
				atStart = false;
				cur = next;
			}
			return cur;
		}

		#endregion
	}

	/// <summary>
	/// A node that holds children: a group by name or a list by position. Count, the indexers
	/// and enumeration include the children inherited through an inheritance list, before the
	/// local ones; LocalChildren holds only the ones written in this node.
	/// </summary>
	public abstract class Parent : Node, IEnumerable<INode>
	{
		private ChildCollection children;

		/// <summary>
		/// The insignificant text before the first child.
		/// </summary>
		internal Token leading = "";

		internal Parent(Parent parent)
			: base(parent)
		{
			children = new ChildCollection(this);
		}

		public ChildCollection LocalChildren
		{
			get { return children; }
		}

		internal virtual InheritenceList inheritence
		{
			get { return null; }
		}

		/// <summary>
		/// The groups or lists this node inherits from.
		/// </summary>
		internal IEnumerable<Parent> bases()
		{
			InheritenceList l = inheritence;
			if (l != null)
			{
				foreach (INode r in l.LocalChildren)
				{
					Parent p = ((Reference)r).FindFinalTarget() as Parent;
					if (p != null)
						yield return p;
				}
			}
		}

		/// <summary>
		/// Gets the child of the given name (or index), inherited ones included; null if none.
		/// </summary>
		internal abstract INode getChild(string name);

		/// <summary>
		/// All children: inherited ones first, then the local ones.
		/// </summary>
		internal virtual List<INode> all()
		{
			List<INode> r = new List<INode>();
			foreach (Parent p in bases())
				r.AddRange(p.all());
			r.AddRange(children.nodes);
			return r;
		}

		private bool inherits
		{
			get { return inheritence != null && inheritence.LocalChildren.Count > 0; }
		}

		public int Count
		{
			get { return inherits ? all().Count : children.Count; }
		}

		public INode this[int index]
		{
			get { return inherits ? all()[index] : children[index]; }
		}

		/// <exception cref="TreeNavigateException">There is no child of that name.</exception>
		public INode this[string name]
		{
			get
			{
				INode n = getChild(name);
				if (n == null)
					throw new TreeNavigateException("No child \"" + name + "\" in node at path \"" + FullPath + "\".");
				return n;
			}
		}

		public IEnumerator<INode> GetEnumerator()
		{
			return (inherits ? all() : new List<INode>(children.nodes)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Writes the leading text and each child followed by the text after it.
		/// </summary>
		internal void writeBody(TextWriter w, bool all)
		{
			if (all)
				w.Write((string)leading);
			for (int i = 0; i < children.nodes.Count; i++)
			{
				if (all)
				{
					children.nodes[i].WriteTo(w);
					w.Write((string)children.slots[i]);
				}
				else
					w.Write(children.nodes[i].GetSignificantText());
			}
		}

		/// <summary>
		/// Lets the formatter fill the text after each child, then formats the children.
		/// </summary>
		internal void formatBody(IFormatter formatter, Action<Token[]> format)
		{
			Token[] slots = children.slots.ToArray();
			format(slots);
			children.slots = new List<Token>(slots);
			foreach (Node n in children.nodes)
				n.Format(formatter);
		}

		/// <summary>
		/// Replaces a node by the node parsed from text in the context of its parent, formatted
		/// normally.
		/// </summary>
		internal static INode replaceNew(INode node, string text)
		{
			if (node.Parent == null)
				throw new InvalidOperationException("The node at path \"" + node.FullPath + "\" has no parent to be replaced in.");
			INode n = node.Parent.LocalChildren.Replace(node, text)[0];
			n.Format(Formatters.Normal);
			return n;
		}
	}

	/// <summary>
	/// The children written in a group or list, with the insignificant text after each. Text
	/// added or replaced is parsed in the context of the owner: named members in a group, items
	/// in a list.
	/// </summary>
	public class ChildCollection : IEnumerable<INode>
	{
		private Parent owner;
		internal List<Node> nodes = new List<Node>();
		internal List<Token> slots = new List<Token>();

		internal ChildCollection(Parent owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return nodes.Count; }
		}

		public INode this[int index]
		{
			get { return nodes[index]; }
		}

		public int IndexOf(INode node)
		{
			return nodes.IndexOf(node as Node);
		}

		/// <summary>
		/// Parses the text and appends the nodes, laid out like the existing children.
		/// </summary>
		public INode[] Add(string text)
		{
			List<Node> ns;
			List<Token> ss;
			TreeParser.ParseText(owner, text, out ns, out ss);
			for (int i = 0; i < ns.Count; i++)
				append(ns[i]);
			return ns.ToArray();
		}

		/// <summary>
		/// Parses the text and puts the nodes in place of the old node.
		/// </summary>
		public INode[] Replace(INode oldNode, string text)
		{
			int index = IndexOf(oldNode);
			if (index < 0)
				throw new ArgumentException("The node is not a child of this node.");
			List<Node> ns;
			List<Token> ss;
			TreeParser.ParseText(owner, text, out ns, out ss);
			ss[ss.Count - 1] = slots[index];
			nodes.RemoveAt(index);
			slots.RemoveAt(index);
			nodes.InsertRange(index, ns);
			slots.InsertRange(index, ss);
			terminate(oldNode, ns[ns.Count - 1]);
			return ns.ToArray();
		}

		internal INode addNew(string text)
		{
			INode n = Add(text)[0];
			n.Format(Formatters.Normal);
			return n;
		}

		internal void removeAt(int index)
		{
			if (index > 0 && index == slots.Count - 1)
				slots[index - 1] = slots[index];
			nodes.RemoveAt(index);
			slots.RemoveAt(index);
		}

		/// <summary>
		/// Appends a node. The text before the closer moves after it, and the previous last child
		/// gets a line break like its siblings and, unless it ends in a bracket, a terminator.
		/// </summary>
		private void append(Node node)
		{
			int n = nodes.Count;
			nodes.Add(node);
			if (n == 0)
			{
				slots.Add(owner is TreeFile ? "\n" : "");
				if (!(owner is TreeFile))
					owner.Format(Formatters.Normal);
				return;
			}
			string last = slots[n - 1];
			int br = last.LastIndexOf('\n');
			if (br >= 0)
			{
				slots.Add(last.Substring(br));
				slots[n - 1] = last.Substring(0, br) + "\n" + new string('\t', Math.Max(0, owner.FileDepth));
			}
			else
				slots.Add(last == "" ? "" : last);
			if (last == "")
				slots[n - 1] = " ";
			if (!(nodes[n - 1] is Parent))
				terminate(nodes[n - 1], nodes[n - 1]);
		}

		/// <summary>
		/// Gives the node a terminating semicolon or comma if the model node has one, or if the
		/// model is the node itself (so that a following sibling stays apart).
		/// </summary>
		private static void terminate(INode model, INode node)
		{
			IGroupedNodeEx g = node as IGroupedNodeEx;
			IListedNodeEx l = node as IListedNodeEx;
			if (g != null && (model == node || (model is IGroupedNodeEx && ((IGroupedNodeEx)model).HasTerminatingSemicolon)))
				g.HasTerminatingSemicolon = true;
			if (l != null && (model == node || (model is IListedNodeEx && ((IListedNodeEx)model).HasTerminatingComma)))
				l.HasTerminatingComma = true;
		}

		public IEnumerator<INode> GetEnumerator()
		{
			foreach (Node n in nodes)
				yield return n;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
