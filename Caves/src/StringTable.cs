/*
 * Serializable string table, here a window group with a caption, filled by the serializer and
 * marked DeserializeOnce.
 */
using Ixmeno.Serialization;

namespace Caves
{
    [AutoSerializable]
    [DeserializeOnce]
    internal class StringTable
    {
        [Serial]
        public readonly WindowStrings Window;

        [AutoSerializable]
        public class WindowStrings
        {
            [Serial]
            public readonly string Caption;
        }
    }
}
