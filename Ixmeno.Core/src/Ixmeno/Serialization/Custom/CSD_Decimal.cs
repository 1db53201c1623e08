/*
 * Converts decimal values. Binary uses BinaryWriter's 16-byte decimal. Text is formatted and
 * parsed with the invariant culture, so a period is always the decimal separator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
    public class CSD_Decimal : ISerializer, IDeserializer {

        public static readonly CSD_Decimal Instance = new CSD_Decimal();

        private CSD_Decimal() { }

        #region ISerializer Members

        public bool CanSerialize(Serializer s, Type type) {
            return type == typeof(decimal);
        }

        public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker) {
            stream.Write((decimal)obj);
        }

        public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker) {
            // Written and read with the invariant culture, so the text round-trips under any
            // current culture.
            node.InnerXml = ((decimal)obj).ToString(CultureInfo.InvariantCulture);
        }

        public void Serialize(Serializer s, INode node, object obj, ProgressTracker progressTracker) {
            Field.Replace(node, ((decimal)obj).ToString(CultureInfo.InvariantCulture));
        }

        #endregion

        #region IDeserializer Members

        public bool CanDeserialize(Serializer s, Type type) {
            return type == typeof(decimal);
        }

        public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker) {
            return stream.ReadDecimal();
        }

        public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker) {
            // decimal.Parse uses its default number style, which accepts a sign, a period and
            // comma group separators but no exponent. For example, "-1,234.50" reads as -1234.50,
            // while "1e3" fails. Bad text throws FormatException, not DeserializeException.
            return decimal.Parse(node.InnerXml, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        }

        public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
            if(node is Field)
                return decimal.Parse((node as Field).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            // Any node that is not a Field is rejected.
            throw new DeserializeException("Cannot read decimal from non-Field node at path \"" + node.FullPath + "\".");
        }

        #endregion
    }
}
