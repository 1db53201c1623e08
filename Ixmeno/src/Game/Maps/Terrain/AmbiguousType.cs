namespace Ixmeno.Game.Maps.Terrain
{
	using System;
	using System.Collections.Generic;

	using Ixmeno.Geometry;
	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Graphics;
	using Ixmeno.Serialization;

	/// <summary>
	/// An ambiguous type, with no variation information added.
	/// Ambiguous types can be divided up into one or more unambiguous types.
	/// </summary>
	/// <typeparam name="TGeneral">The generic type of the general type this type belongs to.</typeparam>
	[AutoSerializable]
	[DeserializeOnce]
	public class AmbiguousType<TGeneral> : TileType where TGeneral : GeneralType<TGeneral>
	{
		/// <summary>
		/// The general type that this ambiguous type belongs to.
		/// </summary>
		[Serial, Alias("GeneralType")]
		protected readonly TGeneral generalType;

		/// <summary>
		/// The situation code of this ambiguous type.
		/// </summary>
		[Serial, Alias("SituationCode")]
		protected readonly string sitCode;

		/// <summary>
		/// The rotation code of this ambiguous type.
		/// </summary>
		[Serial, Alias("RotationCode")]
		protected readonly string rotCode;

		/// <summary>
		/// Creates a new ambiguous terrain type.
		/// </summary>
		/// <param name="generalType">The general type this type belongs to.</param>
		/// <param name="picture">The picture to use for drawing this type.</param>
		/// <param name="sitCode">The situation code.</param>
		/// <param name="rotCode">The rotation code.</param>
		public AmbiguousType(TGeneral generalType, Picture picture, string sitCode, string rotCode) : base(picture)
		{
			this.generalType = generalType;
			this.sitCode = sitCode;
			this.rotCode = rotCode;
			// Validation runs after the fields are set, but a bad code still throws before the
			// object can be used.
			validateCodes(sitCode, rotCode);
		}

		public override int GetHashCode()
		{
			// The hash covers only the codes, not the picture or the general type.
			return sitCode.GetHashCode() ^ rotCode.GetHashCode();
		}

		public override TileDrawInfo MakeDrawInfo(Rect tilePos)
		{
			TileDrawInfo tdi = base.MakeDrawInfo(tilePos);
			// Every corner gets the general type's tile depth, which replaces the depth of 0 from
			// the base quad.
			float z = this.generalType.getTileDepth();
			tdi.Quad.V1.Pos.Z = z;
			tdi.Quad.V2.Pos.Z = z;
			tdi.Quad.V3.Pos.Z = z;
			tdi.Quad.V4.Pos.Z = z;
			return tdi;
		}

		/// <summary>
		/// Generates all unambiguous types from this ambiguous type.
		/// </summary>
		/// <returns>A list of unambiguous types generated from this ambiguous type.</returns>
		public List<UnambiguousType<TGeneral>> MakeUnambiguousTypes()
		{
			List<UnambiguousType<TGeneral>> ret = new List<UnambiguousType<TGeneral>>();
			// Expansion starts at character 0 of the situation code and collects every result in
			// ret.
			this.makeUnambiguousTypes(this.sitCode, 0, ret);
			return ret;
		}

		/// <summary>
		/// Gets the situation code of this ambiguous type.
		/// </summary>
		public string SituationCode
		{
			get { return this.sitCode; }
		}

		/// <summary>
		/// Gets the rotation code of this ambiguous type.
		/// </summary>
		public string RotationCode
		{
			get { return this.rotCode; }
		}

		/// <summary>
		/// Gets the general type of this ambiguous type.
		/// </summary>
		public TGeneral GeneralType
		{
			get { return this.generalType; }
		}

		/// <summary>
		/// Each '*' splits into '0' and '1', so k wildcards give 2^k situations. Each situation
		/// yields one type for each '1' in the rotation code; "1**00000" with rotation "1100" gives
		/// 4 × 2 = 8 types.
		/// </summary>
		private void makeUnambiguousTypes(string curSit, int curChar, List<UnambiguousType<TGeneral>> ret)
		{
			// reached the end of the situation code
			if (curChar == curSit.Length)
			{
				// For each rotation that's possible, add it to the list
				if (rotCode[0] == '1')
					ret.Add(new UnambiguousType<TGeneral>(this, curSit, TypeRotation.Rot0));
				// The rotation flags follow the order 0, 90, 180, 270 degrees.
				if (rotCode[1] == '1')
					ret.Add(new UnambiguousType<TGeneral>(this, curSit, TypeRotation.Rot90));
				if (rotCode[2] == '1')
					ret.Add(new UnambiguousType<TGeneral>(this, curSit, TypeRotation.Rot180));
				if (rotCode[3] == '1')
					ret.Add(new UnambiguousType<TGeneral>(this, curSit, TypeRotation.Rot270));
				return;
			}
			// current character is part of ambiguous situation
			else if (curSit[curChar] == '*')
			{
				// generate two new situations, one with a 0 and one with a 1
				string sit0 = curSit.Substring(0, curChar) + "0" + curSit.Substring(curChar + 1, curSit.Length - curChar - 1);
				string sit1 = curSit.Substring(0, curChar) + "1" + curSit.Substring(curChar + 1, curSit.Length - curChar - 1);
				this.makeUnambiguousTypes(sit0, curChar + 1, ret);
				this.makeUnambiguousTypes(sit1, curChar + 1, ret);
				return;
			}
			// just move onto the next character
			else
				this.makeUnambiguousTypes(curSit, curChar + 1, ret);
		}

		private static void validateCodes(string sitCode, string rotCode)
		{
			// The situation code must be 8 characters of 0, 1 or *; the rotation code must be 4
			// characters of 0 or 1. The expansion indexes both codes relying on this.
			if (sitCode.Length != 8)
				throw new ArgumentException("The specified situation code must have length 8.");
			if (rotCode.Length != 4)
				throw new ArgumentException("The specified rotation code must have length 4.");

			foreach (char c in sitCode)
			{
				if (c != '0' && c != '1' && c != '*')
					throw new ArgumentException("The specified situation code may only 0, 1, and * characters.");
			}

			foreach (char c in rotCode)
			{
				if (c != '0' && c != '1')
					throw new ArgumentException("The specified rotation code may only contain 0 and 1 characters.");
			}
		}
	}
}
