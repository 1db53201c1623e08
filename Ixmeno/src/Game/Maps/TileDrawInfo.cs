/*
 * Groups a Quad, a Texture and a TextureMode into one mutable value type with public fields.
 */
using Ixmeno.Graphics;

namespace Ixmeno.Game.Maps {
	/// <summary>
	/// Being a struct, it is copied on assignment, so changing a field on a copy leaves the
	/// original unchanged.
	/// </summary>
	public struct TileDrawInfo {
		public Quad Quad;
		public Texture Texture;
		public TextureMode TextureMode;

		public TileDrawInfo(Quad quad, Texture texture, TextureMode textureMode) {
			this.Quad = quad;
			this.Texture = texture;
			this.TextureMode = textureMode;
		}
	}
}
