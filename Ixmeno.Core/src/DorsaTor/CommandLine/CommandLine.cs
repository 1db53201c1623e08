using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;

namespace DorsaTor.CommandLine
{
	/// <summary>
	/// The exception that is thrown when there was an error parsing the command line.
	/// </summary>
	public class ArgumentParseException : ApplicationException
	{
		/// <summary>
		/// Constructs a new <see cref="ArgumentParseException"/> instance.
		/// </summary>
		public ArgumentParseException() : base()
		{
		}

		/// <summary>
		/// Constructs a new <see cref="ArgumentParseException"/> instance with the specified message.
		/// </summary>
		public ArgumentParseException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="ArgumentParseException"/> instance with the specified message and inner-exception.
		/// </summary>
		public ArgumentParseException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// An immutable, dictionary-like object that maps argument-name to <seealso cref="Argument"/>.  All argument names are case-insensitive.
	/// </summary>
	public class ArgumentList : IEnumerable<Argument>
	{
		/// <summary>
		/// Constructs a new instance of <seealso cref="ArgumentList"/>.
		/// </summary>
		public ArgumentList(string[] args) : this(args, true)
		{
		}

		/// <summary>
		/// Matches a bare switch such as " / Help ", with spaces allowed around the slash and name;
		/// the name is word characters only.
		/// </summary>
		private static Regex argNoValRE = new Regex(@"^\s*/\s*(\w+)\s*$");
		/// <summary>
		/// Everything after the first colon is the value, spaces and further colons included, so
		/// "/out:C:\x" yields the value "C:\x"; "/out:" yields an empty, non-null value.
		/// </summary>
		private static Regex argWithValRE = new Regex(@"^\s*/\s*(\w+)\s*:(.*)$");

		/// <summary>
		/// Keys are always stored lower-cased, which is how name lookups stay case-insensitive.
		/// </summary>
		private Dictionary<string, Argument> args = new Dictionary<string, Argument>();

		/// <summary>
		/// Constructs an instance from the specified command-line arguments.
		/// </summary>
		/// <param name="args">The array of string arguments.</param>
		/// <param name="throwOnError">Specifies whether or not to throw an
		/// <see cref="ArgumentParseException"/> if there was an error during
		/// parsing.</param>
		public ArgumentList(string[] args, bool throwOnError)
		{
			foreach (string line in args)
			{
				// Empty entries are skipped silently, even when throwOnError is set.
				if (line == "")
					continue;

				// The no-value pattern is tried first; a line with a colon cannot match it because
				// \s*$ forbids anything after the name.
				if (argNoValRE.IsMatch(line))
				{
					Match m = argNoValRE.Match(line);

					string name = m.Groups[1].Value;
					addArgument(name, null, throwOnError);
				}
				else if (argWithValRE.IsMatch(line))
				{
					Match m = argWithValRE.Match(line);

					string name = m.Groups[1].Value;
					string val = m.Groups[2].Value;

					addArgument(name, val, throwOnError);
				}
				else
				{
					// With throwOnError false, an unparseable line is dropped and parsing goes on.
					if (throwOnError)
						throw new ArgumentParseException("Unable to parse command-line argument \"" + line + "\".");
				}
			}
		}

		/// <summary>
		/// Gets the argument with the specified name.
		/// </summary>
		/// <param name="name">The name of the argument to retrieve
		/// (case-insensitive).</param>
		/// <returns>The <see cref="Argument"/> corresponding to the specified name.</returns>
		/// <exception cref="KeyNotFoundException">If the argument could not be found in the list.</exception>
		public Argument GetArgument(string name)
		{
			// Lookups lower-case the name to match the keys stored by addArgument.
			name = name.ToLower();

			if (args.ContainsKey(name))
				return args[name];
			else
				throw new KeyNotFoundException("Argument with name \"" + name + "\" was not found in the specified argument list.");
		}

		/// <summary>
		/// Gets the value of the argument that corresponds to the specified name.
		/// </summary>
		/// <param name="name">The name of the argument to retrieve (case-insensitive).</param>
		/// <returns>A string containing the value of the argument that corresponds to the specified name.</returns>
		/// <exception cref="KeyNotFoundException">If the argument could not be found in the list OR if the argument has no corresponding value.</exception>
		public string GetValue(string name)
		{
			Argument arg = GetArgument(name);

			// A switch given without a colon has a null value, so it exists but GetValue throws
			// for it.
			if (arg.HasValue)
				return arg.Value;
			else
				throw new KeyNotFoundException("Argument with name \"" + name + "\" does not have a value.");
		}

		/// <summary>
		/// Gets whether or not the specified argument name exists in the list.
		/// </summary>
		/// <param name="name">The case-insensitive name of the argument to locate.</param>
		public bool Contains(string name)
		{
			name = name.ToLower();

			return args.ContainsKey(name);
		}

		/// <summary>
		/// Gets the argument that corresponds to the specified case-insensitive name.
		/// </summary>
		/// <param name="name">The name of the argument to retrieve (case-insensitive).</param>
		/// <exception cref="KeyNotFoundException">If the argument could not be found in the list.</exception>
		public Argument this[string name]
		{
			get
			{
				return GetArgument(name);
			}
		}

		/// <summary>
		/// Gets an enumerator for all the arguments in this list.
		/// </summary>
		public IEnumerator<Argument> GetEnumerator()
		{
			// Enumeration order follows the dictionary and is not guaranteed to match command-line
			// order.
			return args.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Converts the <see cref="ArgumentList"/> into an array of its <see cref="Argument"/>s.
		/// </summary>
		public Argument[] ToArray()
		{
			List<Argument> toret = new List<Argument>(args.Values);
			return toret.ToArray();
		}

		private void addArgument(string name, string val, bool throwOnError)
		{
			// Lower-cased before the duplicate check, so "/A" and "/a" count as the same switch.
			name = name.ToLower();

			// With throwOnError false, the duplicate check is skipped and a repeated name
			// replaces the earlier entry.
			if (throwOnError && Contains(name))
				throw new ArgumentParseException("Argument of name \"" + name + "\" already specified.");

			Argument arg = new Argument(name, val);

			args[name] = arg;
		}
	}

	/// <summary>
	/// An immutable class for representing a command-line argument.
	/// </summary>
	/// <remarks>
	/// <para>Command-line arguments can be of two forms:</para>
	/// <list type="bullet">
	/// <item><term>Base Arguments</term><description>can be specified using forward-slash, an identifier, and that's it.
	/// They take the form of <c>/MyBaseArgument</c></description></item>
	/// <item><term>Prefix Arguments</term><description>can be specified using forward-slash, an identifier, colon, then a value.
	/// They take the form of <c>/MyPrefixArgument:My Prefix Argument's Argument</c></description></item>
	/// </list>
	/// </remarks>
	public class Argument
	{
		private string name;
		private string val;

		/// <summary>
		/// Constructs a new argument without a value.
		/// </summary>
		internal Argument(string name)
		{
			this.name = name;
			this.val = null;
		}

		internal Argument(string name, string val)
		{
			this.name = name;
			this.val = val;
		}

		/// <summary>
		/// Gets the name of this argument (case-insensitive).
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Gets the value associated with the name of this argument.
		/// </summary>
		public string Value
		{
			get
			{
				return val;
			}
		}

		/// <summary>
		/// Gets whether or not this argument has a value.
		/// </summary>
		public bool HasValue
		{
			get
			{
				// Null means the switch had no colon; an empty string still counts as a value.
				return val != null;
			}
		}
	}
}
