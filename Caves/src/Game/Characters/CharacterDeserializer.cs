/*
 * Rebuilds serialized characters for the Serializer: each one is created for the given game,
 * positioned, filled from the stream and then added to the game's characters.
 */
using System;
using Ixmeno;
using Ixmeno.Serialization;
using DorsaTor;
using Ixmeno.Geometry.Dim2;

namespace Caves.Game.Characters
{
	/// <summary>
	/// Custom deserializer for characters.
	/// </summary>
	class CharacterDeserializer : IGenericDeserializer
	{
		public CharacterDeserializer(Game game)
		{
			this.game = game;
		}

		public bool CanDeserialize(Serializer s, Type type)
		{
			return type == typeof(Character);
		}

		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
		{
			Character c;
			// Construction and setup are kept out of the game's Vcr recording; only the final add
			// to the character list happens outside that block.
			using(game.Vcr.SuppressRecording())
			{
				c = new Character(game);
				c.Translate(s.GenericDeserialize<Vector>(stream, "LinearPosition"));
				s.GenericFill(c, stream, "", false);
				c.Update();
			}
			game.Characters.Add(c);
			return c;
		}

		private Game game;
	}
}
