using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixmeno.Graphics;
using DorsaTor;
using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;
using Ixmeno.TreeData;

namespace Ixmeno.Game.Maps.Terrain
{
	/// <summary>
	/// Represents the general type of a terrain, containing elements to build the terrain from a group of unambiguous types.
	/// </summary>
	[DeserializeOnce]
	public class GeneralType<TGeneral> where TGeneral : GeneralType<TGeneral>
	{
		private string name;
		private List<AmbiguousType<TGeneral>> ambiguousTypes;
		/// <summary>
		/// One list per situation code, indexed 0 to 255; makeUnambiguousTypes fills every slot and
		/// throws if any stays empty, so lookups by situation never see an empty list once
		/// construction succeeds.
		/// </summary>
		private List<UnambiguousType<TGeneral>>[] unambiguousTypes = new List<UnambiguousType<TGeneral>>[256];
		private List<string> blendList;

		/// <summary>Initializes a new instance of the GeneralType class.</summary>
		/// <param name="name">The text to identify the general type.</param>
		/// <param name="ambiguousTypes">An enumeration of ambiguous types for the general type.</param>
		/// <param name="blendableTypes">An enumeration of string-based names of general types that the blend outside borders will be drawn for when blending.</param>
		public GeneralType(string name, IEnumerable<AmbiguousType<TGeneral>> ambiguousTypes, IEnumerable<string> blendableTypes)
		{
			this.name = name;
			this.ambiguousTypes = new List<AmbiguousType<TGeneral>>(ambiguousTypes);
			// Must run after ambiguousTypes is assigned, because it expands those types into the
			// per-situation lists.
			this.makeUnambiguousTypes();
			this.blendList = new List<string>(blendableTypes);
		}

		/// <summary>Initializes a new instance of the GeneralType class by deserializing it.</summary>
		/// <param name="s">The serializer used for deserialization of the instance.</param>
		/// <param name="node">The node containing the data that will provide the data to deserialize the instance.</param>
		public GeneralType(Serializer s, INode node, ProgressTracker progressTracker)
		{
			this.name = node.Name;
			if (node is Parent)
			{
				Parent parent = (Parent)node;
				Texture texture = s.TreeDeserialize<Texture>(node, "Texture");
				TextureMode textureMode = s.TreeDeserialize<TextureMode>(node, "TextureMode");
				IntColor color = s.TreeDeserialize<IntColor>(node, "Color");
				Vector sourceSize = s.TreeDeserialize<Vector>(node, "SourceSize");
				Vector sourceInitBuffer = s.TreeDeserialize<Vector>(node, "SourceInitBuffer");
				Vector sourceBuffer = s.TreeDeserialize<Vector>(node, "SourceBuffer");
				// The ambiguous types share one texture, mode, colour and cell geometry; each
				// entry gives only its row and column on the sheet.
				List ambiguousTypeList = parent["AmbiguousTypes"] as List;

				if (ambiguousTypeList != null)
				{
					this.ambiguousTypes = new List<AmbiguousType<TGeneral>>(ambiguousTypeList.Count);
					foreach (IListedNode listedAmbiguousType in ambiguousTypeList)
					{
						Node nodeAmbiguousType = (Node)listedAmbiguousType;
						int row = s.TreeDeserialize<int>(nodeAmbiguousType, "Row");
						int col = s.TreeDeserialize<int>(nodeAmbiguousType, "Col");
						Picture source = new Picture(texture,
													 textureMode,
													 color,
													 Vector.Empty,
													 new Rect(sourceInitBuffer.X + col * (sourceSize.X + sourceBuffer.X),
															  sourceInitBuffer.Y + row * (sourceSize.Y + sourceBuffer.Y),
															  sourceSize.X,
															  sourceSize.Y));
						string sitCode = s.TreeDeserialize<string>(nodeAmbiguousType, "SituationCode");
						string rotCode = s.TreeDeserialize<string>(nodeAmbiguousType, "RotationCode");
						// The cast to TGeneral holds because of the self-referencing constraint on
						// the class.
						this.ambiguousTypes.Add(new AmbiguousType<TGeneral>((TGeneral)this, source, sitCode, rotCode));
					}
					this.makeUnambiguousTypes();
				}
				else
					throw new DeserializeException("Unable to deserialize a GeneralType from node at path \"" + node.FullPath + "\".");
				// BlendsWith is read after the types are built, so a missing or bad type list
				// throws before it is reached.
				this.blendList = s.TreeDeserialize<List<string>>(node, "BlendsWith");
			}
			else
				throw new DeserializeException("Unable to deserialize a GeneralType from node at path \"" + node.FullPath + "\".");
		}

		/// <summary>Gets a 32-bit integer that is the hash code of this General Type.</summary>
		public override int GetHashCode()
		{
			int hash = 0;
			foreach (AmbiguousType<TGeneral> ambiguousType in this.ambiguousTypes)
				hash = (hash + 1) ^ ambiguousType.GetHashCode();
			return hash;
		}

		/// <summary>Gets the text that identifies this instance of General Type.</summary>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Gets a ReadOnlyCollection of the unambiguous types of a given situation.
		/// </summary>
		/// <param name="situation">Object</param>
		/// <returns>ReadOnly collection of unambiguous types.</returns>
		public ReadOnlyCollection<UnambiguousType<TGeneral>> GetUnambiguousTypes(int situation)
		{
			// situation must be within 0 to 255 or the array index throws.
			return this.unambiguousTypes[situation].AsReadOnly();
		}

		/// <summary>
		/// Returns an unambiguous type within a given situation, chosen at random.
		/// </summary>
		/// <param name="situation">Object</param>
		/// <param name="rand">Random number generator used to pick a type</param>
		/// <returns>Unambiguous type</returns>
		public UnambiguousType<TGeneral> GetRandomUnambiguousType(int situation, Rand rand)
		{
			List<UnambiguousType<TGeneral>> unambiguousTypes = this.unambiguousTypes[situation];
			// PickInt32 is given an inclusive upper bound here, Count - 1, so every variant can be
			// chosen; the list is never empty after construction.
			return unambiguousTypes[rand.PickInt32(0, unambiguousTypes.Count - 1)];
		}

		/// <summary>
		/// Gets a ReadOnlyCollection containing the ambiguous types that make up this general type. This is not the same as the number of unambiguous types.
		/// </summary>
		public ReadOnlyCollection<AmbiguousType<TGeneral>> AmbiguousTypes
		{
			get { return this.ambiguousTypes.AsReadOnly(); }
		}

		/// <summary>
		/// Tells whether or not this GeneralType blends with another GeneralType when a map is blended.
		/// </summary>
		/// <param name="type">GeneralType</param>
		/// <returns>True or False</returns>
		public bool BlendsWith(TGeneral type)
		{
			// A type never blends with itself, even if its own name is in the blend list.
			return (this != type) && this.blendList.Contains(type.Name);
		}

		/// <summary>
		/// Gets a ReadonlyCollection containing strings that name types that this type should draw its outside borders for when blending.
		/// </summary>
		public ReadOnlyCollection<string> BlendableTypes
		{
			get { return this.blendList.AsReadOnly(); }
		}

		/// <summary>Gets the depth value for the tile that matches this type.</summary>
		protected internal virtual float getTileDepth()
		{
			return 0.0f;
		}

		// Makes all of the unambiguous types that make up this general type
		private void makeUnambiguousTypes()
		{
			// Lists are recreated before filling, so a second call starts from empty lists rather
			// than adding duplicates.
			for (int i = 0; i < this.unambiguousTypes.Length; i++)
				this.unambiguousTypes[i] = new List<UnambiguousType<TGeneral>>();
			foreach (AmbiguousType<TGeneral> ambType in this.ambiguousTypes)
			{
				foreach (UnambiguousType<TGeneral> unambType in ambType.MakeUnambiguousTypes())
					this.unambiguousTypes[unambType.SituationCodeInt].Add(unambType);
			}

			// Every one of the 256 neighbourhood situations needs at least one variant; otherwise
			// random selection for that situation would have nothing to pick.
			for (int i = 0; i < 256; i++)
			{
				if (this.unambiguousTypes[i].Count == 0)
					throw new System.InvalidOperationException("No unambiguous types were generated for situation '" + UnambiguousType<TGeneral>.IntToSitCode(i) + "'.");
			}
		}
	}
}
