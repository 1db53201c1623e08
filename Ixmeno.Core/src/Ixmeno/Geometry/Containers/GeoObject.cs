namespace Ixmeno.Geometry.Containers {
    
    
    /// <summary>
    /// Represents an object that has a geometric position.
    /// </summary>
    [Ixmeno.Serialization.AutoSerializable()]
    public struct GeoObject<TObj, TPos> : System.IEquatable<Ixmeno.Geometry.Containers.GeoObject<TObj, TPos>> where TPos : Ixmeno.Geometry.IShape {
        
        /// <summary>
        /// The object.
        /// </summary>
        private TObj obj;

        /// <summary>
        /// The position of the object.
        /// </summary>
        private TPos pos;
        
        /// <summary>
        /// Initializes a new instance of the GeoObject class at the given parameters.
        /// </summary>
        /// <param name="obj">The referenced object.</param>
        /// <param name="pos">The geometric position of the object.</param>
        public GeoObject(TObj obj, TPos pos) {
            this.obj = obj;
            this.pos = pos;
        }
        
        /// <summary>
        /// Unboxes a copy. Any other type, or null, gives false.
        /// </summary>
        public override bool Equals(object obj) {
            if ((obj is GeoObject<TObj, TPos>)) {
                return this.Equals(((GeoObject<TObj, TPos>)(obj)));
            }
            else {
                return false;
            }
        }
        
        /// <summary>
        /// Requires obj and pos to be non-null when they are reference types; otherwise this throws
        /// NullReferenceException. A default GeoObject leaves them null.
        /// </summary>
        public bool Equals(GeoObject<TObj, TPos> bspObj) {
            return (this.obj.Equals(bspObj.obj) 
                        && this.pos.Equals(bspObj.pos));
        }
        
        public override int GetHashCode() {
            // Combines the same two members that Equals compares.
            return (this.obj.GetHashCode() ^ this.pos.GetHashCode());
        }
        
        public static bool operator ==(GeoObject<TObj, TPos> bspObj1, GeoObject<TObj, TPos> bspObj2) {
            return bspObj1.Equals(bspObj2);
        }
        
        public static bool operator !=(GeoObject<TObj, TPos> bspObj1, GeoObject<TObj, TPos> bspObj2) {
            return (bspObj1.Equals(bspObj2) == false);
        }

        /// <summary>
        /// Gets and sets the referenced object.
        /// </summary>
        [Ixmeno.Serialization.Serial()]
        public TObj Object {
            get {
                return obj;
            }
            // GeoObject is a struct, so this setter changes only the copy it is called on.
            set {
                obj = value;
            }
        }

        /// <summary>
        /// Gets and sets the position of the object.
        /// </summary>
        [Ixmeno.Serialization.Serial()]
        public TPos Position {
            get {
                return pos;
            }
            set {
                pos = value;
            }
        }
    }
}
