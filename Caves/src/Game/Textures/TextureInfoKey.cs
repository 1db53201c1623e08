/*
 * Identifies a texture together with an area tolerance. Two keys are equal only when both fields
 * match, which lets the key index cached texture data. When serialized, AreaTolerence may be left
 * out and then defaults to 0.
 */
using System;
using Ixmeno.Serialization;

namespace Caves.Game.Textures
{
    [AutoSerializable]
    struct TextureInfoKey
    {
        [Alias(""), Serial]
        public TextureKey Texture;

        [Serial, Optional(0)]
        public int AreaTolerence;

        public TextureInfoKey(TextureKey tk, int areaTolerence)
        {
            Texture = tk;
            AreaTolerence = areaTolerence;
        }
        public TextureInfoKey(string name, TextureSource source, int areaTolerence)
        {
            Texture = new TextureKey(name, source);
            AreaTolerence = areaTolerence;
        }

        public override bool Equals(object obj)
        {
            if(obj is TextureInfoKey)
                return Equals((TextureInfoKey)obj);
            // A boxed TextureInfoKey is compared field by field above. Any other object falls back
            // to the base comparison.
            return base.Equals(obj);
        }
        public bool Equals(TextureInfoKey tk)
        {
            return Texture == tk.Texture
                && AreaTolerence == tk.AreaTolerence;
        }
        public override int GetHashCode()
        {
            // The hash combines the same two fields that Equals compares, so equal keys always get
            // equal hashes.
            return Texture.GetHashCode() ^ AreaTolerence.GetHashCode();
        }
        public static bool operator ==(TextureInfoKey tk1, TextureInfoKey tk2)
        {
            return tk1.Equals(tk2);
        }
        public static bool operator !=(TextureInfoKey tk1, TextureInfoKey tk2)
        {
            return !tk1.Equals(tk2);
        }
    }
}
