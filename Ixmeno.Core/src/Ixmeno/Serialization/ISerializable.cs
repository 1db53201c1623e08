/*
 * Declares the attributes that mark types and members for serialization. Each one only stores the
 * arguments it is given and has no behavior of its own. The AttributeUsage on each restricts where
 * it may appear: on classes and structs, on fields and properties, or also on interfaces.
 */
using System;

namespace Ixmeno.Serialization
{
    #region attributes
    /// <summary>
    /// Type-level markers. Each is an empty attribute that only flags a class or struct.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoSerializableAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoBinarySerializableAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoXmlSerializableAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AutoTreeSerializableAttribute : Attribute { }

    /// <summary>
    /// Member-level markers. Each is an empty attribute that only flags a field or property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SerialAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class BinarySerialAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class XmlSerialAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class TreeSerialAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AliasAttribute : Attribute
    {
        /// <summary>
        /// Stores the alias string exactly as passed to the constructor.
        /// </summary>
        public readonly string Alias;
        public AliasAttribute(string alias)
        {
            Alias = alias;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class OptionalAttribute : Attribute
    {
        public readonly object DefaultValue;
        /// <summary>
        /// Needed alongside DefaultValue because a null DefaultValue alone could not tell "optional
        /// with no default" apart from "default is null". The parameterless constructor sets this
        /// to false, and the other sets it to true even when passed null.
        /// </summary>
        public readonly bool HasDefaultValue;

        public OptionalAttribute(object defaultValue)
        {
            DefaultValue = defaultValue;
            HasDefaultValue = true;
        }
        public OptionalAttribute()
        {
            HasDefaultValue = false;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class DeserializeAsAttribute : Attribute
    {
        /// <summary>
        /// The Type given to the attribute. Unlike the member markers, it may be placed on
        /// interfaces.
        /// </summary>
        public readonly Type Type;
        public DeserializeAsAttribute(Type type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// An empty marker, allowed on classes, structs and interfaces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class DeserializeOnceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ProgressWeightAttribute : Attribute 
    {
        /// <summary>
        /// Stores the integer weight unchanged. The attribute does not check its range.
        /// </summary>
        public readonly int Weight;
        public ProgressWeightAttribute(int weight)
        {
            Weight = weight;
        }
    }
    #endregion
}
