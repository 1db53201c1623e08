namespace Ixmeno.Game.Maps
{
	using Ixmeno.Geometry;
	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Graphics;
	using Ixmeno.Serialization;

	/// <summary>
	/// A basic tile type.
	/// This class represents any unique combination of quad and texture of a single tile.
	/// </summary>
	[AutoSerializable]
    [DeserializeOnce]
	public class TileType : ITileType
	{
		/// <summary>
        /// The picture this tile type uses.
		/// </summary>
		[Serial, Alias("Picture")]
        protected readonly Picture picture;

		/// <summary>
		/// Creates a simple tile picture object.
		/// </summary>
        /// <param name="picture">The picture this tile uses.</param>
        public TileType(Picture picture)
		{
            this.picture = picture;
		}

		/// <summary>
		/// Makes draw info for this tile.
		/// </summary>
		/// <param name="tilePos">The position of this tile on the display.</param>
		public virtual TileDrawInfo MakeDrawInfo(Rect tilePos)
		{
            // Each call builds a new quad from the picture's source rect and color at the given
            // position.
            return new TileDrawInfo()
            {
                Texture = this.picture.Texture,
                TextureMode = this.picture.TextureMode,
                Quad = new Quad(tilePos, this.picture.Color, this.picture.Source)
            };
		}

		public virtual void Draw(Display dis, Rect pos)
		{
			dis.State.SetToPicture(this.picture);
			dis.Draw(new Quad(pos, this.picture.Color, this.picture.Source));
		}

        /// <summary>
        /// Gets the picture used by this tile.
        /// </summary>
        public Picture Picture
        {
            get { return this.picture; }
        }

        Texture ITileType.Texture
        {
            get { return this.picture.Texture; }
        }

        TextureMode ITileType.TextureMode
        {
            get { return this.picture.TextureMode; }
        }
	}
}
