/*
 * Ties the writer to one XmlNode. Each Write or Dump passes that node and the path, unchanged, to
 * the Serializer's XML methods.
 */
using System.Xml;

namespace Ixmeno.Serialization
{
    public class XmlSerialWriter : SerialWriter
    {
        private XmlNode node;

        public XmlSerialWriter(XmlNode node)
        {
            this.node = node;
        }

        public override void Write(Serializer s, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
        {
            s.XmlSerialize(node, path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
        }

        public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker)
        {
            s.XmlDump(obj, node, path, progressTracker);
        }
    }
}
