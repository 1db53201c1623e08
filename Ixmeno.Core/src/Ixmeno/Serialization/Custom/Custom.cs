/*
 * Serializes System.Drawing Point and PointF as two named members, X then Y, through the
 * Serializer's generic calls, and reads them back either from a SerialReader in the same order or
 * from a tree node. Each class is a singleton reached through Instance and accepts only its exact
 * type. Tree input may be a Group, read by the names X and Y, or a List, read by position with X
 * at index 0 and Y at index 1; any other node kind throws DeserializeException naming the node's
 * path.
 */
using System.Drawing;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
	public class CSD_Point : IGenericSerializer, IGenericDeserializer, ITreeDeserializer {
		private CSD_Point() { }
		public static readonly CSD_Point Instance = new CSD_Point();

		/// <summary>
		/// Compares types exactly, so a nullable Point is not accepted here.
		/// </summary>
		public bool CanSerialize(Serializer s, System.Type type) { return type == typeof(Point); }

		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
			Point p = (Point) obj;
			s.GenericSerialize(stream, "X", p.X);
			s.GenericSerialize(stream, "Y", p.Y);
		}

		public bool CanDeserialize(Serializer s, System.Type type) { return type == typeof(Point); }

		/// <summary>
		/// Reads X then Y, matching the order Serialize writes them; a reader that ignores names,
		/// such as BinarySerialReader, depends on this order.
		/// </summary>
		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker) {
			return new Point() {
				X = (int) s.GenericDeserialize(stream, "X", typeof(int)),
				Y = (int) s.GenericDeserialize(stream, "Y", typeof(int))
			};
		}

		public object Deserialize(Serializer s, INode node, System.Type type, ProgressTracker progressTracker) {
			if (node is Group) {
				Group gr = node as Group;
				return new Point() {
					X = (int) s.TreeDeserialize(gr["X"], typeof(int)),
					Y = (int) s.TreeDeserialize(gr["Y"], typeof(int))
				};
			}
			else if (node is List) {
				// A List such as [3, 7] yields X = 3 and Y = 7; elements after index 1 are never
				// read.
				List li = node as List;
				return new Point() {
					X = (int) s.TreeDeserialize(li[0], typeof(int)),
					Y = (int) s.TreeDeserialize(li[1], typeof(int))
				};
			}
			else
				throw new DeserializeException("Cannot read Point from non-Group/List node at path \"" + node.FullPath + "\".");
		}
	}
	public class CSD_PointF : IGenericSerializer, IGenericDeserializer, ITreeDeserializer {
		private CSD_PointF() { }
		public static readonly CSD_PointF Instance = new CSD_PointF();

		public bool CanSerialize(Serializer s, System.Type type) { return type == typeof(PointF); }

		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
			PointF p = (PointF) obj;
			s.GenericSerialize(stream, "X", p.X);
			s.GenericSerialize(stream, "Y", p.Y);
		}

		public bool CanDeserialize(Serializer s, System.Type type) { return type == typeof(PointF); }

		/// <summary>
		/// The boxed result is unboxed straight to float, so it must be a float; unboxing to a
		/// different numeric type throws InvalidCastException.
		/// </summary>
		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker) {
			return new PointF() {
				X = (float) s.GenericDeserialize(stream, "X", typeof(float)),
				Y = (float) s.GenericDeserialize(stream, "Y", typeof(float))
			};
		}

		public object Deserialize(Serializer s, INode node, System.Type type, ProgressTracker progressTracker) {
			if (node is Group) {
				Group gr = node as Group;
				return new PointF() {
					X = (float) s.TreeDeserialize(gr["X"], typeof(float)),
					Y = (float) s.TreeDeserialize(gr["Y"], typeof(float))
				};
			}
			else if (node is List) {
				List li = node as List;
				return new PointF() {
					X = (float) s.TreeDeserialize(li[0], typeof(float)),
					Y = (float) s.TreeDeserialize(li[1], typeof(float))
				};
			}
			else
				throw new DeserializeException("Cannot read PointF from non-Group/List node at path \"" + node.FullPath + "\".");
		}
	}
}
