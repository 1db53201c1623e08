/*
 * Defines a writer whose convenience overloads lead to the abstract Write and Dump. Arguments left
 * out default to an empty path, false skip flags and a null progress tracker.
 */
namespace Ixmeno.Serialization
{
    public abstract class SerialWriter
    {
        public void Write(Serializer s, object obj)
        {
            Write(s, "", obj, false, false, null);
        }
        public void Write(Serializer s, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
        {
            Write(s, "", obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
        }
        public void Write(Serializer s, string path, object obj)
        {
            Write(s, path, obj, false, false, null);
        }
        public abstract void Write(Serializer s, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker);

        /// <summary>
        /// Calls the abstract Dump with an empty path and no progress tracker.
        /// </summary>
        public void Dump(Serializer s, object obj)
        {
            Dump(s, obj, "");
        }
        public void Dump(Serializer s, object obj, string path)
        {
            Dump(s, obj, path, null);
        }
        public abstract void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker);
    }
}
