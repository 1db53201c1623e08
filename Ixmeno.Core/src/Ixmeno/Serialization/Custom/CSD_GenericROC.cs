/*
 * Handles closed ReadOnlyCollection<T> types by converting to and from T[]. Writing copies the
 * items into a new array sized from Count and passes it to the SerialWriter. Reading gets a T[]
 * back and wraps it with Array.AsReadOnly<T>.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Ixmeno.TreeData;

namespace Ixmeno.Serialization.Custom {
    public class CSD_GenericROC : IGenericSerializer, IGenericDeserializer {

        public static readonly CSD_GenericROC Instance = new CSD_GenericROC();

        private CSD_GenericROC() { }

        #region IGenericSerializer Members

        public bool CanSerialize(Serializer s, Type type) {
            return type.IsGenericType && !type.ContainsGenericParameters
                    && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>);
        }

        public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
            Type gtype = obj.GetType();
            Type generic = gtype.GetGenericArguments()[0];
            // Count and CopyTo are called by reflection because T is known only at run time.
            // CopyTo fills the array starting at index 0.
            Array arr = Array.CreateInstance(generic,
                    (int)gtype.InvokeMember("Count", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, obj, new object[0]));
            gtype.InvokeMember("CopyTo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, obj, new object[] { arr, 0 });

            stream.Write(s, arr, false, false, progressTracker);
        }

        #endregion

        #region IGenericDeserializer Members

        public bool CanDeserialize(Serializer s, Type type) {
            return type.IsGenericType && !type.ContainsGenericParameters
                    && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>);
        }

        public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
            Type generic = type.GetGenericArguments()[0];

            // Array.AsReadOnly<T> is a generic static method, so MakeGenericMethod closes it over
            // T before the call. The collection it returns wraps the array that was read rather
            // than copying it.
            MethodInfo minfo = typeof(Array).GetMethod("AsReadOnly", BindingFlags.Public | BindingFlags.Static)
                    .MakeGenericMethod(new Type[] { generic });

            Array arr = (Array)(stream.Read(s, generic.MakeArrayType(), false, false, false, progressTracker));

            return minfo.Invoke(null, new object[] { arr });
        }

        #endregion
    }
}
