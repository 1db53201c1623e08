using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Ixmeno.Ini
{
	/// <summary>
	/// A hierarchical collection of configuration properties that represents an ini file.
	/// </summary>
	public class IniFile : IEnumerable<Section>
	{
		private AbsolutePath filepath = new AbsolutePath();
		/// <summary>
		/// Every line in file order, including blank and comment lines. Section and Key objects are
		/// themselves lines, so each one also sits here, and saving writes from this list alone.
		/// </summary>
		private List<Line> lines = new List<Line>();
		/// <summary>
		/// Only the sections, in the order they were added. A name may occur twice, for example
		/// after AppendFile.
		/// </summary>
		private List<Section> sections = new List<Section>();

		/// <summary>
		/// Loads an ini file into memory.
		/// </summary>
		public IniFile(string filepath) {
			this.filepath = new AbsolutePath(filepath);
			// A missing file is not an error. The object starts empty but keeps the path, so Save
			// creates the file.
			if(File.Exists((string)this.filepath)) {
				readFile(this.filepath);
			}
		}

		/// <summary>
		/// Creates an empty ini file in memory.
		/// </summary>
		public IniFile() {}

		/// <summary>
		/// Saves the ini file to a stream, preserving all data.
		/// </summary>
		public void WriteTo(TextWriter stream)
		{
			// Writing every stored line lets comments and blank lines survive a load and save
			// round trip.
			foreach(Line line in lines) {
				stream.WriteLine(line.Contents);
			}
		}
		
		/// <summary>
		/// Writes only significant data to a stream, missing out all extraneous strings.
		/// </summary>
		public void WriteSignificantTo(TextWriter w) {
			// Lines outside any section, such as comments above the first header, are left out. A
			// blank line follows each section.
			foreach(Section s in sections) {
				s.WriteSignificantTo(w);
				w.WriteLine();
			}
		}

		/// <summary>
		/// Saves the ini file to another location and sets it as the default path.
		/// </summary>
		public void SaveAs(string filepath) {
			this.filepath = new AbsolutePath(filepath);
			// The path is switched before writing, so FilePath points to the new location even if
			// the write throws. An existing file is overwritten.
			using (StreamWriter file = new StreamWriter((string)this.filepath)) {
				WriteTo(file);
			}
		}

		/// <summary>
		/// Saves the ini file back to the location it was loaded from.
		/// </summary>
		public void Save() {
			SaveAs((string)filepath);
		}

		/// <summary>
		/// Appends another ini file on top of the currently loaded one.
		/// </summary>
		public void AppendFile(string filepath)
		{
			// curSection is not reset here. Key lines that come before the first header of the
			// appended file go into the last section read earlier. FilePath is unchanged, so Save
			// writes the merged result to the original path.
			readFile(new AbsolutePath(filepath));
		}
		
		/// <summary>
		/// Adds a new section to the ini file.
		/// </summary>
		/// <param name="name"> The name of the new section. </param>
		public Section AddSection(string name) {
			// Brackets are added here because addSection parses the bracketed form. No check is
			// made for an existing section of the same name. The section is appended at the end of
			// the file.
			return addSection("[" + name + "]");
		}
		
		/// <summary>
		/// Removes a section from the ini file.
		/// </summary>
		public void RemoveSection(string name) {
			RemoveSection(GetSection(name));
		}

		/// <summary>
		/// Removes a section from the ini file.
		/// </summary>
		public void RemoveSection(Section sec) {
			sections.Remove(sec);
			int index = lines.IndexOf(sec);
			if(index >= 0) {
				lines.RemoveAt(index);
				while(index < lines.Count && !(lines[index] is Section)) {
					if(lines[index] is Key) lines.RemoveAt(index);
					else index++;
				}
			}
			invokeSectionRemoved(sec);
		}

		/// <summary>
		/// Gets the section for the given section name. Throws a SectionNotFoundException if not found.
		/// </summary>
		/// <param name="name"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		public Section GetSection(string name) {
			foreach(Section sec in sections) {
				// String == compares ordinally and case-sensitively, and the first match wins when
				// names are duplicated.
				if(sec.Name == name) return sec;
			}
			throw new SectionNotFoundException(name);
		}
		
		/// <summary>
		/// Gets the section for the given section name. Throws a SectionNotFoundException if not found.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		public Section this[string sectionName]
		{
			get {
				return GetSection(sectionName);
			}
		}

		/// <summary>
		/// Returns a Key for the given section/key name. Throws a SectionNotFoundException if the section does not
		/// exist, or a KeyNotFoundException if the key does not exist.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public Key GetKey(string sectionName, string keyName) {
			return GetSection(sectionName).GetKey(keyName);
		}
		
		/// <summary>
		/// Returns a Key for the given section/key name. Throws a SectionNotFoundException if the section does not
		/// exist, or a KeyNotFoundException if the key does not exist.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public Key this[string sectionName, string keyName]
		{
			get {
				return GetKey(sectionName, keyName);
			}
		}

		/// <summary>
		/// Returns whether or not the given section exists within the ini file.
		/// </summary>
		/// <param name="name"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		public bool SectionExists(string name) {
			foreach(Section sec in sections) {
				if(sec.Name == name) return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns whether or not the given key exists within the ini file, in the given section.
		/// </summary>
		public bool KeyExists(string sectionName, string keyName)
		{
			// Checked first so a missing section yields false instead of a
			// SectionNotFoundException.
			if(!SectionExists(sectionName)) return false;
			return GetSection(sectionName).KeyExists(keyName);
		}
		
		/// <summary>
		/// Gets the sections in the ini file.
		/// </summary>
		public Section[] GetSections() {
			// Returns a copy, so changing the array leaves the file's sections untouched.
			return sections.ToArray();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets an enumerator for all the sections in the ini file.
		/// </summary>
		public IEnumerator<Section> GetEnumerator()
		{
			// Adding sections while enumerating makes the List enumerator throw
			// InvalidOperationException.
			return sections.GetEnumerator();
		}
		
		/// <summary>
		/// Removes any lines that have no significance. This is used when you want to read from the ini file and want
		/// only relevant information. Converts key spacing and casing to be consistent as well.
		/// </summary>
		public void Trim()
		{
			// Plain lines such as blanks and comments are dropped. Afterwards getLinesBefore finds
			// nothing, and WriteTo writes only headers and keys.
			List<Line> newLines = new List<Line>();

			foreach (Line line in lines) {
				if (line is Section) {
					// keep all sections, and trim spacing
					Section section = (Section)line;
					section.Trim();
					newLines.Add(section);
				}
				else if (line is Key) {
					// keep all keys, and trim spacing
					Key key = (Key)line;
					key.Trim();
					newLines.Add(key);
				}
			}

			lines = newLines;
		}

		/// <summary>
		/// Gets the absolute path to this ini file.
		/// </summary>
		public AbsolutePath FilePath
		{
			get { 
				return filepath;
			}
		}

		/// <summary>
		/// Returns the raw string value stored with the given key in the given section. Throws a SectionNotFoundException
		/// if the section does not exist, or a KeyNotFoundException if the key does not exist.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public string ReadValue(string sectionName, string keyName) {
			return GetKey(sectionName, keyName).Value;
		}

		/// <summary>
		/// Returns the comment assigned to the given key in the given section. Throws a SectionNotFoundException
		/// if the section does not exist, or a KeyNotFoundException if the key does not exist.
		/// </summary>
		public string ReadComment(string sectionName, string keyName) {
			return GetKey(sectionName, keyName).Comment;
		}

		/// <summary>
		/// Returns the string stored with the given key in the given section, trimmed to remove any
		/// whitespace. Throws a SectionNotFoundException if the section does not exist, or a KeyNotFoundException
		/// if the key does not exist.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public string ReadString(string sectionName, string keyName) {
			return ReadValue(sectionName, keyName).Trim();
		}
		
		/// <summary>
		/// Reads the value of the key and converts it to an int. Throws a SectionNotFoundException
		/// if the section does not exist, a KeyNotFoundException if the key does not exist, or a
		/// FormatException if the value could not be converted to an appropriate number.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public int ReadInt(string sectionName, string keyName) {
			// int.Parse, and the float and double parsers below, use the current culture. This
			// matches the current-culture ToString in the Write methods only when the culture is
			// unchanged.
			return int.Parse(ReadString(sectionName, keyName));
		}

		/// <summary>
		/// Reads the value of the key and converts it to a float. Throws a SectionNotFoundException
		/// if the section does not exist, a KeyNotFoundException if the key does not exist, or a
		/// FormatException if the value could not be converted to an appropriate number.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public float ReadFloat(string sectionName, string keyName) {
			return float.Parse(ReadString(sectionName, keyName));
		}

		/// <summary>
		/// Reads the value of the key and converts it to a double. Throws a SectionNotFoundException
		/// if the section does not exist, a KeyNotFoundException if the key does not exist, or a
		/// FormatException if the value could not be converted to an appropriate number.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public double ReadDouble(string sectionName, string keyName) {
			return double.Parse(ReadString(sectionName, keyName));
		}
		
		/// <summary>
		/// Reads the value of the key and converts it to a char. Throws a SectionNotFoundException
		/// if the section does not exist, a KeyNotFoundException if the key does not exist, or a
		/// FormatException if the value could not be converted to an appropriate char.
		/// </summary>
		/// <param name="sectionName"> The name of the section without the brackets. (e.g. "Graphics" or "RenderTarget") </param>
		/// <param name="keyName"> The name of the key without any comments or symbols. (e.g. "resolution" or "open") </param>
		public char ReadChar(string sectionName, string keyName) {
			// After trimming, the value must be exactly one character, or char.Parse throws.
			return char.Parse(ReadString(sectionName, keyName));
		}
		
		/// <summary>
		/// Reads the value of the key and converts it to a bool. Throws a SectionNotFoundException
		/// if the section does not exist, or a KeyNotFoundException if the key does not exist. Returns true for
		/// "true", "yes", "on", and "1" and false for "false", "no", "off", and "0".
		/// </summary>
		public bool ReadBool(string sectionName, string keyName) {
			// Matching ignores case. Any other value throws IniReadException rather than
			// FormatException.
			string s = ReadString(sectionName, keyName).ToLower();
			if(s == "true" || s == "yes" || s == "on" || s == "1") return true;
			if(s == "false" || s == "no" || s == "off" || s == "0") return false;
			throw new IniReadException("Unable to convert the string \"" + s + "\" to a boolean value.");
		}

		/// <summary>
		/// Writes the given string value to the given key in the given section, overwriting the current value.
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteValue(string sectionName, string keyName, string val) {
			Section section;
			if(SectionExists(sectionName)) {
				section = GetSection(sectionName);
			}
			else {
				// A new section is appended at the end of the file, preceded by a blank separator
				// line.
				addLine("");
				section = AddSection(sectionName);
			}
			if(section.KeyExists(keyName)) {
				section.GetKey(keyName).Value = val;
			}
			else {
				section.AddKey(keyName, val);
			}
		}

		/// <summary>
		/// Sets the comment that is to the right of the given key. 
		/// </summary>
		public void WriteComment(string sectionName, string keyName, string comment)
		{
			// Throws KeyNotFoundException when the key is absent. WriteKey calls WriteValue first
			// so the key exists by this point.
			GetKey(sectionName, keyName).Comment = comment;
		}

		/// <summary>
		/// Writes the given string value and string comment to the given key in the given section, overwriting the current value.
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteKey(string sectionName, string keyName, string val, string comment) {
			WriteValue(sectionName, keyName, val);
			WriteComment(sectionName, keyName, comment);
		}

		/// <summary>
		/// Writes the given string value to the given key in the given section, overwriting the current value.
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteString(string sectionName, string keyName, string val) {
			// The value is stored trimmed.
			WriteValue(sectionName, keyName, val.Trim());
		}

		/// <summary>
		/// Writes the given int value to the given key in the given section, overwriting the current value.
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteInt(string sectionName, string keyName, int val) {
			WriteValue(sectionName, keyName, val.ToString());
		}

		/// <summary>
		/// Writes the given float value to the given key in the given section, overwriting the current value.
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteFloat(string sectionName, string keyName, float val) {
			WriteValue(sectionName, keyName, val.ToString());
		}

		/// <summary>
		/// Writes the given double value to the given key in the given section, overwriting the current value.
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteDouble(string sectionName, string keyName, double val) {
			WriteValue(sectionName, keyName, val.ToString());
		}

		/// <summary>
		/// Writes the given char value to the given key in the given section, overwriting the current value.
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteChar(string sectionName, string keyName, char val) {
			WriteValue(sectionName, keyName, val.ToString());
		}

		/// <summary>
		/// Writes the given bool value to the given key in the given section, overwriting the current value. Sets
		/// it as "true" or "false".
		/// Creates the section if it does not exist, and adds the key to it.
		/// </summary>
		public void WriteBool(string sectionName, string keyName, bool val) {
			if(val) WriteValue(sectionName, keyName, "true");
			else WriteValue(sectionName, keyName, "false");
		}

		#region Internal

		internal void addLineAfter(Line previous, Line line)
		{
			// Inserts directly after previous. Throws InvalidOperationException if previous is not
			// in this file.
			lines.Insert(getLineIndex(previous) + 1, line);
		}
		
		/// <summary>
		/// Gets all blank lines that are nested in line.
		/// </summary>
		internal Line[] getLinesBefore(Line line) {
			List<Line> result = new List<Line>();
			// Walks back from line, collecting plain lines until it reaches a Section, a Key or
			// the start. For lines [Section, "", ";c", Key], the Key yields ["", ";c"] once
			// reversed into file order.
			for(int i = getLineIndex(line);
				!(i-1 < 0 || (lines[i-1] is Section) || (lines[i-1] is Key));
				i--) {
				result.Add(lines[i-1]);
			}
			result.Reverse();
			return result.ToArray();
		}

		/// <summary>
		/// Fires KeyAdded.
		/// </summary>
		internal void invokeKeyAdded(Key key) {
			// Handlers run synchronously, before the adding call returns.
			if(KeyAdded != null) KeyAdded(this, new KeyEventArgs(key));
		}

		/// <summary>
		/// Fires KeyRemoved.
		/// </summary>
		internal void invokeKeyRemoved(Key key) {
			if(KeyRemoved != null) KeyRemoved(this, new KeyEventArgs(key));
		}

		#endregion
		
		#region Private

		/// <summary>
		/// Adds all the new lines to this ini file.
		/// </summary>
		private void readFile(AbsolutePath filepath)
		{
			using(StreamReader file = new StreamReader((string)filepath)) {
				string line;
				// ReadLine strips line endings. WriteTo adds them back with the writer's newline.
				while((line = file.ReadLine()) != null) {
					readLine(line);
				}
			}
		}

		/// <summary>
		/// Adds a line to the ini file.
		/// </summary>
		private void readLine(string s) {
			// A header is tested before a key. Key-like lines seen before any header are kept as
			// plain lines, because curSection is still null.
			if(Section.IsSection(s)) {
				curSection = addSection(s);
			}
			else if(Key.IsKey(s) && curSection != null) {
				addKey(curSection, s);
			}
			else {
				addLine(s);
			}
		}
		
		/// <summary>
		/// Parses the string to a Section and adds it.
		/// </summary>
		private Section addSection(string s) {
			Section sec = new Section(this, s);
			sections.Add(sec);
			// The same object goes into both lists, keeping sections and lines in step.
			lines.Add(sec);
			invokeSectionAdded(sec);
			return sec;
		}
		
		/// <summary>
		/// Parses the string to a key and adds it to the given section.
		/// </summary>
		private Key addKey(Section sec, string s) {
			Key key = new Key(sec, s);
			sec.addKeyInternal(key);
			lines.Add(key);
			invokeKeyAdded(key);
			return key;
		}

		/// <summary>
		/// Adds the line to the ini file.
		/// </summary>
		private Line addLine(string s) {
			Line line = new Line(s);
			lines.Add(line);
			return line;
		}
		
		/// <summary>
		/// Gets the index in the lines container of the given line.
		/// </summary>
		private int getLineIndex(Line line) {
			// A linear scan, so calls that locate a line cost time proportional to the file
			// length.
			int index = 0;
			foreach(Line curLine in lines) {
				if(curLine == line) return index;
				index++;
			}
			
			throw new InvalidOperationException("Line not found in ini file.");
		}
		
		/// <summary>
		/// Fires SectionAdded.
		/// </summary>
		private void invokeSectionAdded(Section sec) {
			if(SectionAdded != null) SectionAdded(this, new SectionEventArgs(sec));
		}

		/// <summary>
		/// Fires SectionRemoved.
		/// </summary>
		private void invokeSectionRemoved(Section sec) {
			if(SectionRemoved != null) SectionRemoved(this, new SectionEventArgs(sec));
		}

		#endregion

		#region Events

		/// <summary>
		/// Fires when a new section is added.
		/// </summary>
		public event EventHandler<SectionEventArgs> SectionAdded;

		/// <summary>
		/// Fires when a section is removed.
		/// </summary>
		public event EventHandler<SectionEventArgs> SectionRemoved;
		
		/// <summary>
		/// Fires when a new key is added.
		/// </summary>
		public event EventHandler<KeyEventArgs> KeyAdded;

		/// <summary>
		/// Fires when a key is removed.
		/// </summary>
		public event EventHandler<KeyEventArgs> KeyRemoved;

		#endregion
		
		// the last section that was found while reading
		Section curSection = null;
	}
}
