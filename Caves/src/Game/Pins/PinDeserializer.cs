/*
 * Rebuilds Nail and Hinge pins from a stream. It reads a Type tag, maps each referenced polyject
 * ID through an optional rename table, builds the pin on those polyjects, fills its remaining
 * members and moves it to the saved LinearPosition. The construction runs with Vcr recording
 * suppressed, and the pin is then added to game.Pins. Polyjects must already be in game.Polyjects,
 * because pins look them up by ID.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Vcr;

namespace Caves.Game.Pins
{
    class PinDeserializer : IGenericDeserializer
    {
        Game game;
        /// <summary>
        /// Maps saved polyject IDs to new IDs; a null map or a missing key leaves the ID as it is.
        /// With {3:7}, a Nail saved against polyject 3 attaches to polyject 7.
        /// </summary>
        Dictionary<int, int> renamedPjs;
        public PinDeserializer(Game game, Dictionary<int, int> renamedPjs)
        {
            this.game = game;
            this.renamedPjs = renamedPjs;
        }

        #region IGenericDeserializer Members

        public bool CanDeserialize(Serializer s, Type type)
        {
            return type == typeof(Pin);
        }

        public object Deserialize(Serializer s, Ixmeno.Serialization.SerialReader stream, Type type, Ixmeno.Serialization.ProgressTracker progressTracker)
        {
            PinType pinType = s.GenericDeserialize<PinType>(stream, "Type");

            switch (pinType)
            {
                case PinType.Nail:
                    {
                        Nail pinHolder;
                        using (game.Vcr.SuppressRecording())
                        {
                            var pjID = s.GenericDeserialize<int>(stream, "Polyject");
                            if (renamedPjs != null && renamedPjs.ContainsKey(pjID))
                                pjID = renamedPjs[pjID];

                            pinHolder = new Nail(game, game.Polyjects[pjID]);

                            // Fills the pin's other serialized members using an empty name prefix,
                            // after the constructor has attached the polyjects.
                            s.GenericFill(pinHolder, stream, "");
                            pinHolder.Translate(s.GenericDeserialize<Vector>(stream, "LinearPosition"));
                        }

                        // Adding the pin happens after the suppression block has ended.
                        game.Pins.Add(pinHolder);
                        return pinHolder;
                    }

                case PinType.Hinge:
                    {
                        Hinge pinHolder;
                        using (game.Vcr.SuppressRecording())
                        {
                            var pjID1 = s.GenericDeserialize<int>(stream, "Polyject1");
                            if (renamedPjs != null && renamedPjs.ContainsKey(pjID1))
                                pjID1 = renamedPjs[pjID1];
                            // Each of the hinge's two polyject IDs is remapped on its own, so
                            // either, both or neither may be renamed.
                            var pjID2 = s.GenericDeserialize<int>(stream, "Polyject2");
                            if (renamedPjs != null && renamedPjs.ContainsKey(pjID2))
                                pjID2 = renamedPjs[pjID2];

                            pinHolder = new Hinge(game, game.Polyjects[pjID1], game.Polyjects[pjID2]);

                            s.GenericFill(pinHolder, stream, "");
                            pinHolder.Translate(s.GenericDeserialize<Vector>(stream, "LinearPosition"));
                        }
                        game.Pins.Add(pinHolder);
                        return pinHolder;
                    }
                    // Any other tag stops deserialization with an exception that names the value.
                    default:
                    throw new Exception("Unknown pin type '" + pinType + "'.");   
            }
            
        }

        #endregion
    }
}
