/*
 * Converts enum values. Binary stores the numeric value in the enum's underlying integer type
 * through the Serializer and rebuilds it with Enum.ToObject. XML and tree store the member name
 * for ordinary enums. For enums marked [Flags], they store the names of all defined members whose
 * bits are all set in the value, and reading ORs those members back together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
    public class CSD_Enum : ISerializer, IDeserializer {

        public static readonly CSD_Enum Instance = new CSD_Enum();

        private CSD_Enum() { }

        #region ISerializer Members

        public bool CanSerialize(Serializer s, Type type) {
            return type.IsSubclassOf(typeof(Enum));
        }

        public void Serialize(Serializer s, BinaryWriter stream, object obj, ProgressTracker progressTracker) {
            object num = Convert.ChangeType(obj, Enum.GetUnderlyingType(obj.GetType()));
            s.BinarySerialize(stream, num);
        }

        public void Serialize(Serializer s, XmlNode node, object obj, ProgressTracker progressTracker) {
            Enum e = (Enum)obj;

            // Flags serialization
            if(e.GetType().GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
                List<string> names = new List<string>();
                // Example: with A=1, B=2 and C=4, the value 5 writes [A, C]. A member equal to 0
                // always passes this test, and a combined member such as AB=3 is listed along with
                // A and B. ORing the names back still gives the original value.
                foreach(int num in Enum.GetValues(e.GetType())) {
                    if(((int)obj & num) == num) names.Add(Enum.GetName(e.GetType(), num));
                }
                string[] sarr = names.ToArray();
                s.XmlSerialize(node, sarr);

            // Normal serialization
            } else {
                node.InnerXml = e.ToString();
            }
        }

        public void Serialize(Serializer s, INode node, object obj, ProgressTracker progressTracker) {
            Enum e = (Enum)obj;

            // Flags serialization
            if(e.GetType().GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
                List<string> names = new List<string>();
                foreach(int num in Enum.GetValues(e.GetType())) {
                    if(((int)obj & num) == num) names.Add(Enum.GetName(e.GetType(), num));
                }
                string[] sarr = names.ToArray();
                // A single name is written as a plain string rather than a one-item list.
                if(sarr.Length != 1) {
                    s.TreeSerialize(node, sarr);
                } else {
                    s.TreeSerialize(node, sarr[0]);
                }

            // Normal serialization
            } else {
                Field.Replace(node, e.ToString());
            }
        }

        #endregion

        #region IDeserializer Members

        public bool CanDeserialize(Serializer s, Type type) {
            return type.IsSubclassOf(typeof(Enum));
        }

        public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker) {
            return Enum.ToObject(type, s.BinaryDeserialize(stream, Enum.GetUnderlyingType(type)));
        }

        public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker) {
            // Flags deserialization
            if(type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
                // The names are parsed one by one, and their values are ORed into one number.
                int val = 0;
                string[] sarr = (string[])s.XmlDeserialize(node, typeof(string[]));

                foreach(string str in sarr) {
                    val |= (int)Enum.Parse(type, str);
                }
                // The ORed number is turned back into the enum through its string form.
                return Enum.Parse(type, val.ToString());

            // Normal deserialization
            } else {
                // Enum.Parse also accepts a number or comma-separated names, and it throws
                // ArgumentException for an unknown name.
                return Enum.Parse(type, node.InnerXml);
            }
        }

        public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
            // Flags deserialization
            if(node is List && type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0) {
                int val = 0;
                string[] sarr = (string[])s.TreeDeserialize(node, typeof(string[]));

                foreach(string str in sarr) {
                    val |= (int)Enum.Parse(type, str);
                }
                return Enum.Parse(type, val.ToString());

            // Normal deserialization
            } else {
                // Ordinary enums, and flags values written as a single name, reach this branch and
                // are parsed as one string.
                return Enum.Parse(type, (string)s.TreeDeserialize(node, typeof(string)));
            }
        }

        #endregion
    }
}
