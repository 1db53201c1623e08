using System;
using System.IO;
using DorsaTor;
using Ixmeno.Serialization;

namespace Ixmeno.TreeData
{
	/// <summary>
	/// A tree-data text file: a group of members read from a path or a stream, or empty. A path
	/// that does not exist gives an empty tree that is written on Save.
	/// </summary>
	public class TreeFile : Group, IDataFile
	{
		private AbsolutePath filepath;
		private Serializer ser = Serializer.Default;

		public TreeFile()
			: base(null)
		{
		}

		public TreeFile(string filepath)
			: base(null)
		{
			this.filepath = new AbsolutePath(localPath(filepath));
			if (System.IO.File.Exists(this.filepath))
			{
				using (StreamReader reader = new StreamReader(this.filepath))
					TreeParser.ParseBody(this, new Tokenizer(reader), "");
			}
		}

		/// <summary>
		/// Reads the tree from a seekable stream; a file stream gives the file path.
		/// </summary>
		public TreeFile(StreamReader reader)
			: base(null)
		{
			FileStream fs = reader.BaseStream as FileStream;
			if (fs != null)
				filepath = new AbsolutePath(fs.Name);
			TreeParser.ParseBody(this, new Tokenizer(reader), "");
		}

		/// <summary>
		/// Backslashes in paths stand for the directory separator.
		/// </summary>
		private static string localPath(string path)
		{
			return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
		}

		internal override void write(TextWriter w, bool all)
		{
			writeBody(w, all);
		}

		public override void Format(IFormatter formatter)
		{
			formatter.Format(this, ref leading);
			base.Format(formatter);
		}

		/// <summary>
		/// Writes to the path given by the constructor or the last SaveAs.
		/// </summary>
		public void Save()
		{
			SaveAs(filepath);
		}

		public void SaveAs(string filepath)
		{
			this.filepath = new AbsolutePath(localPath(filepath));
			using (StreamWriter w = new StreamWriter(this.filepath))
				WriteTo(w);
		}

		public void Write(string path, object obj)
		{
			ser.TreeSerialize(this, path, obj);
		}

		public void Write(string path, object obj, ProgressTracker progressTracker)
		{
			ser.TreeSerialize(this, path, obj, false, false, progressTracker);
		}

		public object Read(string path, Type type)
		{
			return ser.TreeDeserialize(this, path, type);
		}

		public object Read(string path, Type type, ProgressTracker progressTracker)
		{
			return ser.TreeDeserialize(this, path, type, false, false, false, progressTracker);
		}

		public T Read<T>(string path)
		{
			return (T)Read(path, typeof(T));
		}

		public T Read<T>(string path, ProgressTracker progressTracker)
		{
			return (T)Read(path, typeof(T), progressTracker);
		}

		public T Fill<T>(T target, string path, bool forceNoOption)
		{
			return Fill<T>(target, path, forceNoOption, null);
		}

		public T Fill<T>(T target, string path, bool forceNoOption, ProgressTracker progressTracker)
		{
			return ser.TreeFill<T>(target, this, path, forceNoOption, progressTracker);
		}

		public Serializer Serializer
		{
			get { return ser; }
			set { ser = value; }
		}

		public AbsolutePath FilePath
		{
			get { return filepath; }
		}
	}
}
