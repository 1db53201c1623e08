/*
 * Ties the reader to one XmlNode given at construction. Every read or fill is passed to the
 * Serializer's XML methods with that node, and the path argument is passed on unchanged.
 */
using System;
using System.Xml;

namespace Ixmeno.Serialization
{
    public class XmlSerialReader : SerialReader
    {
        private XmlNode node;

        public XmlSerialReader(XmlNode node)
        {
            this.node = node;
        }

        public override object Read(Serializer s, string id, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
        {
            return s.XmlDeserialize(node, id, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
        }

        public override T Fill<T>(Serializer s, T target, string id, bool forceNoOption, ProgressTracker progressTracker)
        {
            return s.XmlFill<T>(target, node, id, forceNoOption, progressTracker);
        }
    }
}
