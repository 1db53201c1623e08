namespace Ixmeno.Game.Maps.Terrain
{
	using System;

	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Graphics;

	/// <summary>
	/// One concrete variant of an <see cref="AmbiguousType{TGeneral}"/>: a single situation and a rotation.
	/// </summary>
	/// <remarks>
	/// The 8 characters of a situation code are the neighbours clockwise from the top-left one
	/// (top-left, top, top-right, right, bottom-right, bottom, bottom-left, left), '1' where the
	/// neighbour is of the same general type. A quarter turn clockwise moves every neighbour two
	/// places along that ring, so the rotated picture serves the rotated situation.
	/// </remarks>
	/// <typeparam name="TGeneral">The generic type of the general type this type belongs to.</typeparam>
	public class UnambiguousType<TGeneral> : ITileType where TGeneral : GeneralType<TGeneral>
	{
		private AmbiguousType<TGeneral> ambiguousType;
		private TypeRotation rotation;
		private int situation;

		/// <summary>
		/// Creates an unambiguous type.
		/// </summary>
		/// <param name="ambiguousType">The ambiguous type this is a variant of.</param>
		/// <param name="situationCode">The situation code of the unrotated picture, of 0 and 1 only.</param>
		/// <param name="rotation">The rotation of the picture.</param>
		public UnambiguousType(AmbiguousType<TGeneral> ambiguousType, string situationCode, TypeRotation rotation)
		{
			this.ambiguousType = ambiguousType;
			this.rotation = rotation;
			char[] rotated = new char[8];
			for (int i = 0; i < 8; i++)
				rotated[(i + 2 * (int)rotation) % 8] = situationCode[i];
			this.situation = Convert.ToInt32(new string(rotated), 2);
		}

		/// <summary>
		/// Gives the situation code of a situation number 0 to 255 (the first character is the highest bit).
		/// </summary>
		public static string IntToSitCode(int situation)
		{
			return Convert.ToString(situation, 2).PadLeft(8, '0');
		}

		/// <summary>
		/// Makes draw info for this tile, with the picture turned by the rotation.
		/// </summary>
		public TileDrawInfo MakeDrawInfo(Rect tilePos)
		{
			TileDrawInfo tdi = this.ambiguousType.MakeDrawInfo(tilePos);
			// V1..V4 are top-left, top-right, bottom-left, bottom-right; each quarter turn gives
			// every corner the texture coordinates of the corner before it clockwise.
			for (int i = 0; i < (int)this.rotation; i++)
			{
				Vec2 t = tdi.Quad.V1.Tex;
				tdi.Quad.V1.Tex = tdi.Quad.V3.Tex;
				tdi.Quad.V3.Tex = tdi.Quad.V4.Tex;
				tdi.Quad.V4.Tex = tdi.Quad.V2.Tex;
				tdi.Quad.V2.Tex = t;
			}
			return tdi;
		}

		/// <summary>The situation, 0 to 255, that this type serves.</summary>
		public int SituationCodeInt
		{
			get { return this.situation; }
		}

		/// <summary>The rotation of the picture.</summary>
		public TypeRotation Rotation
		{
			get { return this.rotation; }
		}

		/// <summary>The ambiguous type this is a variant of.</summary>
		public AmbiguousType<TGeneral> AmbiguousType
		{
			get { return this.ambiguousType; }
		}

		/// <summary>The general type this type belongs to.</summary>
		public TGeneral GeneralType
		{
			get { return this.ambiguousType.GeneralType; }
		}

		/// <remarks />
		public Texture Texture
		{
			get { return this.ambiguousType.Picture.Texture; }
		}

		/// <remarks />
		public TextureMode TextureMode
		{
			get { return this.ambiguousType.Picture.TextureMode; }
		}
	}
}
