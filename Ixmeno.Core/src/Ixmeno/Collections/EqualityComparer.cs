namespace Ixmeno.Collections {
    
    
    /// <summary>
    /// Establishes a base for an IHCEqualityComparer, an SCG-style <see cref="System.Collections.Generic.EqualityComparer"/>.
    /// </summary>
    /// <typeparam name="T">The objects to compare by equality.</typeparam>
    public abstract class EqualityComparer<T> : Ixmeno.Collections.IEqualityComparer<T>, System.Collections.Generic.IEqualityComparer<T> {
        
        /// <summary>
        /// A default comparer which wraps the default SCG comparer.
        /// </summary>
        /// <returns>The default SCG comparer of a specified type.</returns>
        public static EqualityComparer<T> Default {
            // Goes through the implicit conversion, so every call returns a new wrapper.
            get {
                return System.Collections.Generic.EqualityComparer<T>.Default;
            }
        }
        
        /// <summary>
        /// Converts a HC-compatible comparer to an SCG-compatible comparer.
        /// </summary>
        /// <returns>An SCG-compatible comparer whose functions simply call the corresponding functions from the HC version.</returns>
        public static implicit operator System.Collections.Generic.EqualityComparer<T>(EqualityComparer<T> hcEqualityComparer) {
            // Converting back and forth nests wrappers rather than unwrapping them. Each call adds
            // one level of indirection.
            return new HCEqualityComparerWrapper(hcEqualityComparer);
        }
        
        /// <summary>
        /// Converts a SCG comparer to a HC-compatible comparer.
        /// </summary>
        /// <returns>A HC comparer whose functions simply call the corresponding functions from the SCG version.</returns>
        public static implicit operator EqualityComparer<T>(System.Collections.Generic.EqualityComparer<T> scgEqualityComparer) {
            return new SCGEqualityComparerWrapper(scgEqualityComparer);
        }
        
        /// <summary>
        /// Initializes an instance of the <see cref="EqualityComparer{T}"/> class.
        /// </summary>
        protected EqualityComparer() {
        }
        
        public abstract bool Equals(T x, T y);
        
        public abstract int GetHashCode(T obj);
        
        /// <summary>
        /// Adapts an SCG comparer to the HC base type.
        /// </summary>
        private class SCGEqualityComparerWrapper : EqualityComparer<T> {
            
            private System.Collections.Generic.EqualityComparer<T> scgEqualityComparer;
            
            public SCGEqualityComparerWrapper(System.Collections.Generic.EqualityComparer<T> scgEqualityComparer) {
                this.scgEqualityComparer = scgEqualityComparer;
            }
            
            public override bool Equals(T x, T y) {
                return this.scgEqualityComparer.Equals(x, y);
            }
            
            public override int GetHashCode(T obj) {
                return this.scgEqualityComparer.GetHashCode(obj);
            }
        }
        
        /// <summary>
        /// Adapts an HC comparer to the SCG base type.
        /// </summary>
        private class HCEqualityComparerWrapper : System.Collections.Generic.EqualityComparer<T> {
            
            private EqualityComparer<T> hcEqualityComparer;
            
            public HCEqualityComparerWrapper(EqualityComparer<T> hcEqualityComparer) {
                this.hcEqualityComparer = hcEqualityComparer;
            }
            
            public override bool Equals(T x, T y) {
                return this.hcEqualityComparer.Equals(x, y);
            }
            
            public override int GetHashCode(T obj) {
                return this.hcEqualityComparer.GetHashCode(obj);
            }
        }
    }
}
