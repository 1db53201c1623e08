using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Ixmeno.Collections;
using Ixmeno.Serialization.Custom;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization
{
	/// <summary>
	/// A class capable of serializant any object that houses some serializable information in addition to any custom written ISerializationData implementations.
	/// </summary>
	public class Serializer : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
	{
		private const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		public static readonly Serializer Default;

		/// <summary>
		/// Registration order is priority order: lookups take the first handler whose
		/// CanSerialize/CanDeserialize accepts a type. The XmlNode and TreeNode handlers go first
		/// so they are checked before the general ones.
		/// </summary>
		static Serializer()
		{
			Serializer ser = new Serializer();

			// Add Generic serializers that could utilize the other serializers
			ser.RegisterCustomSerializer((IXmlSerializer)CSD_XmlNode.Instance);
			// Types cached before a registration keep any handler they already have. Only empty
			// slots are filled, so registering here, before any use, gives each type its first
			// matching handler.
			ser.RegisterCustomSerializer((ITreeSerializer)CSD_TreeNode.Instance);

			// Add Binary Serializers
			ser.RegisterCustomSerializer((ISerializer)CSD_String.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Byte.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_SByte.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Int16.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_UInt16.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Int32.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_UInt32.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Int64.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_UInt64.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Char.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Single.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Double.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Decimal.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Boolean.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Color.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Enum.Instance);
			ser.RegisterCustomSerializer((ISerializer)CSD_Array.Instance);

			// Add Generic Serializers
			ser.RegisterCustomSerializer((IGenericSerializer)CSD_GenericList.Instance);
			// Each handler is cast to the interface it is registered under. The cast selects the
			// RegisterCustomSerializer overload, and thereby which handler lists it joins.
			ser.RegisterCustomSerializer((IGenericSerializer)CSD_GenericROC.Instance);
			ser.RegisterCustomSerializer((IGenericSerializer)CSD_Point.Instance);
			ser.RegisterCustomSerializer((IGenericSerializer)CSD_PointF.Instance);
			ser.RegisterCustomSerializer((IGenericSerializer)CSD_Size.Instance);
			ser.RegisterCustomSerializer((IGenericSerializer)CSD_SizeF.Instance);
			ser.RegisterCustomSerializer((IGenericSerializer)CSD_Type.Instance);

			// Add Deserializers that could utilize the other deserializers
			ser.RegisterCustomDeserializer((IXmlDeserializer)CSD_XmlNode.Instance);
			ser.RegisterCustomDeserializer((ITreeDeserializer)CSD_TreeNode.Instance);

			// Add Binary Deserializers
			ser.RegisterCustomDeserializer((IDeserializer)CSD_String.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Byte.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_SByte.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Int16.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_UInt16.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Int32.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_UInt32.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Int64.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_UInt64.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Char.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Single.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Double.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Decimal.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Boolean.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Color.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Enum.Instance);
			ser.RegisterCustomDeserializer((IDeserializer)CSD_Array.Instance);

			// Add Generic Deserializers
			ser.RegisterCustomDeserializer((IGenericDeserializer)CSD_GenericList.Instance);
			ser.RegisterCustomDeserializer((IGenericDeserializer)CSD_GenericROC.Instance);
			ser.RegisterCustomDeserializer((IGenericDeserializer)CSD_Point.Instance);
			// Point, PointF, Size and SizeF are also registered as tree deserializers. Tree reads
			// use that dedicated handler first, while binary and xml reads use the generic one.
			ser.RegisterCustomDeserializer((ITreeDeserializer)CSD_Point.Instance);
			ser.RegisterCustomDeserializer((IGenericDeserializer)CSD_PointF.Instance);
			ser.RegisterCustomDeserializer((ITreeDeserializer)CSD_PointF.Instance);
			ser.RegisterCustomDeserializer((IGenericDeserializer)CSD_Size.Instance);
			ser.RegisterCustomDeserializer((ITreeDeserializer)CSD_Size.Instance);
			ser.RegisterCustomDeserializer((IGenericDeserializer)CSD_SizeF.Instance);
			ser.RegisterCustomDeserializer((ITreeDeserializer)CSD_SizeF.Instance);
			ser.RegisterCustomDeserializer((IGenericDeserializer)CSD_Type.Instance);

			// Default is assigned only after every registration, so readers of Default never see a
			// partly registered instance.
			Default = ser;
		}

		#region Serializer Data
		List<IGenericSerializer> genericSerializers = new List<IGenericSerializer>();
		List<IBinarySerializer> binarySerializers = new List<IBinarySerializer>();
		List<IXmlSerializer> xmlSerializers = new List<IXmlSerializer>();
		List<ITreeSerializer> treeSerializers = new List<ITreeSerializer>();
		List<IGenericDeserializer> genericDeserializers = new List<IGenericDeserializer>();
		List<IBinaryDeserializer> binaryDeserializers = new List<IBinaryDeserializer>();
		List<IXmlDeserializer> xmlDeserializers = new List<IXmlDeserializer>();
		List<ITreeDeserializer> treeDeserializers = new List<ITreeDeserializer>();

		Dictionary<Type, SerializationInfo> serializationInfo = new Dictionary<Type, SerializationInfo>();
		Dictionary<Type, DeserializationInfo> deserializationInfo = new Dictionary<Type, DeserializationInfo>();

		Dictionary<Type, List<StoredObject>> storedObjects = new Dictionary<Type, List<StoredObject>>();

		/// <summary>
		/// When set, the base is consulted after this serializer's own custom and generic handlers
		/// and before self-serialization. Null means no fallback.
		/// </summary>
		Serializer baseSerializer;
		#endregion

		#region Constructors

		/// <summary>Returns an instance of a serializer capable of serializing primitives, simple structs, and self-serializing objects</summary>
		public Serializer()
		{
			baseSerializer = null;
		}

		/// <summary>Creates an instance of a serializer based off another serializer for greater serialization support.</summary>
		/// <param name="baseSerializer">Serializer with serialization support to use as a base.</param>
		public Serializer(Serializer baseSerializer)
		{
			this.baseSerializer = baseSerializer;
		}

		#endregion

		#region Serialization and Deserialization methods

		#region Serialization Methods

		#region Generic

		/// <summary>Serializes an object of the specified type using generic serialization methods.</summary>
		/// <param name="stream">A SerialWriter handling the assembly and writing of serialized data.</param>
		/// <param name="obj">The object to be serialized.</param>
		public void GenericSerialize(SerialWriter stream, object obj)
		{
			stream.Write(this, obj);
		}
		/// <summary>Serializes an object of the specified type using generic serialization methods.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="stream">A SerialWriter handling the assembly and writing of serialized data.</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void GenericSerialize(SerialWriter stream, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			stream.Write(this, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}
		/// <summary>Serializes an object of the specified type using generic serialization methods.</summary>
		/// <param name="stream">A SerialWriter handling the assembly and writing of serialized data.</param>
		/// <param name="path">The path where the serialized data should be placed</param>
		/// <param name="obj">The object to be serialized.</param>
		public void GenericSerialize(SerialWriter stream, string path, object obj)
		{
			stream.Write(this, path, obj);
		}
		/// <summary>Serializes an object of the specified type using generic serialization methods.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="stream">A SerialWriter handling the assembly and writing of serialized data.</param>
		/// <param name="path">The path where the serialized data should be placed</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void GenericSerialize(SerialWriter stream, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			stream.Write(this, path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		/// <summary>Serializes an object and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized and dumped.</param>
		/// <param name="stream">A SerialWriter handling the assembly and writing of serialized data.</param>
		public void GenericDump(object obj, SerialWriter stream)
		{
			stream.Dump(this, obj);
		}
		/// <summary>Serializes an object and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized and dumped.</param>
		/// <param name="stream">A SerialWriter handling the assembly and writing of serialized data.</param>
		/// <param name="path">The path where the serialized data should be placed</param>
		public void GenericDump(object obj, SerialWriter stream, string path)
		{
			stream.Dump(this, obj, path);
		}

		#endregion

		#region Binary Methods

		/// <summary>Checks to see if the serializer has methods to handle the serialization of the specified type to a binary stream.</summary>
		/// <param name="type">The type of the object that the serializer should check for serialization support.</param>
		/// <returns>True if an object of the passed type can be binary serialized by the serializer.</returns>
		public bool CanBinarySerialize(Type type)
		{
			// Support is reported if any dispatch branch could handle the type, including the base
			// serializer. The skip flags are not considered here.
			SerializationInfo si = getSerializationInfo(type);
			return
				si.BinarySerializer != null ||
				si.GenericSerializer != null ||
				(baseSerializer != null && baseSerializer.CanBinarySerialize(type)) ||
				si.IsSelfBinarySerializable ||
				si.IsSelfGenericSerializable ||
				si.CanBinarySerialize;
		}
		bool IBinarySerializer.CanSerialize(Serializer s, Type type)
		{
			return CanBinarySerialize(type);
		}

		/// <summary>Serializes an object of the specified type using binary serialization methods.</summary>
		/// <param name="stream">A binary writer containing the stream where the serialized data should be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		public void BinarySerialize(BinaryWriter stream, object obj)
		{
			BinarySerialize(stream, obj, false, false, null);
		}
		void IBinarySerializer.Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker)
		{
			BinarySerialize(stream, obj, false, false, progressTracker);
		}
		/// <summary>Serializes an object of the specified type using binary serialization methods.</summary>
		/// <param name="stream">A binary writer containing the stream where the serialized data should be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void BinarySerialize(BinaryWriter stream, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			binarySerialize(this, stream, obj, skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}

		/// <summary>Serializes an object of the specified type using binary serialization methods to a byte array.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <returns>A byte array containing the serialized data.</returns>
		public byte[] BinarySerialize(object obj)
		{
			return BinarySerialize(obj, false, false, null);
		}
		/// <summary>Serializes an object of the specified type using binary serialization methods to a byte array.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>A byte array containing the serialized data.</returns>
		public byte[] BinarySerialize(object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			// The stream is not disposed. The bytes come from ToArray, which copies everything
			// written regardless of position.
			MemoryStream stream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(stream);
			BinarySerialize(binaryWriter, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
			return stream.ToArray();
		}

		/// <summary>Serializes an object of the specified type using binary serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="stream">A binary writer where the serialized output will be written.</param>
		public void BinaryDump(object obj, BinaryWriter stream)
		{
			BinaryDump(obj, stream, null);
		}
		/// <summary>Serializes an object of the specified type using binary serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="stream">A binary writer where the serialized output will be written.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void BinaryDump(object obj, BinaryWriter stream, ProgressTracker progressTracker)
		{
			// Dump always uses attribute-driven members, bypassing all handlers and
			// self-serialization. It works even for types without an Auto attribute, as long as
			// members are marked.
			binaryDump(this, obj, getSerializationInfo(obj.GetType()), stream, progressTracker);
		}

		#endregion

		#region Xml Methods

		/// <summary>Checks to see if the serializer has methods to handle the serialization of the specified type to xml.</summary>
		/// <param name="type">The type of the object that the serializer should check for serialization support.</param>
		/// <returns>True if an object of the passed type can be serialized to xml nodes by the serializer.</returns>
		public bool CanXmlSerialize(Type type)
		{
			SerializationInfo si = getSerializationInfo(type);
			return
				si.XmlSerializer != null ||
				si.GenericSerializer != null ||
				(baseSerializer != null && baseSerializer.CanXmlSerialize(type)) ||
				si.IsSelfXmlSerializable ||
				si.IsSelfGenericSerializable ||
				si.CanXmlSerialize;
		}
		bool IXmlSerializer.CanSerialize(Serializer s, Type type)
		{
			return CanXmlSerialize(type);
		}

		/// <summary>Serializes an object of the specified type using xml serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		public void XmlSerialize(XmlNode node, object obj)
		{
			XmlSerialize(node, obj, false, false, null);
		}
		void IXmlSerializer.Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker)
		{
			XmlSerialize(node, obj, false, false, progressTracker);
		}
		/// <summary>Serializes an object of the specified type using xml serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void XmlSerialize(XmlNode node, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			xmlSerialize(this, node, obj, skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}

		/// <summary>Serializes an object of the specified type using xml serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="xpath">The path in the node where the serialized data should be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		public void XmlSerialize(XmlNode node, string xpath, object obj)
		{
			XmlSerialize(node, xpath, obj, false, false, null);
		}
		/// <summary>Serializes an object of the specified type using xml serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="xpath">The path in the node where the serialized data should be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void XmlSerialize(XmlNode node, string xpath, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			// findWritableNode creates any missing elements on the path before writing, so
			// serialization never fails on an absent path.
			XmlSerialize(findWritableNode(node, xpath), obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
		}

		/// <summary>Serializes an object of the specified type using xml serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="node">The node where the serialized output will be written.</param>
		public void XmlDump(object obj, XmlNode node)
		{
			XmlDump(obj, node, "");
		}
		/// <summary>Serializes an object of the specified type using xml serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="node">The node where the serialized output will be written.</param>
		/// <param name="xpath">The path in the node where the serialized data should be placed.</param>
		public void XmlDump(object obj, XmlNode node, string xpath)
		{
			XmlDump(obj, node, xpath, null);
		}
		/// <summary>Serializes an object of the specified type using xml serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="node">The node where the serialized output will be written.</param>
		/// <param name="xpath">The path in the node where the serialized data should be placed.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void XmlDump(object obj, XmlNode node, string xpath, ProgressTracker progressTracker)
		{
			xmlDump(this, obj, getSerializationInfo(obj.GetType()), node, xpath, progressTracker);
		}

		#endregion

		#region Tree Methods

		/// <summary>Checks to see if the serializer has methods to handle the serialization of the specified type to a tree data storage.</summary>
		/// <param name="type">The type of the object that the serializer should check for serialization support.</param>
		/// <returns>True if an object of the passed type can be serialized to a tree node by the serializer.</returns>
		public bool CanTreeSerialize(Type type)
		{
			SerializationInfo si = getSerializationInfo(type);
			return
				si.TreeSerializer != null ||
				si.GenericSerializer != null ||
				(baseSerializer != null && baseSerializer.CanTreeSerialize(type)) ||
				si.IsSelfTreeSerializable ||
				si.IsSelfGenericSerializable ||
				si.CanTreeSerialize;
		}
		bool ITreeSerializer.CanSerialize(Serializer s, Type type)
		{
			return CanTreeSerialize(type);
		}

		/// <summary>Serializes an object of the specified type using tree serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		public void TreeSerialize(INode node, object obj)
		{
			TreeSerialize(node, obj, false, false, null);
		}
		void ITreeSerializer.Serialize(Serializer s, INode node, object obj, ProgressTracker progressTracker)
		{
			TreeSerialize(node, obj, false, false, progressTracker);
		}
		/// <summary>Serializes an object of the specified type using tree serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void TreeSerialize(INode node, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			treeSerialize(this, node, obj, skipCustomSerializer, skipSelfSerializer, progressTracker, 1);
		}

		/// <summary>Serializes an object of the specified type using tree serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="path">The path in the node where the serialized data should be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		public void TreeSerialize(INode node, string path, object obj)
		{
			TreeSerialize(node, path, obj, false, false, null);
		}
		/// <summary>Serializes an object of the specified type using tree serialization methods.</summary>
		/// <param name="node">The node where the serialized data will be placed.</param>
		/// <param name="path">The path in the node where the serialized data should be placed.</param>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="skipCustomSerializer">If true, will not use any custom serializers registered with the serializer, or custom serializers associated with the type via an attribute.</param>
		/// <param name="skipSelfSerializer">If true, will not use self-serialization methods implemented by the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void TreeSerialize(INode node, string path, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
		{
			try
			{
				// MakeAtPath creates the target path. If it throws, node is still the original
				// node, which the message below reports.
				node = node.MakeAtPath(path);
				TreeSerialize(node, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SerializeException("Serialization to path \"" + path + "\" relative to node at path \"" + node.FullPath + "\" failed.", e);
			}
		}

		/// <summary>Serializes an object of the specified type using tree serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="node">The node where the serialized output will be written.</param>
		public void TreeDump(object obj, INode node)
		{
			TreeDump(obj, node, "");
		}
		/// <summary>Serializes an object of the specified type using tree serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="node">The node where the serialized output will be written.</param>
		/// <param name="path">The path in the node where the serialized data should be placed.</param>
		public void TreeDump(object obj, INode node, string path)
		{
			TreeDump(obj, node, path, null);
		}
		/// <summary>Serializes an object of the specified type using tree serialization methods and then dumps it to a stream in a human readable format.</summary>
		/// <param name="obj">The object to be serialized.</param>
		/// <param name="node">The node where the serialized output will be written.</param>
		/// <param name="path">The path in the node where the serialized data should be placed.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		public void TreeDump(object obj, INode node, string path, ProgressTracker progressTracker)
		{
			treeDump(this, obj, getSerializationInfo(obj.GetType()), node, path, progressTracker);
		}
		
		#endregion

		#endregion

		#region Deserialization Methods

		#region Generic

		/// <summary>Deserializes an object of the specified type using generic deserialization methods.</summary>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="type">The type of object to be returned from the generic deserialization.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object GenericDeserialize(SerialReader stream, Type type)
		{
			return stream.Read(this, type);
		}
		/// <summary>Deserializes an object of the specified type using generic deserialization methods.</summary>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="type">The type of object to be returned from the generic deserialization.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object GenericDeserialize(SerialReader stream, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return stream.Read(this, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type using generic deserialization methods.</summary>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T GenericDeserialize<T>(SerialReader stream, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)GenericDeserialize(stream, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type using generic deserialization methods.</summary>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="path">The path where the serialized data should be read from</param>
		/// <param name="type">The type of the object to be returned from the generic deserialization.</param>
		/// <returns>The deserialized object of the specified typer.</returns>
		public object GenericDeserialize(SerialReader stream, string path, Type type)
		{
			return stream.Read(this, path, type);
		}
		/// <summary>Deserializes an object of the specified type using generic deserialization methods.</summary>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="path">The path where the serialized data should be read from</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T GenericDeserialize<T>(SerialReader stream, string path)
		{
			return (T)GenericDeserialize(stream, path, typeof(T));
		}
		/// <summary>Deserializes an object of the specified type using generic deserialization methods.</summary>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="path">The path where the serialized data should be read from</param>
		/// <param name="type">The type of the object to be returned from the generic deserialization.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified typer.</returns>
		public object GenericDeserialize(SerialReader stream, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return stream.Read(this, path, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type using generic deserialization methods.</summary>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="path">The path where the serialized data should be read from</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T GenericDeserialize<T>(SerialReader stream, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)GenericDeserialize(stream, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="stream">A SerialReader handling the assembly and reading of serialized data.</param>
		/// <param name="path">The path where the serialized data should be read from</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T GenericFill<T>(T target, SerialReader stream, string path, bool forceNoOption)
		{
			return stream.Fill<T>(this, target, path, forceNoOption);
		}
		/// <summary>Fills an already created object with deserialized data read from the stream itself.</summary>
		public T GenericFill<T>(T target, SerialReader stream)
		{
			return GenericFill(target, stream, "", false);
		}
		/// <summary>Fills an already created object with deserialized data read from the path in the stream.</summary>
		public T GenericFill<T>(T target, SerialReader stream, string path)
		{
			return GenericFill(target, stream, path, false);
		}
		/// <summary>Deserializes an object of the specified type from the stream itself.</summary>
		public T GenericDeserialize<T>(SerialReader stream)
		{
			return (T)GenericDeserialize(stream, typeof(T));
		}

		#endregion

		#region Binary

		/// <summary>Checks to see if the serializer has methods to handle the deserialization of an object of the specified type from a binary stream.</summary>
		/// <param name="type">The type of the object that the serializer should check for deserialization support.</param>
		/// <returns>True if an object of the passed type can be can be deserialized from a binary stream by the serializer.</returns>
		public bool CanBinaryDeserialize(Type type)
		{
			DeserializationInfo di = getDeserializationInfo(type);
			return
				di.BinaryDeserializer != null ||
				di.GenericDeserializer != null ||
				(baseSerializer != null && baseSerializer.CanBinaryDeserialize(type)) ||
				di.DeserializeAsType != null ||
				di.BinaryConstructor != null ||
				di.GenericConstructor != null ||
				di.CanBinaryDeserialize;
		}
		bool IBinaryDeserializer.CanDeserialize(Serializer s, Type type)
		{
			return CanBinaryDeserialize(type);
		}

		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="stream">A binary reader used to read the input stream.</param>
		/// <param name="type">The type of object to deserialize from the stream.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object BinaryDeserialize(BinaryReader stream, Type type)
		{
			return BinaryDeserialize(stream, type, false, false, null);
		}
		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="stream">A binary reader used to read the input stream.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T BinaryDeserialize<T>(BinaryReader stream)
		{
			return (T)BinaryDeserialize(stream, typeof(T));
		}
		object IBinaryDeserializer.Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
		{
			return BinaryDeserialize(stream, type, false, false, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="stream">A binary reader used to read the input stream.</param>
		/// <param name="type">The type of object to deserialize from the stream.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object BinaryDeserialize(BinaryReader stream, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			return binaryDeserialize(this, stream, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker, 1);
		}
		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="stream">A binary reader used to read the input stream.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T BinaryDeserialize<T>(BinaryReader stream, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			return (T)BinaryDeserialize(stream, typeof(T), skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}

		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="bytes">The byte array containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the stream.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object BinaryDeserialize(byte[] bytes, Type type)
		{
			return BinaryDeserialize(bytes, type, false, false, null);
		}
		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="bytes">The byte array containing the serialized data.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T BinaryDeserialize<T>(byte[] bytes)
		{
			return (T)BinaryDeserialize(bytes, typeof(T));
		}
		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="bytes">The byte array containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the stream.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object BinaryDeserialize(byte[] bytes, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			MemoryStream stream = new MemoryStream(bytes);
			BinaryReader binaryReader = new BinaryReader(stream);
			return BinaryDeserialize(binaryReader, type, skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type from a binary stream using binary deserialization methods.</summary>
		/// <param name="bytes">The byte array containing the serialized data.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T BinaryDeserialize<T>(byte[] bytes, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker progressTracker)
		{
			return (T)BinaryDeserialize(bytes, typeof(T), skipCustomDeserializer, skipSelfDeserializer, progressTracker);
		}

		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="stream">A binary reader used to read the input stream.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T BinaryFill<T>(T target, BinaryReader stream)
		{
			return BinaryFill<T>(target, stream, null);
		}
		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="stream">A binary reader used to read the input stream.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T BinaryFill<T>(T target, BinaryReader stream, ProgressTracker progressTracker)
		{
			// Fill uses the runtime type of target, not T, and always takes the attribute-driven
			// path, ignoring handlers and self-deserializing constructors.
			return (T)binaryFill(this, target, getDeserializationInfo(target.GetType()), stream, progressTracker);
		}

		#endregion

		#region Xml

		/// <summary>Checks to see if the serializer has methods to handle the deserialization of an object of the specified type from an xml node.</summary>
		/// <param name="type">The type of the object that the serializer should check for deserialization support.</param>
		/// <returns>True if an object of the passed type can be can be deserialized an xml node by the serializer.</returns>
		public bool CanXmlDeserialize(Type type)
		{
			DeserializationInfo di = getDeserializationInfo(type);
			return
				di.XmlDeserializer != null ||
				di.GenericDeserializer != null ||
				(baseSerializer != null && baseSerializer.CanXmlDeserialize(type)) ||
				di.DeserializeAsType != null ||
				di.XmlConstructor != null ||
				di.GenericConstructor != null ||
				di.CanXmlDeserialize;
		}
		bool IXmlDeserializer.CanDeserialize(Serializer s, Type type)
		{
			return CanXmlDeserialize(type);
		}

		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object XmlDeserialize(XmlNode node, Type type)
		{
			return XmlDeserialize(node, type, false, false, false, null);
		}
		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T XmlDeserialize<T>(XmlNode node)
		{
			return (T)XmlDeserialize(node, typeof(T));
		}
		object IXmlDeserializer.Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
		{
			return XmlDeserialize(node, type, false, false, false, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object XmlDeserialize(XmlNode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return xmlDeserialize(this, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker, 1);
		}
		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T XmlDeserialize<T>(XmlNode node, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)XmlDeserialize(node, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		
		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <param name="xpath">The path to the node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object XmlDeserialize(XmlNode node, string xpath, Type type)
		{
			return XmlDeserialize(node, xpath, type, false, false, false, null);
		}
		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <param name="xpath">The path to the node containing the serialized data.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T XmlDeserialize<T>(XmlNode node, string xpath)
		{
			return (T)XmlDeserialize(node, xpath, typeof(T));
		}
		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <param name="xpath">The path to the node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object XmlDeserialize(XmlNode node, string xpath, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			// Unlike the serialize counterpart, a missing path throws DeserializeException instead
			// of creating nodes.
			return XmlDeserialize(getNodeAtPath(node, xpath), type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type from an xml node using xml deserialization methods.</summary>
		/// <param name="node">The xml node containing the serialized data.</param>
		/// <param name="xpath">The path to the node containing the serialized data.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T XmlDeserialize<T>(XmlNode node, string xpath, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)XmlDeserialize(node, xpath, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="node">The node containing the serialized data.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T XmlFill<T>(T target, XmlNode node, bool forceNoOption)
		{
			return XmlFill(target, node, "", forceNoOption);
		}
		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="node">The node containing the serialized data.</param>
		/// <param name="xpath">The path to the node containing the serialized data.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T XmlFill<T>(T target, XmlNode node, string xpath, bool forceNoOption)
		{
			return XmlFill(target, node, xpath, forceNoOption, null);
		}
		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="node">The node containing the serialized data.</param>
		/// <param name="xpath">The path to the node containing the serialized data.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T XmlFill<T>(T target, XmlNode node, string xpath, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)xmlFill(this, target, getDeserializationInfo(target.GetType()), node, xpath, forceNoOption, progressTracker);
		}

		#endregion

		#region Tree

		/// <summary>Checks to see if the serializer has methods to handle the deserialization of an object of the specified type from a tree node.</summary>
		/// <param name="type">The type of the object that the serializer should check for deserialization support.</param>
		/// <returns>True if an object of the passed type can be can be deserialized a tree node by the serializer.</returns>
		public bool CanTreeDeserialize(Type type)
		{
			DeserializationInfo di = getDeserializationInfo(type);
			return
				di.TreeDeserializer != null ||
				di.GenericDeserializer != null ||
				(baseSerializer != null && baseSerializer.CanTreeDeserialize(type)) ||
				di.DeserializeAsType != null ||
				di.TreeConstructor != null ||
				di.GenericConstructor != null ||
				di.CanTreeDeserialize;
		}
		bool ITreeDeserializer.CanDeserialize(Serializer s, Type type)
		{
			return CanTreeDeserialize(type);
		}

		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object TreeDeserialize(INode node, Type type)
		{
			return TreeDeserialize(node, type, false, false, false, null);
		}
		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T TreeDeserialize<T>(INode node)
		{
			return (T)TreeDeserialize(node, typeof(T));
		}
		object ITreeDeserializer.Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
		{
			return TreeDeserialize(node, type, false, false, false, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object TreeDeserialize(INode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return treeDeserialize(this, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker, 1);
		}
		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T TreeDeserialize<T>(INode node, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)TreeDeserialize(node, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		
		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <param name="path">The path to the node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object TreeDeserialize(INode node, string path, Type type)
		{
			return TreeDeserialize(node, path, type, false, false, false, null);
		}
		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <param name="path">The path to the node containing the serialized data.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T TreeDeserialize<T>(INode node, string path)
		{
			return (T)TreeDeserialize(node, path, typeof(T));
		}
		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <param name="path">The path to the node containing the serialized data.</param>
		/// <param name="type">The type of object to deserialize from the node.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public object TreeDeserialize(INode node, string path, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			// The path must already exist; nothing is created while reading.
			return TreeDeserialize(getNodeAtPath(node, path, true), type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}
		/// <summary>Deserializes an object of the specified type from an tree node using tree deserialization methods.</summary>
		/// <param name="node">The tree node containing the serialized data.</param>
		/// <param name="path">The path to the node containing the serialized data.</param>
		/// <param name="skipCustomDeserializer">If true, will not use custom deserializers registered with the serializer, or registered to the type.</param>
		/// <param name="skipSelfDeserializer">If true, will not use constructors that allow the object to handle its own deserialization.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T TreeDeserialize<T>(INode node, string path, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)TreeDeserialize(node, path, typeof(T), skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
		}

		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="node">The node containing the serialized data.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T TreeFill<T>(T target, INode node, bool forceNoOption)
		{
			return TreeFill(target, node, "", forceNoOption);
		}
		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="node">The node containing the serialized data.</param>
		/// <param name="path">The path to the node containing the serialized data.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T TreeFill<T>(T target, INode node, string path, bool forceNoOption)
		{
			return TreeFill(target, node, path, forceNoOption, null);
		}
		/// <summary>Fills an already created object with deserialized data.</summary>
		/// <param name="target">The object to fill with deserialized data.</param>
		/// <param name="node">The node containing the serialized data.</param>
		/// <param name="path">The path to the node containing the serialized data.</param>
		/// <param name="forceNoOption">If true, ignores any settings to skip any optional fields in the object.</param>
		/// <param name="progressTracker">Optional progress tracker to update with completions.</param>
		/// <returns>The deserialized object of the specified type.</returns>
		public T TreeFill<T>(T target, INode node, string path, bool forceNoOption, ProgressTracker progressTracker)
		{
			return (T)treeFill(this, target, getDeserializationInfo(target.GetType()), node, path, forceNoOption, progressTracker);
		}

		#endregion

		#endregion

		#endregion

		#region Custom Serializer/Deserializer Registration

		/// <summary>Registers the serializer with a custom serializer that can handle generic serialization for additional objects</summary>
		/// <param name="s">The generic serializer to add support for.</param>
		public void RegisterCustomSerializer(IGenericSerializer s)
		{
			// Only types already cached are patched, and only where no generic handler is set. A
			// type cached earlier with another handler keeps it.
			genericSerializers.Add(s);

			//Update the serializationInfo
			SerializationInfo si;
			foreach (Type t in serializationInfo.Keys)
			{
				si = serializationInfo[t];
				if (si.GenericSerializer == null && s.CanSerialize(this, t))
					si.GenericSerializer = s;
			}
		}

		/// <summary>Registers the serializer with a custom serializer that can handle binary serialization for additional objects</summary>
		/// <param name="s">The binary serializer to add support for.</param>
		public void RegisterCustomSerializer(IBinarySerializer s)
		{
			binarySerializers.Add(s);

			//Update the serializationInfo
			SerializationInfo si;
			foreach (Type t in serializationInfo.Keys)
			{
				si = serializationInfo[t];
				if (si.BinarySerializer == null && s.CanSerialize(this, t))
					si.BinarySerializer = s;
			}
		}

		/// <summary>Registers the serializer with a custom serializer that can handle xml serialization for additional objects</summary>
		/// <param name="s">The xml serializer to add support for.</param>
		public void RegisterCustomSerializer(IXmlSerializer s)
		{
			xmlSerializers.Add(s);

			//Update the serializationInfo
			SerializationInfo si;
			foreach (Type t in serializationInfo.Keys)
			{
				si = serializationInfo[t];
				if (si.XmlSerializer == null && s.CanSerialize(this, t))
					si.XmlSerializer = s;
			}
		}

		/// <summary>Registers the serializer with a custom serializer that can handle tree serialization for additional objects</summary>
		/// <param name="s">The tree serializer to add support for.</param>
		public void RegisterCustomSerializer(ITreeSerializer s)
		{
			treeSerializers.Add(s);

			//Update the serializationInfo
			SerializationInfo si;
			foreach (Type t in serializationInfo.Keys)
			{
				si = serializationInfo[t];
				if (si.TreeSerializer == null && s.CanSerialize(this, t))
					si.TreeSerializer = s;
			}
		}

		/// <summary>Registers the serializer with a custom serializer that can handle binary, xml, and tree serialization for additional objects</summary>
		/// <param name="s">The serializer to add support for.</param>
		public void RegisterCustomSerializer(ISerializer s)
		{
			// The cast picks each single-format overload, so the object joins the binary, xml and
			// tree lists in that order.
			this.RegisterCustomSerializer((IBinarySerializer)s);
			this.RegisterCustomSerializer((IXmlSerializer)s);
			this.RegisterCustomSerializer((ITreeSerializer)s);
		}

		/// <summary>Registers the serializer with a custom serializer that can handle generic serialization as well as binary, xml, and tree serialization for additional objects</summary>
		/// <param name="s">The serializer to add support for.</param>
		public void RegisterCustomSerializer(ISerializerEx s)
		{
			// The object joins all three format lists first, then the generic list.
			this.RegisterCustomSerializer((ISerializer)s);
			this.RegisterCustomSerializer((IGenericSerializer)s);
		}

		/// <summary>Registers the serializer with a custom deserializer that can handle generic deserialization for additional objects</summary>
		/// <param name="d">The generic deserializer to add support for.</param>
		public void RegisterCustomDeserializer(IGenericDeserializer d)
		{
			genericDeserializers.Add(d);

			//Update the deserializationInfo
			DeserializationInfo di;
			foreach (Type t in deserializationInfo.Keys)
			{
				di = deserializationInfo[t];
				if (di.GenericDeserializer == null && d.CanDeserialize(this, t))
					di.GenericDeserializer = d;
			}
		}

		/// <summary>Registers the serializer with a custom deserializer that can handle binary deserialization for additional objects</summary>
		/// <param name="d">The binary deserializer to add support for.</param>
		public void RegisterCustomDeserializer(IBinaryDeserializer d)
		{
			binaryDeserializers.Add(d);

			//Update the deserializationInfo
			DeserializationInfo di;
			foreach (Type t in deserializationInfo.Keys)
			{
				di = deserializationInfo[t];
				if (di.BinaryDeserializer == null && d.CanDeserialize(this, t))
					di.BinaryDeserializer = d;
			}
		}

		/// <summary>Registers the serializer with a custom deserializer that can handle xml deserialization for additional objects</summary>
		/// <param name="d">The xml deserializer to add support for.</param>
		public void RegisterCustomDeserializer(IXmlDeserializer d)
		{
			xmlDeserializers.Add(d);

			//Update the deserializationInfo
			DeserializationInfo di;
			foreach (Type t in deserializationInfo.Keys)
			{
				di = deserializationInfo[t];
				if (di.XmlDeserializer == null && d.CanDeserialize(this, t))
					di.XmlDeserializer = d;
			}
		}

		/// <summary>Registers the serializer with a custom deserializer that can handle tree deserialization for additional objects</summary>
		/// <param name="d">The tree deserializer to add support for.</param>
		public void RegisterCustomDeserializer(ITreeDeserializer d)
		{
			treeDeserializers.Add(d);

			//Update the deserializationInfo
			DeserializationInfo di;
			foreach (Type t in deserializationInfo.Keys)
			{
				di = deserializationInfo[t];
				if (di.TreeDeserializer == null && d.CanDeserialize(this, t))
					di.TreeDeserializer = d;
			}
		}

		/// <summary>Registers the serializer with a custom deserializer that can handle binary, xml, and tree deserialization for additional objects</summary>
		/// <param name="s">The deserializer to add support for.</param>
		public void RegisterCustomDeserializer(IDeserializer s)
		{
			// The same registration pattern applies as for serializers: each cast selects one
			// format-specific overload.
			this.RegisterCustomDeserializer((IBinaryDeserializer)s);
			this.RegisterCustomDeserializer((IXmlDeserializer)s);
			this.RegisterCustomDeserializer((ITreeDeserializer)s);
		}

		/// <summary>Registers the serializer with a custom deserializer that can handle generic deserialization as well as binary, xml, and tree deserialization for additional objects</summary>
		/// <param name="s">The deserializer to add support for.</param>
		public void RegisterCustomDeserializer(IDeserializerEx s)
		{
			this.RegisterCustomDeserializer((IDeserializer)s);
			this.RegisterCustomDeserializer((IGenericDeserializer)s);
		}

		#endregion

		#region Serialize/Deserialize Implementations

		/// <summary>
		/// The skip flags apply only to this object. Every nested member call in binaryDump passes
		/// false, so members always use their normal handlers.
		/// </summary>
		private void binarySerialize(Serializer s, BinaryWriter stream, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker pt, int weight)
		{
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);
				SerializationInfo si = getSerializationInfo(obj.GetType());
				// Handler order is user-registered format serializer, then generic serializer,
				// then base serializer, then the object's own format routine, then its own generic
				// routine, then attribute-driven field dumping. The first match wins. Reordering
				// these branches changes the output format for any type that qualifies for more
				// than one.
				if (si.BinarySerializer != null && !skipCustomSerializer) //User made serializers are dominant
					si.BinarySerializer.Serialize(s, stream, obj, pt);
				else if (si.GenericSerializer != null && !skipCustomSerializer) //Generic serializers are second only to user made serializers
					si.GenericSerializer.Serialize(s, new BinarySerialWriter(stream), obj, pt);
				else if (baseSerializer != null) //Base serializers come next
					baseSerializer.binarySerialize(s, stream, obj, skipCustomSerializer, skipSelfSerializer, null, 0);
				else if (si.IsSelfBinarySerializable && !skipSelfSerializer) //Self binary serialization is next
					((IBinarySerializable)obj).Serialize(s, stream, pt);
				else if (si.IsSelfGenericSerializable && !skipSelfSerializer) //Self generic serialization if next
					((IGenericSerializable)obj).Serialize(s, new BinarySerialWriter(stream), pt);
				else if (si.CanBinarySerialize) //Finally, use self-serialization
					binaryDump(s, obj, si, stream, pt);
				else
					throw new SerializeException("Serialization of objects of type " + obj.GetType().FullName + " to binary streams is not supported.");
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SerializeException("Serialization to binary stream failed.", e);
			}
			finally
			{
				// This runs on failure too, so the ratio stack pushed above is always popped.
				// Without it, a failure would leave the tracker one level deep and later progress
				// would be scaled wrongly.
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}

		/// <summary>
		/// Fields are written first, then properties, each in the order reflection returned them
		/// when the info was cached. binaryFill reads in the same order. Binary data carries no
		/// names, so the two sides must see the same member lists in the same order.
		/// </summary>
		private void binaryDump(Serializer s, object obj, SerializationInfo si, BinaryWriter stream, ProgressTracker pt)
		{
			// One step per member. For example, 2 fields and 1 property push a ratio of 3, and
			// each member then adds one Increment here on top of its own nested progress.
			if (pt != null)
				pt.PushRatio(si.BinarySerialFields.Length + si.BinarySerialProperties.Length);
			foreach (FieldSerializationInfo fsi in si.BinarySerialFields)
			{
				s.binarySerialize(s, stream, fsi.Field.GetValue(obj), false, false, pt, fsi.Weight);
				if (pt != null)
					pt.Increment();
			}
			foreach (PropertySerializationInfo psi in si.BinarySerialProperties)
			{
				// An unreadable property writes nothing but still counts as a progress step. The
				// matching read side must expect nothing for it either.
				if (psi.Property.CanRead)
					s.binarySerialize(s, stream, psi.Property.GetValue(obj, null), false, false, pt, psi.Weight);
				if (pt != null)
					pt.Increment();
			}
			if (pt != null)
				pt.PopRatio();
		}

		private void xmlSerialize(Serializer s, XmlNode node, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker pt, int weight)
		{
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);
				SerializationInfo si = getSerializationInfo(obj.GetType());
				if (si.XmlSerializer != null && !skipCustomSerializer) //User made serializers are dominant
					si.XmlSerializer.Serialize(s, node, obj, pt);
				else if (si.GenericSerializer != null && !skipCustomSerializer) //Generic serializers are second only to user made serializers
					si.GenericSerializer.Serialize(s, new XmlSerialWriter(node), obj, pt);
				else if (baseSerializer != null) //Base serializers come next
					baseSerializer.xmlSerialize(s, node, obj, skipCustomSerializer, skipSelfSerializer, null, 0);
				else if (si.IsSelfXmlSerializable && !skipSelfSerializer) //Self xml serialization is next
					((IXmlSerializable)obj).Serialize(s, node, pt);
				else if (si.IsSelfGenericSerializable && !skipSelfSerializer) //Generic serialization if next
					((IGenericSerializable)obj).Serialize(s, new XmlSerialWriter(node), pt);
				else if (si.CanXmlSerialize) //Finally, use self-serialization
					xmlDump(s, obj, si, node, "", pt);
				else
					throw new SerializeException("Serialization of objects of type " + obj.GetType().FullName + " to xml nodes is not supported.");
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SerializeException("Serialization to xml node \"" + node.Name + "\" failed.", e);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}

		private void xmlDump(Serializer s, object obj, SerializationInfo si, XmlNode node, string xpath, ProgressTracker pt)
		{
			if (pt != null)
				pt.PushRatio(si.XmlSerialFields.Length + si.XmlSerialProperties.Length);
			// Missing elements on the path are created, and each member's alias child is created
			// as needed below it.
			node = findWritableNode(node, xpath);
			foreach (FieldSerializationInfo fsi in si.XmlSerialFields)
			{
				s.xmlSerialize(s, findWritableNode(node, fsi.Alias), fsi.Field.GetValue(obj), false, false, pt, fsi.Weight);
				if (pt != null)
					pt.Increment();
			}
			foreach (PropertySerializationInfo psi in si.XmlSerialProperties)
			{
				if (psi.Property.CanRead)
					s.xmlSerialize(s, findWritableNode(node, psi.Alias), psi.Property.GetValue(obj, null), false, false, pt, psi.Weight);
				if (pt != null)
					pt.Increment();
			}
			if (pt != null)
				pt.PopRatio();
		}

		private void treeSerialize(Serializer s, INode node, object obj, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker pt, int weight)
		{
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);
				SerializationInfo si = getSerializationInfo(obj.GetType());
				if (si.TreeSerializer != null && !skipCustomSerializer) //User made serializers are dominant
					si.TreeSerializer.Serialize(s, node, obj, pt);
				else if (si.GenericSerializer != null && !skipCustomSerializer) //Generic serializers are second only to user made serializers
					si.GenericSerializer.Serialize(s, new TreeSerialWriter(node.FileRoot, node.FullPath), obj, pt);
				else if (baseSerializer != null) //Base serializers come next
					baseSerializer.treeSerialize(s, node, obj, skipCustomSerializer, skipSelfSerializer, null, 0);
				else if (si.IsSelfTreeSerializable && !skipSelfSerializer) //Self tree serialization is next
					((ITreeSerializable)obj).Serialize(s, node, pt);
				else if (si.IsSelfGenericSerializable && !skipSelfSerializer) //Generic serialization if next
					((IGenericSerializable)obj).Serialize(s, new TreeSerialWriter(node.FileRoot, node.FullPath), pt);
				else if (si.CanTreeSerialize) //Finally, use self-serialization
					treeDump(s, obj, si, node, "", pt);
				else
					throw new SerializeException("Serialization of objects of type " + obj.GetType().FullName + " to tree nodes is not supported.");
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SerializeException("Serialization to node at path \"" + node.FullPath + "\" failed.", e);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
		}

		private void treeDump(Serializer s, object obj, SerializationInfo si, INode node, string path, ProgressTracker pt)
		{
			try
			{
				if (pt != null)
					pt.PushRatio(si.TreeSerialFields.Length + si.TreeSerialProperties.Length);
				// MakeAtPath creates the dump target. An empty path is passed by treeSerialize to
				// write into the node itself.
				node = node.MakeAtPath(path);
				foreach (FieldSerializationInfo fsi in si.TreeSerialFields)
				{
					// A node without a parent is not re-found after each member. Whatever
					// MakeAtPath left in node is used as the base for the next alias.
					string nonVirtualNode = node.Parent != null ? node.Name : null;
					Parent nonVirtualParent = node.Parent;
					// Node.MakeAtPath may replace node through the ref argument. The parent and
					// name saved just above are used afterwards to re-find the real node, so the
					// next member's alias resolves against the same base.
					s.treeSerialize(s, Node.MakeAtPath(ref node, fsi.Alias), fsi.Field.GetValue(obj), false, false, pt, fsi.Weight);
					if (pt != null)
						pt.Increment();
					if (nonVirtualNode != null)
						node = nonVirtualParent[nonVirtualNode];
				}
				foreach (PropertySerializationInfo psi in si.TreeSerialProperties)
				{
					string nonVirtualNode = node.Parent != null ? node.Name : null;
					Parent nonVirtualParent = node.Parent;
					if (psi.Property.CanRead)
						s.treeSerialize(s, Node.MakeAtPath(ref node, psi.Alias), psi.Property.GetValue(obj, null), false, false, pt, psi.Weight);
					if (pt != null)
						pt.Increment();
					if (nonVirtualNode != null)
						node = nonVirtualParent[nonVirtualNode];
				}
			}
			catch (SerializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SerializeException("Serialization to path \"" + path + "\" relative to node at path \"" + node.FullPath + "\" failed.", e);
			}
			finally
			{
				// This only pops. The Increment for this object comes from the treeSerialize that
				// called treeDump, or from the per-member Increments in the public dump path.
				if (pt != null)
				{
					pt.PopRatio();
				}
			}
		}

		/// <summary>
		/// The skip flags affect only this object. Members filled by binaryFill are read with both
		/// flags false.
		/// </summary>
		private object binaryDeserialize(Serializer s, BinaryReader stream, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, ProgressTracker pt, int weight)
		{
			object ret;
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);
				DeserializationInfo di = getDeserializationInfo(type);
				if (di.BinaryDeserializer != null && !skipCustomDeserializer) //User made deserializers are dominant
					ret = di.BinaryDeserializer.Deserialize(s, stream, type, pt);
				else if (di.GenericDeserializer != null && !skipCustomDeserializer) //Generic deserializers are second only to user made deserializers
					ret = di.GenericDeserializer.Deserialize(s, new BinarySerialReader(stream), type, pt);
				else if (baseSerializer != null) //Base serializers come next
					ret = baseSerializer.binaryDeserialize(s, stream, type, skipCustomDeserializer, skipSelfDeserializer, null, 0);
				else if (di.DeserializeAsType != null) //Types that use DeserializeAs come next
					ret = binaryDeserialize(s, stream, di.DeserializeAsType, false, false, null, 0);
				else if (di.BinaryConstructor != null && !skipSelfDeserializer) //Self binary deserialization is next
					ret = di.BinaryConstructor.Invoke(new object[]{s, stream, pt});
				else if (di.GenericConstructor != null && !skipSelfDeserializer) //Self generic deserialization is next
					ret = di.GenericConstructor.Invoke(new object[]{s, new BinarySerialReader(stream), pt});
				else if (di.CanBinaryDeserialize) //Auto Deserializables use self-deserialization next
				{
					// The binary path has no DeserializeOnce store. Every read builds a new
					// object, even for types marked to deserialize once.
					ret = FormatterServices.GetSafeUninitializedObject(type);
					ret = binaryFill(s, ret, di, stream, pt);
					if (di.ImplementsAutoDeserializable)
						((IAutoDeserializable)ret).AfterAutoDeserialize(s);
				}
				else
					throw new DeserializeException("Deserialization of objects of type " + type.FullName + " from binary streams is not supported.");
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new DeserializeException("Deserialization from binary stream failed.", e);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
			return ret;
		}

		/// <summary>
		/// This is the read mirror of binaryDump: fields, then properties, in cached reflection
		/// order. Changing either side's order or membership breaks every existing binary stream.
		/// </summary>
		private object binaryFill(Serializer s, object target, DeserializationInfo di, BinaryReader stream, ProgressTracker pt)
		{
			if (pt != null)
				pt.PushRatio(di.BinarySerialFields.Length + di.BinarySerialProperties.Length);
			foreach (FieldDeserializationInfo fdi in di.BinarySerialFields)
			{
				fdi.Field.SetValue(target, s.binaryDeserialize(s, stream, fdi.Field.FieldType, false, false, pt, fdi.Weight));
				if (pt != null)
					pt.Increment();
			}
			foreach (PropertyDeserializationInfo pdi in di.BinarySerialProperties)
			{
				// An unwritable property reads nothing from the stream. This matches the writer
				// only where it also wrote nothing.
				if (pdi.Property.CanWrite)
					pdi.Property.SetValue(target, s.binaryDeserialize(s, stream, pdi.Property.PropertyType, false, false, pt, pdi.Weight), null);
				if (pt != null)
					pt.Increment();
			}
			if (pt != null)
				pt.PopRatio();
			return target;
		}

		private object xmlDeserialize(Serializer s, XmlNode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker pt, int weight)
		{
			object ret;
			bool needsFill = false;
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);
				DeserializationInfo di = getDeserializationInfo(type);
				// A stored instance is reused only on a plain deserialize. Skipping handlers or
				// forcing non-optional members could build a different object, so those calls
				// neither read nor write the store.
				if (di.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					// Lookup is by type and source node. Deserializing the same node again as the
					// same type returns the first instance instead of building a new one.
					object stored = StoredObject.GetStoredObject(storedObjects, type, node);
					if (stored != null)
						return stored;
				}

				if (di.XmlDeserializer != null && !skipCustomDeserializer) //User made deserializers are dominant
					ret = di.XmlDeserializer.Deserialize(s, node, type, pt);
				else if (di.GenericDeserializer != null && !skipCustomDeserializer) //Generic deserializers are second only to user made deserializers
					ret = di.GenericDeserializer.Deserialize(s, new XmlSerialReader(node), type, pt);
				else if (baseSerializer != null) //Base serializers come next
					return baseSerializer.xmlDeserialize(s, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, null, 0);
				else if (di.DeserializeAsType != null) //Types that use DeserializeAs come next
					ret = xmlDeserialize(s, node, di.DeserializeAsType, false, false, forceNoOption, null, 0);
				else if (di.XmlConstructor != null && !skipSelfDeserializer) //Self xml deserialization is next
					ret = di.XmlConstructor.Invoke(new object[] { s, node, pt });
				else if (di.GenericConstructor != null && !skipSelfDeserializer) //Self generic deserialization is next
					ret = di.GenericConstructor.Invoke(new object[] { s, new XmlSerialReader(node), pt });
				else if (di.CanXmlDeserialize) //Auto Deserializables use self-deserialization next
				{
					// The object is created without running any constructor, so field initializers
					// do not run either. A member absent from the data keeps the type's zero/null
					// default unless an optional default is given.
					ret = FormatterServices.GetSafeUninitializedObject(type);
					needsFill = true;
				}
				else
					throw new DeserializeException("Deserialization of objects of type " + type.FullName + " from xml nodes is not supported.");

				// The object is stored before it is filled. A member that refers back to this same
				// node while the fill is running then gets this instance instead of recursing
				// forever.
				if (di.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
					StoredObject.SaveStoredObject(storedObjects, ret, node);

				if (needsFill)
				{
					// The fill runs only after the store step, for the ordering reason above.
					// Handler- and constructor-built objects are complete when returned, so they
					// skip this.
					ret = xmlFill(s, ret, di, node, "", forceNoOption, pt);
					if (di.ImplementsAutoDeserializable)
						((IAutoDeserializable)ret).AfterAutoDeserialize(this);
				}
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new DeserializeException("Deserialization from node \"" + node.Name + "\" failed.", e);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
			return ret;
		}

		/// <summary>
		/// Members are read as direct children named by alias. Nested calls always pass
		/// forceNoOption false, so the flag only governs this object's own members.
		/// </summary>
		private object xmlFill(Serializer s, object target, DeserializationInfo di, XmlNode node, string xpath, bool forceNoOption, ProgressTracker pt)
		{
			if (pt != null)
				pt.PushRatio(di.XmlSerialFields.Length + di.XmlSerialProperties.Length);
			// An empty xpath means the given node itself; otherwise SelectSingleNode is used, and
			// a non-matching path leaves node null.
			node = xpath == "" ? node : node.SelectSingleNode(xpath);
			foreach (FieldDeserializationInfo fdi in di.XmlSerialFields)
			{
				XmlNode n = node.SelectSingleNode(fdi.Alias);
				// A present node always wins over an optional default, even for optional members.
				if (n != null)
					fdi.Field.SetValue(target, s.xmlDeserialize(s, getNodeAtPath(node, fdi.Alias), fdi.Field.FieldType, false, false, false, pt, fdi.Weight));
				else if (fdi.Optional && !forceNoOption)
				{
					OptionalAttribute oa = getAttribute(fdi.Field, typeof(OptionalAttribute)) as OptionalAttribute;
					// An optional member with no default is left untouched. On a fill that keeps
					// the target's current value; on an uninitialized object it keeps the type's
					// zero/null value.
					if (oa.HasDefaultValue)
						fdi.Field.SetValue(target, oa.DefaultValue);
				}
				else
					throw new DeserializeException("Unable to find node for non-optional field \"" + fdi.Alias + "\" in node \"" + node.Name + "\".");
				if (pt != null)
					pt.Increment();
			}
			foreach (PropertyDeserializationInfo pdi in di.XmlSerialProperties)
			{
				// Unwritable properties are skipped without looking for their node, so a missing
				// node for them never throws.
				if (pdi.Property.CanWrite)
				{
					XmlNode n = node.SelectSingleNode(pdi.Alias);
					if (n != null)
						pdi.Property.SetValue(target, s.xmlDeserialize(s, getNodeAtPath(node, pdi.Alias), pdi.Property.PropertyType, false, false, false, pt, pdi.Weight), null);
					else if (pdi.Optional && !forceNoOption)
					{
						OptionalAttribute oa = getAttribute(pdi.Property, typeof(OptionalAttribute)) as OptionalAttribute;
						if (oa.HasDefaultValue)
							pdi.Property.SetValue(target, oa.DefaultValue, null);
					}
					else
						throw new DeserializeException("Unable to find node for non-optional property \"" + pdi.Alias + "\" in node \"" + node.Name + "\".");
				}
				if (pt != null)
					pt.Increment();
			}
			if (pt != null)
				pt.PopRatio();
			return target;
		}

		private object treeDeserialize(Serializer s, INode node, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker pt, int weight)
		{
			object ret;
			bool needsFill = false;
			try
			{
				if (pt != null)
					pt.PushRatio(1, weight);
				DeserializationInfo di = getDeserializationInfo(type);
				// References are resolved to their final target before the store lookup. Every
				// path to one shared node then keys the store by the same node and yields one
				// instance.
				if (node is Reference)
				{
					node = ((Reference)node).FindFinalTarget();
				}
				if (di.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
				{
					object stored = StoredObject.GetStoredObject(storedObjects, type, node);
					if (stored != null)
						return stored;
				}

				// Dispatch follows the same order as the xml path; see the notes there on the base
				// serializer, DeserializeAs, store timing and uninitialized creation.
				if (di.TreeDeserializer != null && !skipCustomDeserializer) //User made deserializers are dominant
					ret = di.TreeDeserializer.Deserialize(s, node, type, pt);
				else if (di.GenericDeserializer != null && !skipCustomDeserializer) //Generic deserializers are second only to user made deserializers
					ret = di.GenericDeserializer.Deserialize(s, new TreeSerialReader(node), type, pt);
				else if (baseSerializer != null) //Base serializers come next
					return baseSerializer.treeDeserialize(s, node, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, null, 0);
				else if (di.DeserializeAsType != null) //Types that use DeserializeAs come next
					ret = treeDeserialize(s, node, di.DeserializeAsType, false, false, forceNoOption, null, 0);
				else if (di.TreeConstructor != null && !skipSelfDeserializer) //Self tree deserialization is next
					ret = di.TreeConstructor.Invoke(new object[]{s, node, pt});
				else if (di.GenericConstructor != null && !skipSelfDeserializer) //Self generic deserialization is next
					ret = di.GenericConstructor.Invoke(new object[]{s, new TreeSerialReader(node), pt});
				else if (di.CanTreeDeserialize) //Auto Deserializables use self-deserialization next
				{
					ret = FormatterServices.GetSafeUninitializedObject(type);
					needsFill = true;
				}
				else
					throw new DeserializeException("Deserialization of objects of type " + type.FullName + " from tree nodes is not supported.");

				// Saving before treeFill lets cyclic references inside the filled members resolve
				// to this partly built instance.
				if (di.Store && !skipCustomDeserializer && !skipSelfDeserializer && !forceNoOption)
					StoredObject.SaveStoredObject(storedObjects, ret, node);

				if (needsFill)
				{
					ret = treeFill(s, ret, di, node, "", forceNoOption, pt);
					if (di.ImplementsAutoDeserializable)
						((IAutoDeserializable)ret).AfterAutoDeserialize(s);
				}
			}
			catch (DeserializeException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new DeserializeException("Deserialization from node at path \"" + node.FullPath + "\" failed.", e);
			}
			finally
			{
				if (pt != null)
				{
					pt.Increment();
					pt.PopRatio();
				}
			}
			return ret;
		}

		private object treeFill(Serializer s, object target, DeserializationInfo di, INode node, string path, bool forceNoOption, ProgressTracker pt)
		{
			if (pt != null)
				pt.PushRatio(di.TreeSerialFields.Length + di.TreeSerialProperties.Length);
			// The tree version of the optional/default rules is the same as xmlFill. Existence is
			// checked with ValidatePath before resolving, so a missing member takes the optional
			// branch instead of throwing from getNodeAtPath.
			node = getNodeAtPath(node, path, true);
			foreach (FieldDeserializationInfo fdi in di.TreeSerialFields)
			{
				if (existsNodeAtPath(node, fdi.Alias))
					fdi.Field.SetValue(target, s.treeDeserialize(s, getNodeAtPath(node, fdi.Alias, true), fdi.Field.FieldType, false, false, false, pt, fdi.Weight));
				else if (fdi.Optional && !forceNoOption)
				{
					OptionalAttribute oa = getAttribute(fdi.Field, typeof(OptionalAttribute)) as OptionalAttribute;
					if (oa.HasDefaultValue)
						fdi.Field.SetValue(target, oa.DefaultValue);
				}
				else
					throw new DeserializeException("Unable to find node for non-optional field \"" + fdi.Alias + "\" in node at path \"" + node.FullPath + "\".");
				if (pt != null)
					pt.Increment();
			}
			foreach (PropertyDeserializationInfo pdi in di.TreeSerialProperties)
			{
				if (pdi.Property.CanWrite)
				{
					if (existsNodeAtPath(node, pdi.Alias))
						pdi.Property.SetValue(target, s.treeDeserialize(s, getNodeAtPath(node, pdi.Alias, true), pdi.Property.PropertyType, false, false, false, pt, pdi.Weight), null);
					else if (pdi.Optional && !forceNoOption)
					{
						OptionalAttribute oa = getAttribute(pdi.Property, typeof(OptionalAttribute)) as OptionalAttribute;
						if (oa.HasDefaultValue)
							pdi.Property.SetValue(target, oa.DefaultValue, null);
					}
					else
						throw new DeserializeException("Unable to find node for non-optional property \"" + pdi.Alias + "\" in node at path \"" + node.FullPath + "\".");
				}
				if (pt != null)
					pt.Increment();
			}
			if (pt != null)
				pt.PopRatio();
			return target;
		}

		#endregion

		#region Helper Methods
		/// <summary>
		/// Info is built once per type and cached. Later registrations patch only empty handler
		/// slots (see RegisterCustomSerializer), and attribute-derived data is never recomputed.
		/// </summary>
		private SerializationInfo getSerializationInfo(Type type)
		{
			if (serializationInfo.ContainsKey(type))
				return serializationInfo[type];

			SerializationInfo si = new SerializationInfo();
			si.GenericSerializer = getGenericSerializer(type);
			si.BinarySerializer = getBinarySerializer(type);
			si.XmlSerializer = getXmlSerializer(type);
			si.TreeSerializer = getTreeSerializer(type);

			si.IsSelfGenericSerializable = typeof(IGenericSerializable).IsAssignableFrom(type);
			si.IsSelfBinarySerializable = typeof(IBinarySerializable).IsAssignableFrom(type);
			si.IsSelfXmlSerializable = typeof(IXmlSerializable).IsAssignableFrom(type);
			si.IsSelfTreeSerializable = typeof(ITreeSerializable).IsAssignableFrom(type);

			// AutoSerializable turns on all three formats. Otherwise each format needs its own
			// Auto*Serializable attribute.
			if (hasAttribute(type, typeof(AutoSerializableAttribute)))
			{
				si.CanBinarySerialize = true;
				si.CanXmlSerialize = true;
				si.CanTreeSerialize = true;
			}
			else
			{
				si.CanBinarySerialize = hasAttribute(type, typeof(AutoBinarySerializableAttribute));
				si.CanXmlSerialize = hasAttribute(type, typeof(AutoXmlSerializableAttribute));
				si.CanTreeSerialize = hasAttribute(type, typeof(AutoTreeSerializableAttribute));
			}

			List<FieldSerializationInfo> binFields = new List<FieldSerializationInfo>();
			List<FieldSerializationInfo> xmlFields = new List<FieldSerializationInfo>();
			List<FieldSerializationInfo> treeFields = new List<FieldSerializationInfo>();
			FieldSerializationInfo fsi;
			ProgressWeightAttribute pwa;
			// The flags cover public and non-public instance members only; static members are
			// never serialized. Reflection does not return private fields declared on base
			// classes, so those are not serialized for a derived type.
			foreach (FieldInfo fi in type.GetFields(flags))
			{
				fsi = new FieldSerializationInfo();
				fsi.Field = fi;
				// The alias is used as the xml child path or tree path for the member. Without
				// Alias it is the member name itself, so renaming a member changes the stored
				// name.
				if (hasAttribute(fi, typeof(AliasAttribute)))
					fsi.Alias = (getAttribute(fi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					fsi.Alias = fi.Name;
				// Serial puts the member into all three formats and makes the per-format
				// attributes on it irrelevant.
				if (hasAttribute(fi, typeof(SerialAttribute)))
				{
					binFields.Add(fsi);
					xmlFields.Add(fsi);
					treeFields.Add(fsi);
				}
				else
				{
					if (hasAttribute(fi, typeof(BinarySerialAttribute)))
						binFields.Add(fsi);
					if (hasAttribute(fi, typeof(XmlSerialAttribute)))
						xmlFields.Add(fsi);
					if (hasAttribute(fi, typeof(TreeSerialAttribute)))
						treeFields.Add(fsi);
				}
				if (hasAttribute(fi, typeof(ProgressWeightAttribute)))
				{
					pwa = getAttribute(fi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute;
					fsi.Weight = pwa.Weight;
				}
				else
					fsi.Weight = 1;
			}
			si.BinarySerialFields = binFields.ToArray();
			si.XmlSerialFields = xmlFields.ToArray();
			si.TreeSerialFields = treeFields.ToArray();

			List<PropertySerializationInfo> binProps = new List<PropertySerializationInfo>();
			List<PropertySerializationInfo> xmlProps = new List<PropertySerializationInfo>();
			List<PropertySerializationInfo> treeProps = new List<PropertySerializationInfo>();
			PropertySerializationInfo psi;
			foreach (PropertyInfo pi in type.GetProperties(flags))
			{
				psi = new PropertySerializationInfo();
				psi.Property = pi;
				if (hasAttribute(pi, typeof(AliasAttribute)))
					psi.Alias = (getAttribute(pi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					psi.Alias = pi.Name;
				if (hasAttribute(pi, typeof(SerialAttribute)))
				{
					binProps.Add(psi);
					xmlProps.Add(psi);
					treeProps.Add(psi);
				}
				else
				{
					if (hasAttribute(pi, typeof(BinarySerialAttribute)))
						binProps.Add(psi);
					if (hasAttribute(pi, typeof(XmlSerialAttribute)))
						xmlProps.Add(psi);
					if (hasAttribute(pi, typeof(TreeSerialAttribute)))
						treeProps.Add(psi);
				}
				if (hasAttribute(pi, typeof(ProgressWeightAttribute)))
				{
					psi.Weight = (getAttribute(pi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute).Weight;
				}
				else
					psi.Weight = 1;
			}
			si.BinarySerialProperties = binProps.ToArray();
			si.XmlSerialProperties = xmlProps.ToArray();
			si.TreeSerialProperties = treeProps.ToArray();

			serializationInfo.Add(type, si);
			return si;
		}
		private DeserializationInfo getDeserializationInfo(Type type)
		{
			if (deserializationInfo.ContainsKey(type))
				return deserializationInfo[type];

			DeserializationInfo di = new DeserializationInfo();
			di.GenericDeserializer = getGenericDeserializer(type);
			di.BinaryDeserializer = getBinaryDeserializer(type);
			di.XmlDeserializer = getXmlDeserializer(type);
			di.TreeDeserializer = getTreeDeserializer(type);

			// GetConstructor with a type array finds public constructors only. A non-public
			// self-deserializing constructor is not detected and the type falls through to later
			// options.
			di.GenericConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(SerialReader), typeof(ProgressTracker) });
			di.BinaryConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(BinaryReader), typeof(ProgressTracker) });
			di.XmlConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(XmlNode), typeof(ProgressTracker) });
			di.TreeConstructor = type.GetConstructor(new Type[] { typeof(Serializer), typeof(INode), typeof(ProgressTracker) });

			if (hasAttribute(type, typeof(DeserializeAsAttribute)))
			{
				DeserializeAsAttribute daa = (getAttribute(type, typeof(DeserializeAsAttribute)) as DeserializeAsAttribute);
				di.DeserializeAsType = daa.Type;
			}
			else
				di.DeserializeAsType = null;

			if (hasAttribute(type, typeof(AutoSerializableAttribute)))
			{
				di.CanBinaryDeserialize = true;
				di.CanXmlDeserialize = true;
				di.CanTreeDeserialize = true;
			}
			else
			{
				di.CanBinaryDeserialize = hasAttribute(type, typeof(AutoBinarySerializableAttribute));
				di.CanXmlDeserialize = hasAttribute(type, typeof(AutoXmlSerializableAttribute));
				di.CanTreeDeserialize = hasAttribute(type, typeof(AutoTreeSerializableAttribute));
			}

			List<FieldDeserializationInfo> binFields = new List<FieldDeserializationInfo>();
			List<FieldDeserializationInfo> xmlFields = new List<FieldDeserializationInfo>();
			List<FieldDeserializationInfo> treeFields = new List<FieldDeserializationInfo>();
			FieldDeserializationInfo fdi;
			ProgressWeightAttribute pwa;
			foreach (FieldInfo fi in type.GetFields(flags))
			{
				fdi = new FieldDeserializationInfo();
				fdi.Field = fi;
				// Optional is recorded only on the deserialization side. Writing always emits
				// every marked member.
				fdi.Optional = hasAttribute(fi, typeof(OptionalAttribute));
				if (hasAttribute(fi, typeof(AliasAttribute)))
					fdi.Alias = (getAttribute(fi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					fdi.Alias = fi.Name;
				if (hasAttribute(fi, typeof(SerialAttribute)))
				{
					binFields.Add(fdi);
					xmlFields.Add(fdi);
					treeFields.Add(fdi);
				}
				else
				{
					if (hasAttribute(fi, typeof(BinarySerialAttribute)))
						binFields.Add(fdi);
					if (hasAttribute(fi, typeof(XmlSerialAttribute)))
						xmlFields.Add(fdi);
					if (hasAttribute(fi, typeof(TreeSerialAttribute)))
						treeFields.Add(fdi);
				}
				if (hasAttribute(fi, typeof(ProgressWeightAttribute)))
				{
					pwa = getAttribute(fi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute;
					fdi.Weight = pwa.Weight;
				}
				else
					fdi.Weight = 1;
			}
			di.BinarySerialFields = binFields.ToArray();
			di.XmlSerialFields = xmlFields.ToArray();
			di.TreeSerialFields = treeFields.ToArray();

			List<PropertyDeserializationInfo> binProps = new List<PropertyDeserializationInfo>();
			List<PropertyDeserializationInfo> xmlProps = new List<PropertyDeserializationInfo>();
			List<PropertyDeserializationInfo> treeProps = new List<PropertyDeserializationInfo>();
			PropertyDeserializationInfo pdi;
			ProgressWeightAttribute ppwa;
			foreach (PropertyInfo pi in type.GetProperties(flags))
			{
				pdi = new PropertyDeserializationInfo();
				pdi.Property = pi;
				pdi.Optional = hasAttribute(pi, typeof(OptionalAttribute));
				if (hasAttribute(pi, typeof(AliasAttribute)))
					pdi.Alias = (getAttribute(pi, typeof(AliasAttribute)) as AliasAttribute).Alias;
				else
					pdi.Alias = pi.Name;
				if (hasAttribute(pi, typeof(SerialAttribute)))
				{
					binProps.Add(pdi);
					xmlProps.Add(pdi);
					treeProps.Add(pdi);
				}
				else
				{
					if (hasAttribute(pi, typeof(BinarySerialAttribute)))
						binProps.Add(pdi);
					if (hasAttribute(pi, typeof(XmlSerialAttribute)))
						xmlProps.Add(pdi);
					if (hasAttribute(pi, typeof(TreeSerialAttribute)))
						treeProps.Add(pdi);
				}
				if (hasAttribute(pi, typeof(ProgressWeightAttribute)))
				{
					ppwa = getAttribute(pi, typeof(ProgressWeightAttribute)) as ProgressWeightAttribute;
					pdi.Weight = ppwa.Weight;
				}
				else
					pdi.Weight = 1;
			}
			di.BinarySerialProperties = binProps.ToArray();
			di.XmlSerialProperties = xmlProps.ToArray();
			di.TreeSerialProperties = treeProps.ToArray();

			di.ImplementsAutoDeserializable = typeof(IAutoDeserializable).IsAssignableFrom(type);
			// Only types marked DeserializeOnce take part in the xml and tree instance store.
			di.Store = hasAttribute(type, typeof(DeserializeOnceAttribute));

			deserializationInfo.Add(type, di);
			return di;
		}

		/// <summary>
		/// Sums member weights; for example, weights 1, 1 and 3 give 5. Zero members give 0.
		/// </summary>
		private static int totalWeights(FieldSerializationInfo[] infos)
		{
			int ret = 0;
			foreach (FieldSerializationInfo field in infos)
			{
				ret += field.Weight;
			}
			return ret;
		}
		private static int totalWeights(PropertySerializationInfo[] infos)
		{
			int ret = 0;
			foreach (PropertySerializationInfo prop in infos)
			{
				ret += prop.Weight;
			}
			return ret;
		}
		private static int totalWeights(FieldDeserializationInfo[] infos)
		{
			int ret = 0;
			foreach (FieldDeserializationInfo field in infos)
			{
				ret += field.Weight;
			}
			return ret;
		}
		private static int totalWeights(PropertyDeserializationInfo[] infos)
		{
			int ret = 0;
			foreach (PropertyDeserializationInfo prop in infos)
			{
				ret += prop.Weight;
			}
			return ret;
		}

		/// <summary>
		/// inherit is false, so attributes declared only on a base type or overridden member are
		/// not seen.
		/// </summary>
		private bool hasAttribute(Type objectType, Type attribute)
		{
			return objectType.GetCustomAttributes(attribute, false).Length > 0;
		}
		private bool hasAttribute(FieldInfo fieldType, Type attribute)
		{
			return fieldType.GetCustomAttributes(attribute, false).Length > 0;
		}
		private bool hasAttribute(PropertyInfo propType, Type attribute)
		{
			return propType.GetCustomAttributes(attribute, false).Length > 0;
		}
		private object getAttribute(Type type, Type attribute)
		{
			// Callers check hasAttribute first. Called on a member without the attribute, indexing
			// the empty array throws.
			return type.GetCustomAttributes(attribute, false)[0];
		}
		private object getAttribute(FieldInfo fieldType, Type attribute)
		{
			return fieldType.GetCustomAttributes(attribute, false)[0];
		}
		private object getAttribute(PropertyInfo propType, Type attribute)
		{
			return propType.GetCustomAttributes(attribute, false)[0];
		}

		/// <summary>
		/// The first registered handler that accepts the type wins. Registration order in the
		/// static constructor is therefore a priority order.
		/// </summary>
		private IGenericSerializer getGenericSerializer(Type type)
		{
			foreach (IGenericSerializer ser in genericSerializers)
			{
				if (ser.CanSerialize(this, type))
					return ser;
			}
			return null;
		}
		private IBinarySerializer getBinarySerializer(Type type)
		{
			foreach (IBinarySerializer ser in binarySerializers)
			{
				if (ser.CanSerialize(this, type))
					return ser;
			}
			return null;
		}
		private IXmlSerializer getXmlSerializer(Type type)
		{
			foreach (IXmlSerializer ser in xmlSerializers)
			{
				if (ser.CanSerialize(this, type))
					return ser;
			}
			return null;
		}
		private ITreeSerializer getTreeSerializer(Type type)
		{
			foreach (ITreeSerializer ser in treeSerializers)
			{
				if (ser.CanSerialize(this, type))
					return ser;
			}
			return null;
		}

		private IGenericDeserializer getGenericDeserializer(Type type)
		{
			foreach (IGenericDeserializer ser in this.genericDeserializers)
			{
				if (ser.CanDeserialize(this ,type))
					return ser;
			}
			return null;
		}
		private IBinaryDeserializer getBinaryDeserializer(Type type)
		{
			foreach (IBinaryDeserializer ser in binaryDeserializers)
			{
				if (ser.CanDeserialize(this, type))
					return ser;
			}
			return null;
		}
		private IXmlDeserializer getXmlDeserializer(Type type)
		{
			foreach (IXmlDeserializer ser in xmlDeserializers)
			{
				if (ser.CanDeserialize(this, type))
					return ser;
			}
			return null;
		}
		private ITreeDeserializer getTreeDeserializer(Type type)
		{
			foreach (ITreeDeserializer ser in treeDeserializers)
			{
				if (ser.CanDeserialize(this, type))
					return ser;
			}
			return null;
		}

		/// <summary>Takes in a path within a node and then returns a node associated with the path, creating the needed nodes in the path if they do not exist.</summary>
		/// <param name="n">The base node of the path</param>
		/// <param name="xpath">The path within the node that may or may not exist</param>
		/// <returns>Returns the node located at the end of the path.</returns>
		private static XmlNode findWritableNode(XmlNode n, string xpath)
		{
			// An empty path means the node itself. This also ends the recursion once the last
			// segment has been handled.
			if (xpath == "") return n;

			//Try to select the last element of the xpath
			XmlNode ret = n.SelectSingleNode(xpath);
			if (ret != null)
				return ret;

			//Find the first element of the xpath
			string newPath = getFirstPathNode(xpath);

			//Get the remaining part of the xpath
			string remainingPath = getPathAfterFirstNode(xpath);

			//Determine if a node exists for the next part of the xpath
			ret = n.SelectSingleNode(newPath);

			//If a node for the next part of the xpath does exist
			if (ret != null)
				//Attempt to do a search for the remaining nodes
				return findWritableNode(ret, remainingPath);
			else //Create a node for the next part of the xpath
			{
				XmlNode toAdd;
				// An XmlDocument has no OwnerDocument, so it creates the element itself. Any other
				// node uses its owning document.
				if (n is XmlDocument)
					toAdd = ((XmlDocument)n).CreateElement(newPath);
				else
					toAdd = n.OwnerDocument.CreateElement(newPath);

				n.AppendChild(toAdd);
				//Attempt to do a search for the remaining nodes
				return findWritableNode(toAdd, remainingPath);
			}
		}

		/// <summary>Returns the first part of a path that separates it from remaining parts of the path.</summary>
		/// <example>From the path "settings_data/owner/name_data" will return "settings_data". This can be used to get the first node of a path.</example>
		private static string getFirstPathNode(string path)
		{
			StringBuilder ret = new StringBuilder();
			foreach (char c in path)
			{
				if (c == '/')
					break;
				ret.Append(c);
			}
			return ret.ToString();
		}

		/// <summary>
		/// Returns everything after the first '/'. For example, "settings_data/owner/name_data"
		/// gives "owner/name_data", and a path without '/' gives "".
		/// </summary>
		private static string getPathAfterFirstNode(string path)
		{
			StringBuilder ret = new StringBuilder();
			//Skip first leading /
			bool foundFirst = false;
			foreach (char c in path)
			{
				if (foundFirst)
					ret.Append(c);
				else if (c == '/')
					foundFirst = true;
			}
			return ret.ToString();
		}

		/// <summary>
		/// An empty xpath returns the node itself; a path that matches nothing throws instead of
		/// returning null.
		/// </summary>
		private static XmlNode getNodeAtPath(XmlNode node, string xpath)
		{
			XmlNode ret = xpath == "" ? node : node.SelectSingleNode(xpath);
			if (ret == null)
				throw new DeserializeException("Unable to find node at path \"" + xpath + "\".");
			return ret;
		}
		private static INode getNodeAtPath(INode node, string path, bool deserializing)
		{
			INode ret;
			if (node.TryFindAtPath(path, out ret))
				return ret;
			// The exception type follows the direction, so callers that rethrow their own
			// exception type do not wrap it again.
			if (deserializing)
				throw new DeserializeException("Unable to find node at path \"" + path + "\".");
			else
				throw new SerializeException("Unable to find node at path \"" + path + "\".");
		}
		private static bool existsNodeAtPath(INode node, string path)
		{
			return node.ValidatePath(path);
		}

		#endregion
	}
}
