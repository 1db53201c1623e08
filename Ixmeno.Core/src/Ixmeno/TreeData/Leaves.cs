/*
 * Leaf and reference nodes of the tree text format, each keeping every token it was parsed from.
 * Field holds a scalar and Reference a path to another node. Grouped classes are named members of
 * a Group ended by ';'; listed classes are items of a List ended by ','. write(w, all) emits the
 * tokens in source order and includes the insignificant ones only when all is true. Format passes
 * those tokens to an IFormatter by ref and rebuilds the terminator from a bool, and grouped names
 * change only through Field.rename.
 */
using System;
using System.IO;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// A node holding a scalar value.
	/// </summary>
	public abstract class Field : Node
	{
		/// <summary>
		/// The value as written, quotes and all.
		/// </summary>
		internal Token value;

		/// <summary>
		/// value is stored exactly as the parser read it; Value converts it on every access.
		/// </summary>
		internal Field(Parent parent, Token value)
			: base(parent)
		{
			this.value = value;
		}

		/// <summary>
		/// Gets or sets the value without its quotes and escapes.
		/// </summary>
		public string Value
		{
			// Reading strips quotes and escapes through Misc.DeformatString on each call. Setting
			// stores Misc.FormatString's output, so write emits the formatted token rather than
			// the raw string.
			get { return Misc.DeformatString(value); }
			set { this.value = Misc.FormatString(value, false); }
		}

		/// <summary>
		/// Sets the value of a field in place, or replaces any other node with a field of the same
		/// kind and name holding the value.
		/// </summary>
		public static Field Replace(INode node, string value)
		{
			// An existing field keeps its name, its place and its spacing tokens; only its value
			// changes.
			Field f = node as Field;
			if (f != null)
			{
				f.Value = value;
				return f;
			}
			// Any other node is replaced through Parent.replaceNew with source text built here.
			// For a grouped node named Speed the text is Speed = followed by the formatted value
			// and ';'; for a listed node it is the formatted value followed by a comma.
			string text = Misc.FormatString(value, false);
			return (Field)Parent.replaceNew(node, node is IGroupedNode ? ((IGroupedNode)node).Name + " = " + text + ";" : text + ",");
		}

		/// <summary>
		/// Renames a group member after checking the name with its group.
		/// </summary>
		internal static void rename(Group parent, ref Token name, string value, object sender, EventHandler<EventArgs> handler)
		{
			// Setting the current name returns before any check, so it never throws and raises no
			// event.
			if (value == (string)name)
				return;
			// Checks run before any change. An invalid identifier throws, and so does renameChild
			// when the parent already holds a local member with the new name; in both cases the
			// old name is kept. A node with no parent skips the clash check.
			if (!new Token(value).IsIdentifier)
				throw new ArgumentException("The specified name \"" + value + "\" is not a valid identifier.");
			if (parent != null)
				parent.renameChild(name, value);
			name = value;
			// handler is the event delegate passed in by the caller, null when nobody has
			// subscribed.
			if (handler != null)
				handler(sender, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A node that stands for the node at its path.
	/// </summary>
	public abstract class Reference : Node
	{
		internal Token path;

		internal Reference(Parent parent, Token path)
			: base(parent)
		{
			this.path = path;
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// The node relative paths start from: the node holding the reference.
		/// </summary>
		internal virtual INode pathBase
		{
			// A reference that has no parent resolves its path from itself.
			get { return Parent ?? (INode)this; }
		}

		/// <exception cref="TreeNavigateException">The path leads nowhere.</exception>
		public INode FindTarget()
		{
			return pathBase.FindAtPath(path);
		}

		/// <summary>
		/// Follows references until a node that is not a reference.
		/// </summary>
		public INode FindFinalTarget()
		{
			INode n = this;
			// The limit is checked before each hop, so at most 65 targets are followed. For
			// example, a reference whose path leads back to itself is followed 65 times, and then
			// the check throws.
			for (int i = 0; n is Reference; i++)
			{
				if (i > 64)
					throw new TreeNavigateException("The reference at path \"" + FullPath + "\" leads into a loop.");
				n = ((Reference)n).FindTarget();
			}
			// The result is never a Reference. FindTarget's exception passes through whenever a
			// hop leads nowhere.
			return n;
		}
	}

	/// <summary>Name ins1 = ins2 value ins3 ;</summary>
	public class GroupedField : Field, IGroupedNodeEx
	{
		/// <summary>
		/// The typed parent is kept beside the base's parent so that rename can reach
		/// Group.renameChild; setParent updates both.
		/// </summary>
		private Group parent;
		private Token name, insignificant1, equals, insignificant2, insignificant3, semicolon;

		internal GroupedField(Group parent, Token name, Token insignificant1, Token equals, Token insignificant2, Token value, Token insignificant3, Token semicolon)
			: base(parent, value)
		{
			this.parent = parent;
			this.name = name;
			this.insignificant1 = insignificant1;
			this.equals = equals;
			this.insignificant2 = insignificant2;
			this.insignificant3 = insignificant3;
			this.semicolon = semicolon;
		}

		/// <summary>
		/// Example: the tokens a, space, =, space, 3, empty, ; write a = 3; when all is true and
		/// a=3; when all is false.
		/// </summary>
		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)name);
			if (all) w.Write((string)insignificant1);
			w.Write((string)equals);
			if (all) w.Write((string)insignificant2);
			w.Write((string)value);
			if (all) w.Write((string)insignificant3);
			w.Write((string)semicolon);
		}

		public override void Format(IFormatter formatter)
		{
			// The formatter may rewrite the spacing tokens. The terminator goes out as a bool and
			// comes back as ";" or an empty token.
			bool s = Is(semicolon, ";");
			formatter.Format(this, ref insignificant1, ref insignificant2, ref insignificant3, ref s);
			semicolon = s ? ";" : "";
		}

		/// <summary>
		/// Hides the base Name so that every rename goes through Field.rename.
		/// </summary>
		public new string Name
		{
			get { return name; }
			set { rename(parent, ref name, value, this, NameChanged); }
		}

		public new Group Parent
		{
			get { return parent; }
		}

		public event EventHandler<EventArgs> NameChanged;

		/// <summary>
		/// Setting this to false writes no semicolon after the value.
		/// </summary>
		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return Is(semicolon, ";"); }
			set { semicolon = value ? ";" : ""; }
		}

		/// <summary>
		/// The cast throws InvalidCastException when the new parent is not a Group.
		/// </summary>
		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (Group)parent;
		}
	}

	/// <summary>value ins1 ,</summary>
	public class ListedField : Field, IListedNodeEx
	{
		private List parent;
		private Token insignificant1, comma;

		internal ListedField(List parent, Token value, Token insignificant1, Token comma)
			: base(parent, value)
		{
			this.parent = parent;
			this.insignificant1 = insignificant1;
			this.comma = comma;
		}

		/// <summary>
		/// Example: the tokens 3, space, comma write 3 , when all is true and 3, when all is false.
		/// </summary>
		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)value);
			if (all) w.Write((string)insignificant1);
			w.Write((string)comma);
		}

		public override void Format(IFormatter formatter)
		{
			bool c = Is(comma, ",");
			formatter.Format(this, ref insignificant1, ref c);
			comma = c ? "," : "";
		}

		public new List Parent
		{
			get { return parent; }
		}

		bool IListedNodeEx.HasTerminatingComma
		{
			get { return Is(comma, ","); }
			set { comma = value ? "," : ""; }
		}

		/// <summary>
		/// The cast throws InvalidCastException when the new parent is not a List.
		/// </summary>
		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (List)parent;
		}
	}

	/// <summary>Name ins1 = ins2 &amp; ins3 path ins4 ;</summary>
	public class GroupedReference : Reference, IGroupedNodeEx
	{
		private Group parent;
		private Token name, insignificant1, equals, insignificant2, ampersand, insignificant3, insignificant4, semicolon;

		internal GroupedReference(Group parent, Token name, Token insignificant1, Token equals, Token insignificant2, Token ampersand, Token insignificant3, Token path, Token insignificant4, Token semicolon)
			: base(parent, path)
		{
			this.parent = parent;
			this.name = name;
			this.insignificant1 = insignificant1;
			this.equals = equals;
			this.insignificant2 = insignificant2;
			this.ampersand = ampersand;
			this.insignificant3 = insignificant3;
			this.insignificant4 = insignificant4;
			this.semicolon = semicolon;
		}

		/// <summary>
		/// The &amp; comes between = and the path; with all false the output takes a form such as
		/// a=&amp;b;.
		/// </summary>
		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)name);
			if (all) w.Write((string)insignificant1);
			w.Write((string)equals);
			if (all) w.Write((string)insignificant2);
			w.Write((string)ampersand);
			if (all) w.Write((string)insignificant3);
			w.Write((string)path);
			if (all) w.Write((string)insignificant4);
			w.Write((string)semicolon);
		}

		public override void Format(IFormatter formatter)
		{
			bool s = Is(semicolon, ";");
			formatter.Format(this, ref insignificant1, ref insignificant2, ref insignificant3, ref insignificant4, ref s);
			semicolon = s ? ";" : "";
		}

		public new string Name
		{
			get { return name; }
			set { Field.rename(parent, ref name, value, this, NameChanged); }
		}

		public new Group Parent
		{
			get { return parent; }
		}

		public event EventHandler<EventArgs> NameChanged;

		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return Is(semicolon, ";"); }
			set { semicolon = value ? ";" : ""; }
		}

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (Group)parent;
		}
	}

	/// <summary>&amp; ins1 path ins2 ,</summary>
	public class ListedReference : Reference, IListedNodeEx
	{
		private List parent;
		private Token ampersand, insignificant1, insignificant2, comma;

		internal ListedReference(List parent, Token ampersand, Token insignificant1, Token path, Token insignificant2, Token comma)
			: base(parent, path)
		{
			this.parent = parent;
			this.ampersand = ampersand;
			this.insignificant1 = insignificant1;
			this.insignificant2 = insignificant2;
			this.comma = comma;
		}

		/// <summary>
		/// Writes &amp;, the path and the comma, with the two spacing tokens around the path only
		/// when all is true.
		/// </summary>
		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)ampersand);
			if (all) w.Write((string)insignificant1);
			w.Write((string)path);
			if (all) w.Write((string)insignificant2);
			w.Write((string)comma);
		}

		public override void Format(IFormatter formatter)
		{
			bool c = Is(comma, ",");
			formatter.Format(this, ref insignificant1, ref insignificant2, ref c);
			comma = c ? "," : "";
		}

		public new List Parent
		{
			get { return parent; }
		}

		bool IListedNodeEx.HasTerminatingComma
		{
			get { return Is(comma, ","); }
			set { comma = value ? "," : ""; }
		}

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (List)parent;
		}
	}

	/// <summary>Name ins1 =? ins2 [colon inheritence [ ... ]] ins3 ;?</summary>
	public class GroupedList : ListEx, IGroupedNodeEx
	{
		private Group parent;
		private Token name, insignificant1, equals, insignificant2, insignificant3, semicolon;

		internal GroupedList(Group parent, Token name, Token insignificant1, Token equals, Token insignificant2, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, colon, inheritenceList, beginBracket, tok)
		{
			this.parent = parent;
			this.name = name;
			this.insignificant1 = insignificant1;
			this.equals = equals;
			this.insignificant2 = insignificant2;
			// Runs after the base constructor has been given tok. ReadTerminator then reads the
			// ';' terminator and its spacing from tok and passes two further tokens out to the
			// caller through out1 and out2.
			TreeParser.ReadTerminator(tok, ";", out insignificant3, out semicolon, out out1, out out2);
		}

		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)name);
			if (all) w.Write((string)insignificant1);
			w.Write((string)equals);
			if (all) w.Write((string)insignificant2);
			// The list part written by the base goes between the name part and the terminator.
			base.write(w, all);
			if (all) w.Write((string)insignificant3);
			w.Write((string)semicolon);
		}

		public override void Format(IFormatter formatter)
		{
			// The base list is formatted first. Unlike GroupedField, equals is also passed by ref,
			// so the formatter may change or drop the =.
			base.Format(formatter);
			bool s = Is(semicolon, ";");
			formatter.Format(this, ref insignificant1, ref equals, ref insignificant2, ref insignificant3, ref s);
			semicolon = s ? ";" : "";
		}

		public new string Name
		{
			get { return name; }
			set { Field.rename(parent, ref name, value, this, NameChanged); }
		}

		public new Group Parent
		{
			get { return parent; }
		}

		public event EventHandler<EventArgs> NameChanged;

		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return Is(semicolon, ";"); }
			set { semicolon = value ? ";" : ""; }
		}

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (Group)parent;
		}
	}

	/// <summary>[colon inheritence [ ... ]] ins1 ,?</summary>
	public class ListedList : ListEx, IListedNodeEx
	{
		private List parent;
		private Token insignificant1, comma;

		internal ListedList(List parent, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok, out Token out1, out Token out2)
			: base(parent, colon, inheritenceList, beginBracket, tok)
		{
			this.parent = parent;
			// Works as in GroupedList, except that the terminator read here is ','.
			TreeParser.ReadTerminator(tok, ",", out insignificant1, out comma, out out1, out out2);
		}

		internal override void write(TextWriter w, bool all)
		{
			base.write(w, all);
			if (all) w.Write((string)insignificant1);
			w.Write((string)comma);
		}

		public override void Format(IFormatter formatter)
		{
			// The list itself is formatted before this node's own spacing and comma.
			base.Format(formatter);
			bool c = Is(comma, ",");
			formatter.Format(this, ref insignificant1, ref c);
			comma = c ? "," : "";
		}

		public new List Parent
		{
			get { return parent; }
		}

		bool IListedNodeEx.HasTerminatingComma
		{
			get { return Is(comma, ","); }
			set { comma = value ? "," : ""; }
		}

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (List)parent;
		}
	}

	/// <summary>Name ins1 ;</summary>
	public class GroupedDummy : Dummy, IGroupedNodeEx
	{
		private Group parent;
		private Token name, insignificant1, semicolon;

		internal GroupedDummy(Group parent, Token name, Token insignificant1, Token semicolon)
			: base(parent)
		{
			this.parent = parent;
			this.name = name;
			this.insignificant1 = insignificant1;
			this.semicolon = semicolon;
		}

		/// <summary>
		/// Writes only the name, its optional spacing and the semicolon, since this node has no
		/// value token.
		/// </summary>
		internal override void write(TextWriter w, bool all)
		{
			w.Write((string)name);
			if (all) w.Write((string)insignificant1);
			w.Write((string)semicolon);
		}

		public override void Format(IFormatter formatter)
		{
			bool s = Is(semicolon, ";");
			formatter.Format(this, ref insignificant1, ref s);
			semicolon = s ? ";" : "";
		}

		public new string Name
		{
			get { return name; }
			set { Field.rename(parent, ref name, value, this, NameChanged); }
		}

		public new Group Parent
		{
			get { return parent; }
		}

		public event EventHandler<EventArgs> NameChanged;

		bool IGroupedNodeEx.HasTerminatingSemicolon
		{
			get { return Is(semicolon, ";"); }
			set { semicolon = value ? ";" : ""; }
		}

		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (Group)parent;
		}
	}

	/// <summary>? ins1 ,</summary>
	public class ListedDummy : Dummy, IListedNodeEx
	{
		private List parent;
		private Token question, insignificant1, comma;

		internal ListedDummy(List parent, Token question, Token insignificant1, Token comma)
			: base(parent)
		{
			this.parent = parent;
			this.question = question;
			this.insignificant1 = insignificant1;
			this.comma = comma;
		}

		internal override void write(TextWriter w, bool all)
		{
			// The ? token stands where a listed value would be.
			w.Write((string)question);
			if (all) w.Write((string)insignificant1);
			w.Write((string)comma);
		}

		public override void Format(IFormatter formatter)
		{
			bool c = Is(comma, ",");
			formatter.Format(this, ref insignificant1, ref c);
			comma = c ? "," : "";
		}

		public new List Parent
		{
			get { return parent; }
		}

		bool IListedNodeEx.HasTerminatingComma
		{
			get { return Is(comma, ","); }
			set { comma = value ? "," : ""; }
		}

		/// <summary>
		/// Follows the pattern of the other listed nodes: the base is set first, then the typed
		/// List field.
		/// </summary>
		internal override void setParent(Parent parent)
		{
			base.setParent(parent);
			this.parent = (List)parent;
		}
	}
}
