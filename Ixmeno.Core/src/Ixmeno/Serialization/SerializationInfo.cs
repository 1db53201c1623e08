/*
 * Holds the per-type data the serializer uses: which custom handler serves each format, whether
 * the type serializes itself, and which fields and properties take part, each with an alias and a
 * weight. The deserialization records also hold a constructor per format, an optional substitute
 * type and per-member Optional flags. ObjectWrapper writes a value together with its runtime Type,
 * so it can be read back without knowing the type beforehand.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using Ixmeno.Serialization.Custom;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization {
	/// <summary>
	/// Each format has its own handler, self-serializable flag, Can flag and member lists, so a
	/// type can be enabled for one format and not another.
	/// </summary>
	internal class SerializationInfo {
		public IGenericSerializer GenericSerializer;
		public IBinarySerializer BinarySerializer;
		public IXmlSerializer XmlSerializer;
		public ITreeSerializer TreeSerializer;

		public bool IsSelfGenericSerializable;
		public bool IsSelfBinarySerializable;
		public bool IsSelfXmlSerializable;
		public bool IsSelfTreeSerializable;

		public bool CanBinarySerialize;
		public FieldSerializationInfo[] BinarySerialFields;
		public PropertySerializationInfo[] BinarySerialProperties;

		public bool CanXmlSerialize;
		public FieldSerializationInfo[] XmlSerialFields;
		public PropertySerializationInfo[] XmlSerialProperties;

		public bool CanTreeSerialize;
		public FieldSerializationInfo[] TreeSerialFields;
		public PropertySerializationInfo[] TreeSerialProperties;
	};
	/// <summary>
	/// Pairs a reflected field with the name it is stored under and a weight.
	/// </summary>
	internal class FieldSerializationInfo {
		public FieldInfo	Field;
		public string		Alias;
		public int			Weight;
	};
	internal class PropertySerializationInfo {
		public PropertyInfo	Property;
		public string		Alias;
		public int			Weight;
	};
	/// <summary>
	/// Mirrors SerializationInfo for reading, with a constructor per format so each format can
	/// rebuild the object its own way.
	/// </summary>
	internal class DeserializationInfo {
		public IGenericDeserializer GenericDeserializer;
		public IBinaryDeserializer BinaryDeserializer;
		public IXmlDeserializer XmlDeserializer;
		public ITreeDeserializer TreeDeserializer;
		public ConstructorInfo GenericConstructor;
		public ConstructorInfo BinaryConstructor;
		public ConstructorInfo XmlConstructor;
		public ConstructorInfo TreeConstructor;

		/// <summary>
		/// Holds a type to build instead of the requested one.
		/// </summary>
		public Type DeserializeAsType;

		public bool CanBinaryDeserialize;
		public FieldDeserializationInfo[] BinarySerialFields;
		public PropertyDeserializationInfo[] BinarySerialProperties;

		public bool CanXmlDeserialize;
		public FieldDeserializationInfo[] XmlSerialFields;
		public PropertyDeserializationInfo[] XmlSerialProperties;

		public bool CanTreeDeserialize;
		public FieldDeserializationInfo[] TreeSerialFields;
		public PropertyDeserializationInfo[] TreeSerialProperties;

		public bool ImplementsAutoDeserializable;
		public bool Store;
	};
	/// <summary>
	/// Optional marks a field that may be absent from the input.
	/// </summary>
	internal class FieldDeserializationInfo {
		public FieldInfo	Field;
		public string		Alias;
		public bool			Optional;
		public int			Weight;
	};
	internal class PropertyDeserializationInfo {
		public PropertyInfo	Property;
		public string		Alias;
		public bool			Optional;
		public int			Weight;
	};

	/// <summary>
	/// Lets a value of any type travel through generic serialization by storing its runtime Type
	/// beside it.
	/// </summary>
	public class ObjectWrapper : IGenericSerializable {
		private object obj;

		public ObjectWrapper(object obj) {
			this.obj = obj;
		}
		/// <summary>
		/// Reads "Type" first because that value decides which type "Data" is deserialized as; the
		/// order matches Serialize below.
		/// </summary>
		public ObjectWrapper(Serializer s, SerialReader stream, ProgressTracker progressTracker){
			Type type = s.GenericDeserialize(stream, "Type", typeof(Type)) as Type;
			this.obj = s.GenericDeserialize(stream, "Data", type);
		}
		/// <summary>
		/// A null wrapped object makes GetType throw NullReferenceException before anything is
		/// written.
		/// </summary>
		public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker){
			s.GenericSerialize(stream, "Type", this.obj.GetType());
			s.GenericSerialize(stream, "Data", this.obj);
		}

		public object Object {
			get { return obj; }
		}
	}
}
