/*
 * Rebuilds a Polyject from a serialized stream. It picks a unique ID no other polyject in the game
 * uses and records any change of ID in the renamedPjs map the caller supplies. The object is
 * built, placed, rotated, filled and updated with VCR recording suppressed, then added to
 * game.Polyjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Serialization;
using Ixmeno.Geometry;
using Ixmeno.Game.Units;
using Ixmeno.Geometry.Dim2;
using DorsaTor;
using Caves.Game.Textures;

namespace Caves.Game.Polyjects
{
    internal class PolyjectDeserializer : IGenericDeserializer
    {
        #region Members

        private Game game;
        private Dictionary<int, int> renamedPjs;

        #endregion

        public PolyjectDeserializer(Game game, Dictionary<int, int> renamedPjs)
        {
            this.game = game;
            this.renamedPjs = renamedPjs;
        }

		public bool CanDeserialize(Serializer s, Type type)
		{
			return type == typeof(Polyject);
		}
		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
		{
			TextureInfoKey tk = s.GenericDeserialize<TextureInfoKey>(stream, "TextureKey");

			UidStruct uids = s.GenericDeserialize<UidStruct>(stream);
			// String stays null when no UniqueID entry is read, so it serves as the presence flag.
			// When there is no ID, or the ID is already in use, random IDs are drawn until one is
			// free.
			int? usePj = (uids.String == null) ? default(int?) : uids.UniqueID;
			// determine random uid if none specified
			while (!usePj.HasValue || game.Polyjects.Contains(usePj.Value))
				usePj = Rand.Default.PickInt32();
			
			// add record to renamed dictionary if needed
			if (uids.String != null)
			if (renamedPjs != null)
			if (usePj.Value != uids.UniqueID)
				renamedPjs.Add(uids.UniqueID, usePj.Value);

			Polyject pj;
			using (game.Vcr.SuppressRecording())
			{
				pj = new Polyject(game, tk, usePj);
				pj.Translate(s.GenericDeserialize<Vector>(stream, "LinearPosition"));
				pj.Rotate(s.GenericDeserialize<double>(stream, "AngularPosition"));
				s.GenericFill(pj, stream);
				pj.Update();
			}
			game.Polyjects.Add(pj);
			return pj;
		}

        [AutoSerializable]
        private struct UidStruct
        {
            [Serial]
            [Alias("UniqueID")]
            [Optional]
            public int UniqueID;
            [Serial]
            [Alias("UniqueID")]
            [Optional(null)]
            public string String;
        }
    }
}
