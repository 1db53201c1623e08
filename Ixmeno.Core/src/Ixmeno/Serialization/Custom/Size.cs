/*
 * Serializes System.Drawing Size and SizeF as Width then Height through the Serializer's generic
 * calls, and reads them back from a SerialReader or from a tree node. Each class is a singleton
 * whose private constructor leaves Instance as its only object, and it handles only its exact
 * type. From a tree, a Group is read by member name and a List by position, Width at 0 and Height
 * at 1; other node kinds raise DeserializeException with the node's full path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
	public class CSD_Size : IGenericSerializer, IGenericDeserializer, ITreeDeserializer {
		private CSD_Size() { }
		public static readonly CSD_Size Instance = new CSD_Size();

		public bool CanSerialize(Serializer s, Type type) { return type == typeof(Size); }

		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
			Size sz = (Size) obj;
			// Width is written before Height; readers that ignore the names rely on this order.
			s.GenericSerialize(stream, "Width", sz.Width);
			s.GenericSerialize(stream, "Height", sz.Height);
		}

		public bool CanDeserialize(Serializer s, Type type) { return type == typeof(Size); }

		/// <summary>
		/// The object initializer runs left to right, so Width is read from the stream before
		/// Height.
		/// </summary>
		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
			return new Size() {
				Width = (int) s.GenericDeserialize(stream, "Width", typeof(int)),
				Height = (int) s.GenericDeserialize(stream, "Height", typeof(int))
			};
		}

		public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
			if (node is Group) {
				Group gr = node as Group;
				// Lookup is by name, so a Group listing Height = 5 before Width = 10 still gives a
				// Size of 10 by 5.
				return new Size() {
					Width = (int) s.TreeDeserialize(gr["Width"], typeof(int)),
					Height = (int) s.TreeDeserialize(gr["Height"], typeof(int))
				};
			}
			else if (node is List) {
				List li = node as List;
				// A List such as [10, 5] gives Width 10 and Height 5; elements after index 1 are
				// not read.
				return new Size() {
					Width = (int) s.TreeDeserialize(li[0], typeof(int)),
					Height = (int) s.TreeDeserialize(li[1], typeof(int))
				};
			}
			else
				throw new DeserializeException("Cannot deserialize Size from non-Group/List at path \"" + node.FullPath + "\".");
		}
	}
	public class CSD_SizeF : IGenericSerializer, IGenericDeserializer, ITreeDeserializer {
		private CSD_SizeF() { }
		public static readonly CSD_SizeF Instance = new CSD_SizeF();

		public bool CanSerialize(Serializer s, Type type) { return type == typeof(SizeF); }

		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
			SizeF sz = (SizeF) obj;
			s.GenericSerialize(stream, "Width", sz.Width);
			s.GenericSerialize(stream, "Height", sz.Height);
		}

		public bool CanDeserialize(Serializer s, Type type) { return type == typeof(SizeF); }

		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
			// Unboxes directly to float, so the value returned for typeof(float) must be a boxed
			// float or the cast throws.
			return new SizeF() {
				Width = (float) s.GenericDeserialize(stream, "Width", typeof(float)),
				Height = (float) s.GenericDeserialize(stream, "Height", typeof(float))
			};
		}

		public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
			if (node is Group) {
				Group gr = node as Group;
				return new SizeF() {
					Width = (float) s.TreeDeserialize(gr["Width"], typeof(float)),
					Height = (float) s.TreeDeserialize(gr["Height"], typeof(float))
				};
			}
			else if (node is List) {
				List li = node as List;
				return new SizeF() {
					Width = (float) s.TreeDeserialize(li[0], typeof(float)),
					Height = (float) s.TreeDeserialize(li[1], typeof(float))
				};
			}
			else
				throw new DeserializeException("Cannot deserialize SizeF from non-Group/List node at path \"" + node.FullPath + "\".");
		}
	}
}
