/*
 * Checks tree-data path strings against a pattern. When a path holds a "<...>" part, it also
 * checks the text inside the brackets for characters that are not valid in a file path.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace Ixmeno.TreeData
{
    public static class Validator
    {
        /// <summary>
        /// An optional '&amp;' comes first, then an optional first element, which may be a name,
        /// "/", "^", "~", ".", "..", "&lt;text&gt;" or "#". After that come "/" segments, each
        /// holding a name, "^", ".." or "#", and then an optional trailing "/". Names allow
        /// letters, digits and '_'. Since every part is optional, an empty or all-whitespace path
        /// matches.
        /// </summary>
        static readonly Regex pathRE = new Regex(@"^\s*\&{0,1}\s*([a-zA-Z0-9_-_]+|\/|\^|\~|\.|\.\.|\<(.*)\>|\#){0,1}\s*(\/\s*([a-zA-Z0-9_-_]+|\^|\.\.|\#)\s*)*\/{0,1}\s*$");
        static readonly char[] invalidFilePathChars = Path.GetInvalidPathChars();

        public static bool ValidatePath(string path)
        {
            Match m = pathRE.Match(path);

            if (m.Success)
            {
                // A '<' can appear in a matching path only inside the bracketed element. Group 2
                // then holds the text inside the brackets, so "<cfg.xml>/items" checks "cfg.xml".
                if (path.Contains('<')) //special path! need to validate the file path.
                {
                    string filePath = m.Groups[2].Value;
                    foreach (char c in filePath)
                    {
                        foreach (char i in invalidFilePathChars)
                        {
                            if (c == i)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
