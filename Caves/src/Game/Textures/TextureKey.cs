/*
 * Identifies a texture by name and source, for texture lookup and for comparing a background's
 * current texture. Equality, hashing and both operators compare both fields.
 */
using System;
using Ixmeno.Serialization;

namespace Caves.Game.Textures
{
    [AutoSerializable]
    struct TextureKey
    {
        [Serial]
        public string Name;
        [Serial, Optional]
        public TextureSource Source;

        public TextureKey(string name, TextureSource source)
        {
            Name = name;
            Source = source;
        }

        public override bool Equals(object obj)
        {
            // Objects of other types fall back to ValueType equality, which returns false for
            // them.
            if (obj is TextureKey)
                return Equals((TextureKey)obj);
            else
                return base.Equals(obj);
        }

        public bool Equals(TextureKey tk)
        {
            return Name == tk.Name && Source == tk.Source;
        }

        public override int GetHashCode()
        {
            // XORs the two hashes, so keys that are equal by Equals get equal hashes; Name must be
            // non-null for this to work.
            return Name.GetHashCode() ^ Source.GetHashCode();
        }

        public static bool operator ==(TextureKey tk1, TextureKey tk2)
        {
            return tk1.Equals(tk2);
        }

        public static bool operator !=(TextureKey tk1, TextureKey tk2)
        {
            return !tk1.Equals(tk2);
        }
    }
}
