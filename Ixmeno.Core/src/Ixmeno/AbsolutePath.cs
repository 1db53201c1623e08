using System;
using System.Linq;
using System.IO;

namespace Ixmeno
{
    /// <summary>
    ///     An absolute path to a file or directory.
    /// </summary>
    public class AbsolutePath : IComparable, Serialization.IGenericSerializable
    {
        private string path;

        /// <summary>
        ///     Default constructor. Uses the current directory as a base.
        /// </summary>
        public AbsolutePath() : this(".") { }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="path">
        ///     The path string to copy.
        /// </param>
        public AbsolutePath(string path)
        {
            // Path.GetFullPath resolves against the current directory and normalizes, so equality
            // and ordering compare resolved text.
            this.path = System.IO.Path.GetFullPath(path);
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="directory">
        ///     The directory to search in.
        /// </param>
        /// <param name="filename">
        ///     The file to look for in that directory.
        /// </param>
        public AbsolutePath(string directory, string filename)
            : this(System.IO.Path.Combine(directory, filename)) { }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="paths">
        ///     Paths to combine.
        /// </param>
        public AbsolutePath(params string[] paths) 
        {
            // Starting from the empty string lets Combine take the first part as it is; any later
            // rooted part discards everything before it.
            path = "";
            foreach (string s in paths)
                path = System.IO.Path.Combine(path, s);
            path = System.IO.Path.GetFullPath(path);
        }

        #region Serialization Members
        /// <summary>
        ///     Serial constructor.
        /// </summary>
        /// <param name="s">
        ///     The serializer used to supervise serialization.
        /// </param>
        /// <param name="stream">
        ///     A stream to read serial data from.
        /// </param>
        /// <param name="progressTracker">
        ///     Tracks the amount of serial data read.
        /// </param>
        public AbsolutePath(Serialization.Serializer s,
            Serialization.SerialReader stream,
            Serialization.ProgressTracker progressTracker)
        {
            // The stored string is resolved again on read, so a relative value resolves against
            // the current directory at load time.
            this.path = System.IO.Path.GetFullPath((string)s.GenericDeserialize(stream, typeof(string)));
        }

        /// <summary>
        ///     Serial constructor.
        /// </summary>
        /// <param name="s">
        ///     The serializer used to supervise serialization.
        /// </param>
        /// <param name="node">
        ///     A tree data node to deserialize data from.
        /// </param>
        /// <param name="progressTracker">
        ///     Tracks the amount of XML data read.
        /// </param>
        public AbsolutePath(Serialization.Serializer s,
            TreeData.INode node,
            Serialization.ProgressTracker progressTracker)
        {
            // Relative stored paths resolve against the directory of the file the node was read
            // from, not the current directory.
            this.path = (string)s.TreeDeserialize(node, typeof(string));
            if (!System.IO.Path.IsPathRooted(path))
                path = System.IO.Path.Combine(node.FileRoot.FilePath.Directory, path);
            path = System.IO.Path.GetFullPath(path);
        }
        #endregion

        /// <summary>
        ///     Determines if an object is equal to this object.
        /// </summary>
        /// <param name="obj">
        ///     An object to test.
        /// </param>
        /// <returns>
        ///     True if the object is a path and is equal to this one, false otherwise.
        /// </returns>
        public override bool Equals(object obj)
        {
            return obj is AbsolutePath && this.Equals(obj as AbsolutePath);
        }

        /// <summary>
        ///     Determines if a path is equal to this one.
        /// </summary>
        /// <param name="path">
        ///     A path to test.
        /// </param>
        /// <returns>
        ///     True if the path is not null and equal to this one, false otherwise.
        /// </returns>
        public bool Equals(AbsolutePath path)
        {
            // Plain ordinal string equality, so on a case-insensitive file system differently
            // cased spellings of one path compare unequal.
            return !ReferenceEquals(path, null) && this.path == path.path;
        }

        /// <summary>
        ///     Returns a hash code associated with this object.
        /// </summary>
        /// <returns>
        ///     A hash code associated with this object.
        /// </returns>
        public override int GetHashCode()
        {
            return path.GetHashCode();
        }

        int IComparable.CompareTo(object obj)
        {
            // The cast throws for objects that are not paths.
            return CompareTo((AbsolutePath)obj);
        }

        /// <summary>
        ///     Compares this path to another one.
        /// </summary>
        /// <param name="path">
        ///     A path to compare to this one for sorting purposes.
        /// </param>
        /// <returns>
        ///     Zero if the paths are sortably identical, a negative number if this path is sortable before the object,
        ///     or a positive number if the object is sortable before this one.
        /// </returns>
        public int CompareTo(AbsolutePath path)
        {
            // String.CompareTo uses the current culture, so sort order may vary by culture and
            // disagree with the ordinal equality above.
            return this.path.CompareTo(path.path);
        }

        #region Serializing
        /// <summary>
        ///     Serialize an absolute path to a stream.
        /// </summary>
        /// <param name="s">
        ///     The serializer used to supervise serialization.
        /// </param>
        /// <param name="stream">
        ///     A stream to write serial data to.
        /// </param>
        /// <param name="progressTracker">
        ///     Tracks the amount of serial data written.
        /// </param>
        public void Serialize(Serialization.Serializer s,
            Serialization.SerialWriter stream,
            Serialization.ProgressTracker progressTracker)
        {
            // Writes the full resolved text; the tree constructor accepts relative text as well.
            s.GenericSerialize(stream, (object)this.path, false, false, progressTracker);
        }
        #endregion

        /// <summary>
        ///     Gets the string of this directory.
        /// </summary>
        /// <returns>
        ///     <para>The string of this directory if it is set,</para>
        ///     <para>the empty string if not.</para>
        /// </returns>
        public override string ToString()
        {
            return path;
        }

        #region Properties
        /// <summary>
        ///     Gets the root of this path.
        /// </summary>
        public string Root
        {
            get
            {
                return Path.GetPathRoot(path);
            }
        }

        /// <summary>
        ///     Gets the directory of this path.
        /// </summary>
        public string Directory
        {
            get
            {
                return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        ///     Gets the filename of this path.
        /// </summary>
        public string Filename
        {
            get
            {
                return System.IO.Path.GetFileName(path);
            }
        }

        /// <summary>
        ///     Gets the part of the filename of this path without the extension.
        /// </summary>
        public string FilenameNoExtension
        {
            get
            {
                string fn = Filename;
                string ext = Extension;
                // Cuts the extension off the end, e.g. "a.tar.gz" gives "a.tar" since only the
                // last extension is taken.
                return fn.Substring(0, fn.Length - ext.Length);
            }
        }

        /// <summary>
        ///     Gets the extension of the path of this path.
        /// </summary>
        public string Extension
        {
            get
            {
                return System.IO.Path.GetExtension(path);
            }
        }

        /// <summary>
        ///     Determines if this path points to a file.
        /// </summary>
        public bool IsPathToFile
        {
            get
            {
                // A path ending in a separator has an empty file name and counts as a directory;
                // no file-system check is made.
                return System.IO.Path.GetFileName(path) != "";
            }
        }
        #endregion

        #region Operators
        /// <summary>
        ///     Compares two paths.
        /// </summary>
        /// <param name="path1">
        ///     The first path.
        /// </param>
        /// <param name="path2">
        ///     The second path.
        /// </param>
        /// <returns>
        ///     True if the paths are equivalent, false otherwise.
        /// </returns>
        public static bool operator ==(AbsolutePath path1, AbsolutePath path2)
        {
            return ReferenceEquals(path1, null) ? ReferenceEquals(path2, null) : path1.Equals(path2);
        }

        /// <summary>
        ///     Compares two paths.
        /// </summary>
        /// <param name="path1">
        ///     The first path.
        /// </param>
        /// <param name="path2">
        ///     The second path.
        /// </param>
        /// <returns>
        ///     False if the paths are equivalent, true otherwise.
        /// </returns>
        public static bool operator !=(AbsolutePath path1, AbsolutePath path2)
        {
            // Mirrors the equality operator so the two always disagree.
            return ReferenceEquals(path1, null) ? !ReferenceEquals(path2, null) : !path1.Equals(path2);
        }

        /// <summary>
        ///     Converts a string into an absolute path.
        /// </summary>
        /// <param name="path">
        ///     A string to convert.
        /// </param>
        /// <returns>
        ///     A corresponding absolute path.
        /// </returns>
        public static explicit operator AbsolutePath(string path)
        {
            return new AbsolutePath(path);
        }

        /// <summary>
        ///     Converts an absolute path into a string.
        /// </summary>
        /// <param name="path">
        ///     A path to convert.
        /// </param>
        /// <returns>
        ///     A corresponding string.
        /// </returns>
        public static implicit operator string(AbsolutePath path)
        {
            // A null path throws here rather than converting to null.
            return path.path;
        }
        #endregion
    }
}
