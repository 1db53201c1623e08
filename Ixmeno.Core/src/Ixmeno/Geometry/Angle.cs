/*
 * Holds a radian value that converts implicitly to and from double, so it mixes freely with
 * arithmetic and assignments; nothing ever normalizes it into a fixed range. Two deserializing
 * constructors parse text with an optional unit suffix, while the stream constructor and Serialize
 * exchange the bare double.
 */
namespace Ixmeno.Geometry {
    
    
    /// <summary>
    /// Represents an angle with values in radians.
    /// </summary>
    public struct Angle : Ixmeno.Serialization.IGenericSerializable, System.IEquatable<Ixmeno.Geometry.Angle>, System.IComparable, System.IComparable<Ixmeno.Geometry.Angle> {
        
        private double angle;
        
        /// <summary>
        /// Zero radians; IsEmpty compares against it.
        /// </summary>
        public static readonly Angle Empty = new Angle();
        
        public static readonly Angle Pi = new Angle(System.Math.PI);
        
        public Angle(double angle) {
            this.angle = angle;
        }
        /// <summary>
        /// A "d" suffix means degrees, an "r" suffix or no suffix means radians, so "180d" becomes
        /// π. double.Parse uses the invariant culture.
        /// </summary>
        public Angle(Ixmeno.Serialization.Serializer s, System.Xml.XmlNode node, Ixmeno.Serialization.ProgressTracker progressTracker) {
            string t = node.InnerText;
            if (t.EndsWith("d")) {
                this = Angle.FromDegrees(double.Parse(t.Substring(0, (t.Length - 1)), System.Globalization.CultureInfo.InvariantCulture));
            }
            else {
                if (t.EndsWith("r")) {
                    // Assigning a double to this goes through the implicit conversion, so the
                    // value is taken as radians.
                    this = double.Parse(t.Substring(0, (t.Length - 1)), System.Globalization.CultureInfo.InvariantCulture);
                }
                else {
                    // Text with neither suffix is parsed whole as radians; text that double.Parse
                    // rejects makes it throw.
                    this = double.Parse(t, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        /// <summary>
        /// Gets the text through the serializer as a string, then applies the XML constructor's
        /// suffix rules.
        /// </summary>
        public Angle(Ixmeno.Serialization.Serializer s, Ixmeno.TreeData.INode node, Ixmeno.Serialization.ProgressTracker progressTracker) {
            string t = ((string)(s.TreeDeserialize(node, typeof(string))));
            if (t.EndsWith("d")) {
                this = Angle.FromDegrees(double.Parse(t.Substring(0, (t.Length - 1)), System.Globalization.CultureInfo.InvariantCulture));
            }
            else {
                if (t.EndsWith("r")) {
                    this = double.Parse(t.Substring(0, (t.Length - 1)), System.Globalization.CultureInfo.InvariantCulture);
                }
                else {
                    this = double.Parse(t, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        /// <summary>
        /// Reads a bare radian double, matching what Serialize writes; no suffix handling applies
        /// here.
        /// </summary>
        public Angle(Ixmeno.Serialization.Serializer s, Ixmeno.Serialization.SerialReader stream, Ixmeno.Serialization.ProgressTracker progressTracker) {
            this.angle = s.GenericDeserialize<double>(stream, "");
        }
        
        public override bool Equals(object obj) {
            if ((obj is Angle)) {
                return this.Equals(((Angle)(obj)));
            }
            return false;
        }
        
        /// <summary>
        /// Exact double equality: 0 and 2π differ, 0.0 equals -0.0, and NaN never equals itself.
        /// </summary>
        public bool Equals(Angle a) {
            return (this.angle == a.angle);
        }
        
        /// <summary>
        /// The cast throws for anything that is not a boxed Angle.
        /// </summary>
        int System.IComparable.CompareTo(object obj) {
            return this.CompareTo(((Angle)(obj)));
        }
        
        /// <summary>
        /// If either value is NaN, both comparisons are false and the result is 0.
        /// </summary>
        public int CompareTo(Angle a) {
            if ((this.angle > a.angle)) {
                return 1;
            }
            if ((this.angle < a.angle)) {
                return -1;
            }
            return 0;
        }
        
        public override int GetHashCode() {
            return this.angle.GetHashCode();
        }
        
        /// <summary>
        /// Converts radians to degrees, e.g. π gives 180; there is no wrapping, so 3π gives 540.
        /// </summary>
        public double ToDegrees() {
            return ((this.angle * 360) 
                        / (2 * System.Math.PI));
        }
        
        /// <summary>
        /// Prints plain radians with no suffix, formatted by the current culture.
        /// </summary>
        public override string ToString() {
            return this.angle.ToString();
        }
        
        /// <summary>
        /// Indicates whether this instance is <see cref="Angle.Empty"/>.
        /// </summary>
        /// <value>True if the instance is Empty.</value>
        public bool IsEmpty {
            get {
                // Angle defines no == operator, so both sides convert implicitly to double and the
                // test is angle == 0, which is also true for -0.0.
                return (this == Angle.Empty);
            }
        }
        
        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <exception cref="Serialization.SerializationException">An error occurred while trying to serialize the object.</exception>
        public void Serialize(Ixmeno.Serialization.Serializer s, Ixmeno.Serialization.SerialWriter stream, Ixmeno.Serialization.ProgressTracker progressTracker) {
            s.GenericSerialize(stream, this.angle, false, false, progressTracker);
        }
        
        /// <summary>
        /// Exactly 360 returns 2*Math.PI directly; other values are scaled by π/180, e.g. 90 gives
        /// π/2 and 720 gives 4π, with no wrapping.
        /// </summary>
        public static Angle FromDegrees(double f) {
            if ((f == 360)) {
                return (2 * System.Math.PI);
            }
            return (f 
                        * (System.Math.PI / 180));
        }
        
        public static implicit operator double(Angle a) {
            return a.angle;
        }
        
        /// <summary>
        /// Wraps any double as radians; the parsing constructors and both operators return through
        /// this.
        /// </summary>
        public static implicit operator Angle(double f) {
            return new Angle(f);
        }
        
        /// <summary>
        /// Takes the Direction's double value as radians.
        /// </summary>
        public static implicit operator Angle(Ixmeno.Geometry.Dim2.Direction a) {
            return new Angle(((double)(a)));
        }
        
        /// <summary>
        /// No normalization: π + π gives 2π, not 0.
        /// </summary>
        public static Angle operator +(Angle a1, Angle a2) {
            return (a1.angle + a2.angle);
        }
        
        public static Angle operator -(Angle a1, Angle a2) {
            return (a1.angle - a2.angle);
        }
    }
}
