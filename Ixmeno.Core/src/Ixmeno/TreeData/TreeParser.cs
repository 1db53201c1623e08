using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// Turns tree text into nodes, by recursive descent with one token of look-ahead. A group
	/// holds members "Name = value;", "Name = &amp;path;", "Name { }" or "Name [ ]" (the "=" is
	/// optional before a body) and "Name;"; a list holds items "value", "&amp;path", "{ }", "[ ]"
	/// and "?", separated by commas. A body may be preceded by ":" and the paths it inherits
	/// from. Every insignificant token is kept, so written text equals the text read.
	/// </summary>
	internal static class TreeParser
	{
		/// <summary>
		/// Reads tokens with one token of push-back.
		/// </summary>
		private class Reader
		{
			internal Tokenizer tok;
			private Token back;

			internal Reader(Tokenizer tok)
			{
				this.tok = tok;
			}

			internal Token Next()
			{
				Token t = back ?? tok.Read();
				back = null;
				return t;
			}

			/// <summary>
			/// Reads an insignificant token, or gives the empty token and keeps the next one.
			/// </summary>
			internal Token Ins()
			{
				Token t = Next();
				if (insignificant(t))
					return t;
				back = t;
				return "";
			}
		}

		private static bool insignificant(Token t)
		{
			return !t.IsEndOfFile && t.IsInsignificant;
		}

		private static bool Is(Token t, string s)
		{
			return (string)t == s;
		}

		private static Ixmeno.Parsing.ParseException error(Parent p, Token t)
		{
			TreeFile root = p.FileRoot;
			if (root != null && root.FilePath != null)
				return new TreeParseException(t, root.FilePath);
			return new TreeParseException("Unexpected token " + Misc.FormatString((string)t, true) + " at position " + t.Position + ".", t, null);
		}

		/// <summary>
		/// Reads the children of p up to the closer ("" for the end of the stream) and returns
		/// the closer.
		/// </summary>
		internal static Token ParseBody(Parent p, Tokenizer tok, string closer)
		{
			Reader r = new Reader(tok);
			p.leading = r.Ins();
			return parseItems(p, r, closer, p.LocalChildren.nodes, p.LocalChildren.slots);
		}

		/// <summary>
		/// Parses text as children of owner, without adding them; leading text is dropped.
		/// </summary>
		internal static void ParseText(Parent owner, string text, out List<Node> nodes, out List<Token> slots)
		{
			Reader r = new Reader(new Tokenizer(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)))));
			r.Ins();
			nodes = new List<Node>();
			slots = new List<Token>();
			parseItems(owner, r, "", nodes, slots);
		}

		private static Token parseItems(Parent p, Reader r, string closer, List<Node> nodes, List<Token> slots)
		{
			Token t = r.Next();
			while (!Is(t, closer))
			{
				if (t.IsEndOfFile)
					throw error(p, t);
				Token out1, out2;
				nodes.Add(parseChild(p, t, r, out out1, out out2));
				if (out2 != null)
				{
					slots.Add(out1);
					t = out2;
				}
				else
				{
					slots.Add(r.Ins());
					t = r.Next();
				}
			}
			return t;
		}

		/// <summary>
		/// Reads after a body: the insignificant text and the terminator, or hands both tokens
		/// back through out1 and out2 when no terminator follows.
		/// </summary>
		internal static void ReadTerminator(Tokenizer tok, string terminator, out Token insignificant, out Token term, out Token out1, out Token out2)
		{
			Token next = tok.Read();
			Token insig = "";
			if (next.IsInsignificant)
			{
				insig = next;
				next = tok.Read();
			}
			if (Is(next, terminator))
			{
				insignificant = insig;
				term = next;
				out1 = out2 = null;
			}
			else
			{
				insignificant = term = "";
				out1 = insig;
				out2 = next;
			}
		}

		private static Token join(List<Token> tokens, int start, int end)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = start; i < end; i++)
				sb.Append((string)tokens[i]);
			return sb.ToString();
		}

		/// <summary>
		/// Parses one child starting at token t.
		/// </summary>
		private static Node parseChild(Parent p, Token t, Reader r, out Token out1, out Token out2)
		{
			out1 = out2 = null;
			Group g = p as Group;
			Token name = "", ins1 = "", equals = "", ins2 = "";
			if (g != null)
			{
				if (!t.IsIdentifier)
					throw error(p, t);
				name = t;
				ins1 = r.Ins();
				t = r.Next();
				if (Is(t, "="))
				{
					equals = t;
					ins2 = r.Ins();
					t = r.Next();
				}
			}
			List<Token> col = new List<Token>();
			while (!(t.IsEndOfFile || Is(t, "{") || Is(t, "[") || Is(t, "}") || Is(t, g != null ? ";" : ",") || (g == null && Is(t, "]"))))
			{
				col.Add(t);
				t = r.Next();
			}

			if (Is(t, "{") || Is(t, "["))
			{
				int i = 0;
				Token colon = "";
				if (col.Count > 0 && Is(col[0], ":"))
				{
					colon = col[0];
					i = 1;
				}
				InheritenceList inh = parseInheritence(p, col, i);
				if (g != null)
				{
					if (Is(t, "{"))
						return new GroupedGroup(g, name, ins1, equals, ins2, colon, inh, t, r.tok, out out1, out out2);
					return new GroupedList(g, name, ins1, equals, ins2, colon, inh, t, r.tok, out out1, out out2);
				}
				if (Is(t, "{"))
					return new ListedGroup((List)p, colon, inh, t, r.tok, out out1, out out2);
				return new ListedList((List)p, colon, inh, t, r.tok, out out1, out out2);
			}

			Token term = "";
			if (Is(t, g != null ? ";" : ","))
				term = t;
			else
			{
				out1 = "";
				out2 = t;
			}
			int end = col.Count;
			while (end > 0 && insignificant(col[end - 1]))
				end--;
			Token trail = join(col, end, col.Count);
			bool reference = end > 0 && Is(col[0], "&");
			int pathStart = reference && end > 1 && insignificant(col[1]) ? 2 : 1;
			Token ins3 = reference ? join(col, 1, pathStart) : "";

			if (g != null)
			{
				if (Is(equals, ""))
				{
					if (end > 0)
						throw error(p, col[0]);
					return new GroupedDummy(g, name, ins1, term);
				}
				if (reference)
					return new GroupedReference(g, name, ins1, equals, ins2, col[0], ins3, join(col, pathStart, end), trail, term);
				return new GroupedField(g, name, ins1, equals, ins2, join(col, 0, end), trail, term);
			}
			List l = (List)p;
			if (end == 1 && Is(col[0], "?"))
				return new ListedDummy(l, col[0], trail, term);
			if (reference)
				return new ListedReference(l, col[0], ins3, join(col, pathStart, end), trail, term);
			return new ListedField(l, join(col, 0, end), trail, term);
		}

		/// <summary>
		/// Reads the paths before a body: entries separated by insignificant text or commas.
		/// </summary>
		private static InheritenceList parseInheritence(Parent p, List<Token> col, int i)
		{
			InheritenceList inh = new InheritenceList();
			if (i < col.Count && insignificant(col[i]))
				inh.leading = col[i++];
			while (i < col.Count)
			{
				int start = i;
				while (i < col.Count && !insignificant(col[i]) && !Is(col[i], ","))
					i++;
				if (i == start)
					throw error(p, col[i]);
				Token path = join(col, start, i), ins1 = "", comma = "";
				if (i + 1 < col.Count && insignificant(col[i]) && Is(col[i + 1], ","))
					ins1 = col[i++];
				if (i < col.Count && Is(col[i], ","))
					comma = col[i++];
				inh.LocalChildren.nodes.Add(new InheritenceReference(inh, path, ins1, comma));
				inh.LocalChildren.slots.Add(i < col.Count && insignificant(col[i]) ? col[i++] : (Token)"");
			}
			return inh;
		}
	}
}
