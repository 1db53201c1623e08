/*
 * Handles closed List<T> types by converting to and from T[]. Writing copies the list into an
 * array with ToArray and passes it to the SerialWriter. Reading gets a T[] back and hands it to
 * List<T>'s IEnumerable<T> constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
    public class CSD_GenericList : IGenericSerializer, IGenericDeserializer {

        public static readonly CSD_GenericList Instance = new CSD_GenericList();

        private CSD_GenericList() { }

        #region IGenericSerializer Members

        public bool CanSerialize(Serializer s, Type type) {
            // ContainsGenericParameters rules out open types such as List<>. A class derived from
            // List<T> fails because its own definition is checked, not List<>.
            return type.IsGenericType && !type.ContainsGenericParameters
                    && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
            Type gtype = obj.GetType();

            Array arr = (Array)(gtype.InvokeMember("ToArray", BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.InvokeMethod, null, obj, new object[0]));

            stream.Write(s, arr, false, false, progressTracker);
        }

        #endregion

        #region IGenericDeserializer Members

        public bool CanDeserialize(Serializer s, Type type) {
            return type.IsGenericType && !type.ContainsGenericParameters
                    && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
            Type generic = type.GetGenericArguments()[0];
            
            Type ienumerable = typeof(IEnumerable<>).MakeGenericType(generic);
            Array arr = (Array)(stream.Read(s, generic.MakeArrayType(), false, false, false, progressTracker));

            // The new list copies the array's items, so it keeps their count and order.
            ConstructorInfo cinfo = type.GetConstructor(new Type[] { ienumerable });
            return cinfo.Invoke(new object[] { arr });
        }

        #endregion
    }
}
