using System;

namespace Ixmeno.Game.Maps.Terrain
{
    /// <summary>
    /// A key of information necessary to refer to a given
    /// <see cref="TerrainType"/>.
    /// </summary>
    [Serialization.AutoSerializable]
    public struct TypeKey
    {
        // ================================
        // AUTO-SERIALIZED DATA FIELDS
        // ================================

        /// <summary>
        /// The general type of the terrain type.
        /// </summary>
        [Serialization.Serial]
        public int GeneralType;

        /// <summary>
        /// The surroundings of this terrain.
        /// </summary>
        [Serialization.Serial]
        public byte Situation;

        /// <summary>
        /// The index of this terrain in its list of possible terrain types.
        /// </summary>
        [Serialization.Serial]
        public byte Index;

        /// <summary>
        /// Creates a new TypeKey with the given properties.
        /// </summary>
        /// <param name="generalType">The general type of the terrain
        /// type.</param>
        /// <param name="situation">The surroundings of this terrain.</param>
        /// <param name="index">The index of this terrain in its list of
        /// possible terrain types.</param>
        public TypeKey(int generalType, byte situation, byte index)
        {
            GeneralType = generalType;
            Situation = situation;
            Index = index;
        }

        // ================================
        // PUBLIC METHODS
        // ================================

        public override bool Equals(object obj)
        {
            // Only a boxed TypeKey can match. null and other types give false.
            return obj is TypeKey && Equals((TypeKey)obj);
        }

        public bool Equals(TypeKey key)
        {
            // All three fields must match, so keys that differ only in Index are distinct.
            return GeneralType == key.GeneralType && Situation == key.Situation && Index == key.Index;
        }

        public override int GetHashCode()
        {
            // XOR of the three fields. Equal keys always hash equal, but collisions are easy: (4,
            // 1, 2) and (7, 0, 0) both give 7, and so does any swap of Situation and Index.
            return GeneralType.GetHashCode() ^ Situation.GetHashCode() ^ Index.GetHashCode();
        }

        public static bool operator ==(TypeKey key1, TypeKey key2)
        {
            return key1.Equals(key2);
        }

        public static bool operator !=(TypeKey key1, TypeKey key2)
        {
            return !key1.Equals(key2);
        }
    }
}
