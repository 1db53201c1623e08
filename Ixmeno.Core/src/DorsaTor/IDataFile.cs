/*
 * Declares a data file whose objects are written, read or filled at string paths through a
 * settable Serializer; every Read, Write and Fill comes with and without a ProgressTracker.
 */
using System;
using System.IO;
using System.Security.Permissions;
using Ixmeno;

using Ixmeno.Serialization;

namespace DorsaTor {
	public interface IDataFile {
		void WriteTo(TextWriter stream);
		void Save();
		void SaveAs(string filename);
		void Write(string path, object obj);
		void Write(string path, object obj, ProgressTracker progressTracker);
		object Read(string path, Type type);
		object Read(string path, Type type, ProgressTracker progressTracker);
		T Read<T>(string path);
		T Read<T>(string path, ProgressTracker progressTracker);
		/// <summary>
		/// Fill returns the target, so a value-type T must be taken from the result, not the passed
		/// copy.
		/// </summary>
		T Fill<T>(T target, string path, bool forceNoOption);
		T Fill<T>(T target, string path, bool forceNoOption, ProgressTracker progressTracker);
		Serializer Serializer { get; set; }
		AbsolutePath FilePath { get; }
	}
}
