/*
 * Converts each built-in numeric type and char to and from three formats: a
 * BinaryWriter/BinaryReader stream, the inner text of an XmlNode, and a TreeData field holding
 * text. Each class handles exactly one type, so CanSerialize and CanDeserialize are exact Type
 * comparisons, and each Serialize overload unboxes obj with a direct cast. Tree reads accept only
 * TreeData.Field nodes and raise DeserializeException with the node's FullPath for anything else.
 * The classes hold no state, so the single shared Instance of each serves every call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Ixmeno.Serialization.Custom {
	// Byte
	public class CSD_Byte : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// The private constructor allows only the shared Instance below, which is enough because
		/// the class keeps no per-call state.
		/// </summary>
		private CSD_Byte() {}
		public static readonly CSD_Byte Instance = new CSD_Byte();

		/// <summary>
		/// Matches only typeof(byte) exactly, so a Nullable&lt;byte&gt; or a boxed int does not
		/// select this class.
		/// </summary>
		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(byte);
		}
		/// <summary>
		/// Unboxing needs obj to be a boxed byte; a boxed int throws InvalidCastException even when
		/// its value fits. The value is written as one raw byte.
		/// </summary>
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			stream.Write((byte)obj);
		}
		/// <summary>
		/// The integer text has only digits and perhaps a sign, so assigning it as InnerXml adds no
		/// markup.
		/// </summary>
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((byte)obj).ToString();
		}
		/// <summary>
		/// Replaces the given node with a field whose value is the decimal text.
		/// </summary>
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((byte)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(byte);
		}
		/// <summary>
		/// Reads exactly one byte and throws EndOfStreamException if the stream is exhausted.
		/// </summary>
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadByte();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			// The default integer style allows surrounding whitespace and a sign: " 42 " gives 42,
			// "300" throws OverflowException and "4a" throws FormatException.
			return byte.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			// Other node kinds carry no single text value, so they are refused with an error
			// naming the node's path.
			if (node is TreeData.Field)
				return byte.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read byte from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// SByte
	public class CSD_SByte : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							 IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Same shape as CSD_Byte, but for the signed 8-bit type.
		/// </summary>
		private CSD_SByte() {}
		public static readonly CSD_SByte Instance = new CSD_SByte();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(sbyte);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// The value is written as its two's-complement byte, so -1 goes out as 0xFF and
			// ReadSByte turns it back into -1.
			stream.Write((sbyte)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((sbyte)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((sbyte)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(sbyte);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadSByte();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			// Accepts "-128" to "127"; "128" throws OverflowException.
			return sbyte.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return sbyte.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read sbyte from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// Int16
	public class CSD_Int16 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							 IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles short; binary, XML and tree forms follow the same pattern as the byte class.
		/// </summary>
		private CSD_Int16() {}
		public static readonly CSD_Int16 Instance = new CSD_Int16();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(short);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// BinaryWriter writes two bytes, little-endian: 258 becomes 02 01.
			stream.Write((short)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((short)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((short)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(short);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			// Consumes two bytes in the same little-endian order used by the writer.
			return stream.ReadInt16();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			return short.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return short.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read short from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// UInt16
	public class CSD_UInt16 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							  IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles ushort; the text form has no sign, so parsing "-1" throws OverflowException.
		/// </summary>
		private CSD_UInt16() {}
		public static readonly CSD_UInt16 Instance = new CSD_UInt16();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(ushort);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// Two little-endian bytes, with the full 0–65535 range.
			stream.Write((ushort)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((ushort)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((ushort)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(ushort);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadUInt16();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			return ushort.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return ushort.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read ushort from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// Int32
	public class CSD_Int32 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							 IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles int, probably the most common case; the three formats stay independent, so a
		/// value written in binary is read back only by the binary overload.
		/// </summary>
		private CSD_Int32() {}
		public static readonly CSD_Int32 Instance = new CSD_Int32();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(int);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// Four little-endian bytes: 1000 becomes E8 03 00 00.
			stream.Write((int)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((int)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((int)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(int);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			// Throws EndOfStreamException if fewer than four bytes remain.
			return stream.ReadInt32();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			// Text outside Int32 range, such as "2147483648", throws OverflowException instead of
			// wrapping.
			return int.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return int.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read int from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// UInt32
	public class CSD_UInt32 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							  IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles uint; binary width matches Int32 but the bit pattern is read as unsigned.
		/// </summary>
		private CSD_UInt32() {}
		public static readonly CSD_UInt32 Instance = new CSD_UInt32();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(uint);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// 4294967295 is written as FF FF FF FF; reading those bytes with ReadInt32 would give
			// -1, so both ends must agree on the type.
			stream.Write((uint)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((uint)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((uint)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(uint);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadUInt32();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			return uint.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return uint.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read uint from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// Int64
	public class CSD_Int64 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							 IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles long with eight-byte binary storage.
		/// </summary>
		private CSD_Int64() {}
		public static readonly CSD_Int64 Instance = new CSD_Int64();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(long);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// Eight little-endian bytes.
			stream.Write((long)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((long)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((long)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(long);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadInt64();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			return long.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return long.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read long from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// UInt64
	public class CSD_UInt64 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							  IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles ulong, the widest unsigned integer here.
		/// </summary>
		private CSD_UInt64() {}
		public static readonly CSD_UInt64 Instance = new CSD_UInt64();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(ulong);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			stream.Write((ulong)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((ulong)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((ulong)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(ulong);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadUInt64();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			// "18446744073709551615" parses as the maximum; "-1" throws OverflowException.
			return ulong.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return ulong.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read ulong from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// Char
	public class CSD_Char : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles char; unlike the numeric classes it uses InnerText in XML and parses without a
		/// format provider, because one character has no culture-dependent form.
		/// </summary>
		private CSD_Char() {}
		public static readonly CSD_Char Instance = new CSD_Char();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(char);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// The char is encoded with the writer's text encoding, so its byte count depends on
			// that encoding and on the character; the reader must be set up with the same
			// encoding.
			stream.Write((char)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			// InnerText escapes markup characters, so '<' or '&' is stored safely and read back
			// via InnerText below.
			node.InnerText = ((char)obj).ToString();
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((char)obj).ToString());
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(char);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadChar();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			// char.Parse needs exactly one character: "" or "ab" throws FormatException, and
			// surrounding whitespace is not trimmed.
			return char.Parse(node.InnerText);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return char.Parse((node as TreeData.Field).Value);
			else
				throw new DeserializeException("Cannot read char from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// Single
	public class CSD_Single : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							  IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles float; text forms use the invariant culture on both write and read.
		/// </summary>
		private CSD_Single() {}
		public static readonly CSD_Single Instance = new CSD_Single();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(float);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// Four bytes in IEEE 754 single-precision layout.
			stream.Write((float)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			// The invariant format always uses '.' as the decimal separator, so 1.5 is stored as
			// "1.5" even under a culture that would print "1,5", matching the invariant parse
			// below.
			node.InnerXml = ((float)obj).ToString(NumberFormatInfo.InvariantInfo);
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((float)obj).ToString(NumberFormatInfo.InvariantInfo));
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(float);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadSingle();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			// Invariant parsing accepts exponent forms such as "1E-05" and the invariant names for
			// infinity and NaN that ToString produces.
			return float.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return float.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read float from non-Field node at path \"" + node.FullPath + "\".");
		}
	}


	// Double
	public class CSD_Double : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer,
							  IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer {
		/// <summary>
		/// Handles double in the same way as the float class, with eight-byte binary storage.
		/// </summary>
		private CSD_Double() {}
		public static readonly CSD_Double Instance = new CSD_Double();

		public bool CanSerialize(Serializer s, Type type) {
			return type == typeof(double);
		}
		public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker){
			// Eight bytes in IEEE 754 double-precision layout.
			stream.Write((double)obj);
		}
		public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker){
			node.InnerXml = ((double)obj).ToString(NumberFormatInfo.InvariantInfo);
		}
		public void Serialize(Serializer s, TreeData.INode node, object obj, ProgressTracker progressTracker){
			TreeData.Field.Replace(node, ((double)obj).ToString(NumberFormatInfo.InvariantInfo));
		}

		public bool CanDeserialize(Serializer s, Type type) {
			return type == typeof(double);
		}
		public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker){
			return stream.ReadDouble();
		}
		public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker){
			// Uses the same invariant provider as the writer, so "0.25" reads as 0.25 whatever the
			// machine culture.
			return double.Parse(node.InnerXml, NumberFormatInfo.InvariantInfo);
		}
		public object Deserialize(Serializer s, TreeData.INode node, Type type, ProgressTracker progressTracker){
			if (node is TreeData.Field)
				return double.Parse((node as TreeData.Field).Value, NumberFormatInfo.InvariantInfo);
			else
				throw new DeserializeException("Cannot read double from non-Field node at path \"" + node.FullPath + "\".");
		}
	}
}
