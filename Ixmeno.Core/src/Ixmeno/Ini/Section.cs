/*
 * Represents a "[name] ;comment" header line and keeps the Key objects listed under it. AddKey
 * asks the owning IniFile to insert the new line after the last key, or after the header when
 * there are no keys. Only then does it record the key locally and raise KeyAdded, first on the
 * section and then on the file. Lookups scan the keys list in order, and PrecedingText asks the
 * file for the lines before the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Ixmeno.Collections;

namespace Ixmeno.Ini
{
    public class Section : Line, System.Collections.Generic.IEnumerable<Key>
    {
        public event EventHandler<KeyEventArgs> KeyAdded;
        public event EventHandler<KeyEventArgs> KeyRemoved;
        public event EventHandler<EventArgs> NameChanged;
        public event EventHandler<EventArgs> CommentChanged;

        /// <summary>
        /// Group 1 is "[" with its whitespace, 2 the name, 3 "]" with trailing whitespace, 4
        /// ";comment" and 5 the comment text. For example, "[ main ] ;c" gives Name "main" and
        /// Comment "c".
        /// </summary>
        private static readonly Regex re = new Regex(@"^(\s*\[\s*)(\w+)(\s*]\s*)(;(.*)){0,1}$");

        /// <summary>
        /// Kept in insertion order. The last entry is the anchor after which AddKey places the next
        /// new line.
        /// </summary>
        private List<Key> keys = new List<Key>();
        private IniFile ini;

        internal Section(IniFile ini, string s)
            : base(s)
        {
            this.ini = ini;
        }

        /// <summary>
        /// Writes the header text, then each key's text on its own line, in the order of the keys
        /// list.
        /// </summary>
        public void WriteSignificantTo(TextWriter w)
        {
            w.WriteLine(contents);
            foreach (Key key in keys)
            {
                w.WriteLine(key.Contents);
            }
        }

        public Key AddKey(string name, string val)
        {
            return AddKey(name, val, "");
        }
        public Key AddKey(string name, string val, string comment)
        {
            // Builds the text as name=val, adding ";comment" only when a comment is given, so
            // ("port", "80", "") becomes "port=80". The file line is placed before the key is
            // recorded and before any event fires.
            Key newKey = new Key(this, name + "=" + val + (comment != "" ? ";" + comment : ""));

            if (keys.Count > 0)
            {
                ini.addLineAfter(keys[keys.Count - 1], newKey);
            }
            else
            {
                ini.addLineAfter(this, newKey);
            }

            addKeyInternal(newKey);
            invokeKeyAdded(newKey);

            return newKey;
        }

        /// <summary>
        /// Returns the first key whose name matches exactly and case-sensitively. If none matches,
        /// it throws an exception that names both the section and the key.
        /// </summary>
        public Key GetKey(string name)
        {
            foreach (Key k in keys)
            {
                if (k.Name == name)
                {
                    return k;
                }
            }
            throw new Ixmeno.Collections.KeyNotFoundException(Name, name);
        }
        public void RemoveKey(string name)
        {
            RemoveKey(GetKey(name));
        }
        /// <summary>
        /// Raises KeyRemoved on this section, then passes the key on to the file-level
        /// notification.
        /// </summary>
        public void RemoveKey(Key key)
        {
            keys.Remove(key);
            invokeKeyRemoved(key);
        }
        /// <summary>
        /// Uses the same scan as GetKey, but returns false where GetKey would throw.
        /// </summary>
        public bool KeyExists(string name)
        {
            foreach (Key key in keys)
            {
                if (key.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a copy of the list, so callers can remove keys while looping over the result.
        /// </summary>
        public Key[] GetKeys()
        {
            return keys.ToArray();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public System.Collections.Generic.IEnumerator<Key> GetEnumerator()
        {
            return keys.GetEnumerator();
        }

        public void Trim()
        {
            // Drops the whitespace and the comment, so "  [ main ] ;c" becomes "[main]".
            contents = "[" + Name + "]";
        }

        public IniFile IniFile
        {
            get { return ini; }
        }

        public string Name
        {
            get { return re.Match(contents).Groups[2].Value; }
            set
            {
                Match m = re.Match(contents);
                // Keeps group 4, so renaming a section preserves its ";comment".
                contents = m.Groups[1].Value + value + m.Groups[3].Value + m.Groups[4].Value;
                invokeNameChanged();
            }
        }

        public string Comment
        {
            get
            {
                return re.Match(contents).Groups[5].Value;
            }
            set
            {
                Match m = re.Match(contents);
                // An empty comment removes the ';' too, leaving just the bracketed header with its
                // whitespace.
                if (value == "")
                {
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value;
                }
                else
                {
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + ";" + value;
                }
                invokeCommentChanged();
            }
        }

        public string PrecedingText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Adds a "\n" after each line that the file reports before this header, including
                // after the last one.
                foreach (Line l in ini.getLinesBefore(this))
                {
                    sb.Append(l.Contents + "\n");
                }

                return sb.ToString();
            }
        }


        public static bool IsSection(string s)
        {
            return re.IsMatch(s);
        }

        /// <summary>
        /// Adds to the list only: it inserts no file line and raises no event. AddKey calls it
        /// after placing the line.
        /// </summary>
        internal void addKeyInternal(Key key)
        {
            keys.Add(key);
        }

        /// <summary>
        /// Handlers on the section run before the file-level notification.
        /// </summary>
        private void invokeKeyAdded(Key key)
        {
            if (KeyAdded != null)
            {
                KeyAdded(this, new KeyEventArgs(key));
            }
            ini.invokeKeyAdded(key);
        }
        public void invokeKeyRemoved(Key key)
        {
            if (KeyRemoved != null)
            {
                KeyRemoved(this, new KeyEventArgs(key));
            }
            ini.invokeKeyRemoved(key);
        }
        public void invokeNameChanged()
        {
            if (NameChanged != null)
            {
                NameChanged(this, EventArgs.Empty);
            }
        }
        public void invokeCommentChanged()
        {
            if (CommentChanged != null)
            {
                CommentChanged(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Carries the key that was added or removed to KeyAdded and KeyRemoved handlers.
    /// </summary>
    public class KeyEventArgs : EventArgs
    {
        private Key key;

        public KeyEventArgs(Key key)
        {
            this.key = key;
        }
        public Key Key
        {
            get { return key; }
        }
    }
}
