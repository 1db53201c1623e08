/*
 * Edits one "name=value;comment" INI line by matching its text again on every read or write of
 * Name, Value or Comment. The setters splice the new part into the captured pieces, so spacing and
 * the other parts survive. Each setter then raises its change event. Trim rebuilds the line in
 * compact form. Nothing is cached, so a change made directly through Contents is seen by the next
 * property read.
 */
using System;
using System.Text.RegularExpressions;

namespace Ixmeno.Ini
{
    public class Key : Line
    {
        /// <summary>
        /// Group 1 is the leading whitespace, 2 the name, 3 any whitespace plus '=', and 4
        /// everything after '=', which holds the value and any comment. Whitespace after '=' falls
        /// into group 4, so it becomes part of the value.
        /// </summary>
        private static readonly Regex re = new Regex(@"^(\s*)(\w+)(\s*=)(.*)$");
        /// <summary>
        /// Splits group 4 at a ';' into value and comment, so "a=1;x" gives Value "1" and Comment
        /// "x". Text with no ';' counts as all value.
        /// </summary>
        private static readonly Regex commentRE = new Regex(@"^(.*);(.*)$", RegexOptions.RightToLeft);

        public event EventHandler<EventArgs> NameChanged;
        public event EventHandler<EventArgs> ValueChanged;
        public event EventHandler<EventArgs> CommentChanged;

        internal Key(Section sec, string s)
            : base(s)
        {
            this.sec = sec;
        }

        private Section sec;

        public void Trim()
        {
            // Drops only the whitespace that the name and '=' groups capture. For example, "  a =
            // 1 ;c" gives Name "a", Value " 1 " and Comment "c", which rebuilds as "a= 1 ;c". An
            // empty comment leaves no trailing ';'.
            contents = Name + "=" + Value + (Comment != "" ? ";" + Comment : "");
        }
        public Section Section
        {
            get { return sec; }
        }

        public string Name
        {
            get { return re.Match(contents).Groups[2].Value; }
            set
            {
                Match m = re.Match(contents);
                // If the contents do not match the key pattern, every group is empty and the
                // contents become the new name alone.
                contents = m.Groups[1].Value + value + m.Groups[3].Value + m.Groups[4].Value;
                invokeNameChanged();
            }
        }

        public string Value
        {
            get
            {
                Match m = re.Match(contents);
                string val = m.Groups[4].Value;

                if (commentRE.IsMatch(val))
                {
                    return commentRE.Match(val).Groups[1].Value;
                }
                else
                {
                    return val;
                }
            }
            set
            {
                Match m = re.Match(contents);
                string val = m.Groups[4].Value;

                if (commentRE.IsMatch(val))
                {
                    // Keeps the existing comment after the new value by putting the ';' back
                    // before it.
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + value + ";" + commentRE.Match(val).Groups[2].Value;
                }
                else
                {
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + value;
                }
                invokeValueChanged();
            }
        }

        public string Comment
        {
            get
            {
                Match m = re.Match(contents);
                string val = m.Groups[4].Value;

                if (commentRE.IsMatch(val))
                {
                    return commentRE.Match(val).Groups[2].Value;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                Match m = re.Match(contents);
                string val = m.Groups[4].Value;

                if (commentRE.IsMatch(val))
                {
                    // An empty new comment drops the ';' as well, so "a=1;x" becomes "a=1".
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + commentRE.Match(val).Groups[1].Value + (value != "" ? ";" + value : "");
                }
                else
                {
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value + (value != "" ? ";" + value : "");
                }
                invokeCommentChanged();
            }
        }

        /// <summary>
        /// Tells whether a raw line has the name=value shape that the properties parse. A line that
        /// fails this yields empty groups from every property.
        /// </summary>
        public static bool IsKey(string s)
        {
            return re.IsMatch(s);
        }

        private void invokeNameChanged()
        {
            if (NameChanged != null)
            {
                NameChanged(this, EventArgs.Empty);
            }
        }
        private void invokeValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
        private void invokeCommentChanged()
        {
            if (CommentChanged != null)
            {
                CommentChanged(this, EventArgs.Empty);
            }
        }
    }
}
