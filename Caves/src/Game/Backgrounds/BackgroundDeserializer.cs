/*
 * Rebuilds a Background from a serialized stream for the generic serializer and registers it in
 * the game's background collection. Construction, member fill and positioning run with VCR
 * recording suppressed, so only the final Add to game.Backgrounds happens outside that scope.
 */
using System;
using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Game.Units;
using Caves.Game.Textures;
using Ixmeno.Graphics;
using Ixmeno.Geometry;

namespace Caves.Game.Backgrounds
{
    internal class BackgroundDeserializer : IGenericDeserializer
    {
        private Game game;

        public BackgroundDeserializer(Game game)
        {
            this.game = game;
        }

		public bool CanDeserialize(Serializer s, Type type)
		{
			return type == typeof(Background);
		}
		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
		{
			Background b;
			using (game.Vcr.SuppressRecording())
			{
				var tk = s.GenericDeserialize<TextureKey>(stream, "TextureKey");
				b = new Background(game, tk);
				s.GenericFill(b, stream);
				b.Translate(s.GenericDeserialize<Vector>(stream, "LinearPosition"));
			}
			game.Backgrounds.Add(b);
			return b;
		}
	}
}
