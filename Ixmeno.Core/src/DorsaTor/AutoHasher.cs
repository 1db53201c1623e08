namespace DorsaTor {
    
    
    /// <summary>
    /// Implements an automated hashing function that hashes all of the [Hashable] fields of an object, useful when defining
    /// GetHashCode() if all the fields or properties in the class are Hashable.
    /// </summary>
    public static class AutoHasher {
        
        /// <summary>
        /// Automatically hashes the specified object, returning a hash code.
        /// </summary>
        public static int Hash(object obj) {
            // The return results.
            int ret = 0;
            
            // Uses the runtime type. Private fields declared in base classes are not returned by
            // GetFields, so they are never hashed.
            System.Type type = obj.GetType();
            
            // Hash fields.
            foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))) {
                // When a member carries both attributes, Hashable takes precedence.
                if ((field.GetCustomAttributes(typeof(HashableAttribute), false).Length > 0)) {
                    // A null marked value throws NullReferenceException. The hashes mix in order:
                    // 5 then 3 gives (0+1)^5=4, then (4+1)^3=6.
                    ret = ((ret + 1) ^ field.GetValue(obj).GetHashCode());
                }
                else {
                    if ((field.GetCustomAttributes(typeof(ArrayHashableAttribute), false).Length > 0)) {
                        ret = ((ret + 1) ^ AutoHasher.HashArray(((System.Array)(field.GetValue(obj)))));
                    }
                }
            }
            
            // Hash properties.
            foreach (System.Reflection.PropertyInfo property in type.GetProperties(System.Reflection.BindingFlags.Public | (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))) {
                if ((property.GetCustomAttributes(typeof(HashableAttribute), false).Length > 0)) {
                    // Marked properties must not be indexers, because GetValue with null arguments
                    // fails on them.
                    ret = ((ret + 1) ^ property.GetValue(obj, null).GetHashCode());
                }
                else {
                    if ((property.GetCustomAttributes(typeof(ArrayHashableAttribute), false).Length > 0)) {
                        ret = ((ret + 1) ^ AutoHasher.HashArray(((System.Array)(property.GetValue(obj, null)))));
                    }
                }
            }
            
            // Return results.
            return ret;
        }
        
        /// <summary>
        /// Uses the same step as Hash. An empty array gives 0, and a null array or null element
        /// throws NullReferenceException. Multidimensional arrays are visited in row-major order.
        /// </summary>
        public static int HashArray(System.Array array) {
            int ret = 0;
            foreach (object item in array) {
                ret = ((ret + 1) ^ item.GetHashCode());
            }
            return ret;
        }
    }
    
    /// <summary>
    /// An attibute that signifies a field or property as being hashable.
    /// </summary>
    [System.AttributeUsage((System.AttributeTargets.Field | System.AttributeTargets.Property))]
    public class HashableAttribute : System.Attribute {
        
        /// <summary>
        /// Creates a new instance of the HashableAttribute class.
        /// </summary>
        public HashableAttribute() {
        }
    }
    
    /// <summary>
    /// An attibute that signifies a field or property as being hashable if it is an Array type.
    /// </summary>
    [System.AttributeUsage((System.AttributeTargets.Field | System.AttributeTargets.Property))]
    public class ArrayHashableAttribute : System.Attribute {
        
        /// <summary>
        /// Creates a new instance of the ArrayHashableAttribute class.
        /// </summary>
        public ArrayHashableAttribute() {
        }
    }
}
