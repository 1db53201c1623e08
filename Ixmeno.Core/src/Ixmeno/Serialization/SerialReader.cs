/*
 * Defines a reader whose convenience overloads all lead to two abstract methods, the full Read and
 * the full Fill. Arguments left out default to an empty path, false for every flag and no progress
 * tracker. The generic overloads cast the returned object, so the cast throws when the result
 * cannot be converted to T.
 */
using System;

namespace Ixmeno.Serialization
{
    public abstract class SerialReader
    {
        public object Read(Serializer s, Type type)
        {
            return Read(s, "", type, false, false, false, null);
        }
        public T Read<T>(Serializer s)
        {
            return (T)Read(s, "", typeof(T), false, false, false, null);
        }
        public object Read(Serializer s, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
        {
            return Read(s, "", type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
        }
        public T Read<T>(Serializer s, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
        {
            return (T)Read(s, "", typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
        }
        public object Read(Serializer s, string path, Type type)
        {
            return Read(s, path, type, false, false, false, null);
        }
        public T Read<T>(Serializer s, string path)
        {
            return (T)Read(s, path, typeof(T), false, false, false, null);
        }
        public T Read<T>(Serializer s, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
        {
            return (T)Read(s, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
        }
        public abstract object Read(Serializer s, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker);

        /// <summary>
        /// Returns the filled object rather than only changing target. When T is a struct, the
        /// caller's copy is not changed, and only the return value holds the filled data.
        /// </summary>
        public T Fill<T>(Serializer s, T target, bool forceNoOption)
        {
            return Fill(s, target, "", forceNoOption);
        }
        public T Fill<T>(Serializer s, T target, string path, bool forceNoOption)
        {
            return Fill<T>(s, target, path, forceNoOption, null);
        }
        public abstract T Fill<T>(Serializer s, T target, string path, bool forceNoOption, ProgressTracker progressTracker);
    }
}
