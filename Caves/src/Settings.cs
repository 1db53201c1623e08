/*
 * Holds user settings that are serialized automatically, with Optional values filling in fields
 * that a saved file lacks: volumes and scroll speed default to 100, and soft shadows default to
 * on. After deserialization, the nested editor settings are created if they are absent, so Editor
 * is non-null once loading has finished. GetSoftShadows picks the shadow flag for single-player or
 * co-op play.
 */
using Ixmeno;
using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;
using DorsaTor;
using Ixmeno.Geometry.Dim3;

namespace Caves
{
    [AutoSerializable]
    [DeserializeOnce]
    class Settings : IAutoDeserializable
    {
        #region IAutoDeserializable /////////////////////////////////////

        public void AfterAutoDeserialize(Serializer s)
        {
            // Editor is Optional with no default given, so a file without it can leave the field
            // null until this point.
            if (Editor == null)
                Editor = new EditorSettings();
        }
        #endregion

        [Serial, Optional(100)]
        public int SfxVolume;

        [Serial, Optional(100)]
        public int MusicVolume;

        [Serial, Optional(100)]
        public int SpeechVolume;

        [Serial, Optional(100)]
        public int ScrollSpeed;
        
        [Serial, Optional(true)]
        public bool SoftShadowsSingle;
        [Serial, Optional(true)]
        public bool SoftShadowsCoOp;
        [Serial, Optional(false)]
        public bool SuperHQ2PShadowsChanged;
        /// <summary>
        /// Med is declared first, so it is the zero value of the enum.
        /// </summary>
        public enum LightingDetailSetting
        {
            Med,
            Low,
            High
        }
        [Serial, Optional]
        public LightingDetailSetting LightingDetail;

        [Serial, Optional]
        public EditorSettings Editor;


        [AutoSerializable, DeserializeOnce]
        public class EditorSettings
        {
            /// <summary>
            /// Each field initializer matches its Optional default, so a newly constructed
            /// EditorSettings has the same values as one loaded from a file without these entries.
            /// </summary>
            [Serial, Optional(false)]
            public bool DimFiltered = false;

            [Serial, Optional(false)]
            public bool BgFilter = false;

            [Serial, Optional(false)]
            public bool CharactersPOVs = false;

            [Serial, Optional(true)]
            public bool PropBasicOpen = true;
            [Serial, Optional(true)]
            public bool PropResourcesOpen = true;
            [Serial, Optional(true)]
            public bool PropFlagsOpen = true;
            [Serial, Optional(true)]
            public bool PropPhysicsOpen = true;
            [Serial, Optional(true)]
            public bool PropLightOpen = true;
            [Serial, Optional(true)]
            public bool PropInfoOpen = true;

            [Serial, Optional(true)]
            public bool PjFilter = true;
            [Serial, Optional(true)]
            public bool CharFilter = true;
            [Serial, Optional(true)]
            public bool PinFilter = true;
        }

        /// <summary>
        /// Returns SoftShadowsSingle for single-player play and SoftShadowsCoOp otherwise.
        /// </summary>
        public bool GetSoftShadows(bool isSingleplayer)
        {
            if (isSingleplayer)
                return SoftShadowsSingle;
            else
                return SoftShadowsCoOp;
        }
    }
}
