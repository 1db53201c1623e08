/*
 * Draws a textured rectangle behind the level, offset by a parallax shift that depends on the
 * current view center. Location, parallax level and scale are held in RecordedValues tied to the
 * game's Vcr, and texture changes get hand-built undo and redo actions. Texture changes,
 * translation and scale changes all pass through Update, which recomputes the rect, and then call
 * game.Backgrounds.Refresh if this object is already in that collection. Draw and the bounding and
 * centroid properties add the same offset, ViewCenter - ViewCenter / factor, to the stored rect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Vcr;
using Ixmeno.Geometry.Dim2;
using Caves.Game.Textures;
using Caves.Editor;
using DorsaTor;
using Ixmeno.Graphics;
using Ixmeno.Serialization;

namespace Caves.Game.Backgrounds
{
    class Background : IGameObject, Ixmeno.Game.Units.IUnit, IGenericSerializable
    {
        public const int MaxParallaxLevel = 6;
        public const double MaxBackgroundSize = 10000;

        Game game;
        App app;
		Texture tex;
        TextureKey tk;
        Rect rect;
        /// <summary>
        /// Center of the background in level coordinates, before the parallax offset is added.
        /// </summary>
        RecordedValue<Vector> loc;
        RecordedValue<int> parallaxLevel;
        RecordedValue<double> scale;
        public Background(Game game, TextureKey tk)
            
        {
            this.game = game;
            app = game.App;

            loc = new RecordedValue<Vector>(game.Vcr, Vector.Empty);
            parallaxLevel = new RecordedValue<int>(game.Vcr, 0);
            scale = new RecordedValue<double>(game.Vcr, 1);
            // Only scale gets a change handler, so scale edits resize the rect here, while
            // location and parallax changes call Update through Translate.
            scale.ValueChanged += (c, e) =>
                                      {
                                          this.Update();
                                          if (game.Backgrounds.Contains(this))
                                              game.Backgrounds.Refresh(this);
                                            
                                      };
            // Must run after the RecordedValues exist, because Update reads scale and loc.
            setTextureInternal(tk);
        }

        public void Draw()
        {
            IntColor col;
            if (game.FilterSettings.Backgrounds)
                col = new IntColor(255, 255, 255, 255);
            else
                col = new IntColor(100, 255, 255, 255);

            var buffer = game.Vertices.GetBuffer(rect.Size,
                                                 -rect.Location,
                                                 col,
                                                 tex.SourceRect);

            app.Display.State.SetToPicture(tex);
            app.Display.State.TextureMode = TextureMode.Normal;
            // Shifts by ViewCenter * (1 - 1/1.2^level): level 0 gives no shift, while level 1 with
            // ViewCenter (120,0) shifts by 120 - 100 = 20.
            app.Display.State.WorldTransform = Matrix.Translation(game.ViewCenter - game.ViewCenter / GetParallaxFactor(parallaxLevel.Value));
            app.Display.Draw(buffer);
        }

        /// <summary>
        /// Clamps the effective scale so neither side exceeds MaxBackgroundSize, without changing
        /// the stored Scale. A 2000-wide texture at scale 10 would be 20000 wide, so mScale becomes
        /// 10000/2000 = 5; the height check runs after this and can lower it further.
        /// </summary>
        public void Update()
        {
            double mScale = scale.Value;
            if (mScale * tex.Size.Width > MaxBackgroundSize)
                mScale = MaxBackgroundSize / tex.Size.Width;
            if (mScale * tex.Size.Height > MaxBackgroundSize)
                mScale = MaxBackgroundSize / tex.Size.Height;
            rect.Size = (Vector)tex.Size * mScale;
            rect.Center = loc.Value;
        }

        void Ixmeno.Game.Units.IUnit.Draw(Ixmeno.Graphics.Display dis, int animationTime)
        {
            Draw();
        }

        /// <summary>
        /// Moves the stored center through the recorded value, then resizes the rect and refreshes
        /// the collection entry.
        /// </summary>
        public void Translate(Vector v)
        {
            loc.Value = loc.Value + v;
            Update();
            if (game.Backgrounds.Contains(this))
                game.Backgrounds.Refresh(this);
        }

        /// <summary>
        /// The texture is not a RecordedValue, so undo and redo are built by hand. Undo restores
        /// the old key and queues redo on the linked Vcr, and redo does the reverse, so the two can
        /// alternate. redo is declared as null first so that the undo closure can capture it before
        /// it is assigned.
        /// </summary>
        public void SetTexture(TextureKey tk)
        {
            if (this.tk != tk)
            {
                var oldTk = this.tk;
                VcrAction redo = null;
                VcrAction undo = new VcrAction(vcr2 =>
                                                   {
                                                       setTextureInternal(oldTk);
                                                       vcr2.LinkedVcr.AddActionLast(redo);
                                                   });
                redo = new VcrAction(vcr2 =>
                                                   {
                                                       setTextureInternal(tk);
                                                       vcr2.LinkedVcr.AddActionLast(undo);
                                                   });

                game.Vcr.AddActionLast(undo);
                setTextureInternal(tk);
                
            }
        }

        [Serial]
        public TextureKey TextureKey
        {
            get { return tk; }
        }

        [Editable(Name = "Parallax Lvl",
            Tooltip = "The parallax level of the background, which determines how far away it appears to be.",
            Group = PropertyGroup.Basic,
            MinValue = 0, MaxValue = MaxParallaxLevel, Fraction = 1), Cloneable, Serial, Optional]
        public int ParallaxLevel
        {
            get { return parallaxLevel.Value; }
            set
            {
                // Keeps the drawn position fixed when the level changes by translating by the
                // difference in offset. With ViewCenter (120,0) and a change from level 0 to level
                // 1, the shift grows from 0 to 20, so the background is translated by (-20,0).
                Vector beforePos = -rect.Location + game.ViewCenter - game.ViewCenter / GetParallaxFactor(parallaxLevel.Value);
                parallaxLevel.Value = value;
                Vector afterPos = -rect.Location + game.ViewCenter - game.ViewCenter / GetParallaxFactor(parallaxLevel.Value);
                game.Backgrounds.Update();
                Translate(beforePos - afterPos);
            }
        }

        [Editable(Name = "Scale", Tooltip = "The factor by which the texture size is scaled to calculate the size of the background.", Group = PropertyGroup.Basic, MinValue = 0.01, MaxValue = 100, Fraction = 0.01), Cloneable, Serial, Optional]
        public double Scale
        {
            get { return scale.Value; }
            // Setting the value fires the constructor's ValueChanged handler, which updates the
            // rect.
            set { scale.Value = value; }
        }

        public Rect Rect
        {
            get { return rect; }
        }

        Ixmeno.Geometry.Dim2.IBoundedShape Ixmeno.Game.Units.IUnit.Position
        {
            get { return Rect; }
        }

        /// <summary>
        /// Writes the object's members through GenericDump, then writes the location under
        /// LinearPosition, because no serialized property exposes it.
        /// </summary>
        public void Serialize(Ixmeno.Serialization.Serializer s, SerialWriter stream, ProgressTracker progressTracker)
        {
            s.GenericDump(this, stream);
            s.GenericSerialize(stream, "LinearPosition", loc.Value);
        }
        /// <summary>
        /// Builds a new background in the given game or in this one, copies its members, and
        /// translates it by loc from the new instance's starting value Vector.Empty. All of this
        /// happens with recording suppressed, so the clone leaves no undo entries.
        /// </summary>
        public Background Clone(Game into = null)
        {
            Background clone = new Background(into ?? game, tk);
            using (clone.game.Vcr.SuppressRecording())
            {
                AutoCloner.CopyMembers(this, clone);
                clone.Translate(loc.Value);
            }
            return clone;
        }

        Game IGameObject.Game
        {
            get { return game; }
        }

        /// <summary>
        /// Returns the rect where the background appears for the current ViewCenter rather than the
        /// stored rect, so the result changes as the view moves.
        /// </summary>
        Rect IGameObject.BoundingRect
        {
            get
            {
                var r = Rect;
                r.Center += game.ViewCenter - game.ViewCenter / GetParallaxFactor(parallaxLevel.Value);
                return r;
            }
        }

        Vector IGameObject.Centroid
        {
            get { return Rect.Center + game.ViewCenter - game.ViewCenter / GetParallaxFactor(parallaxLevel.Value); }
        }

        /// <summary>
        /// Rotation has no effect on a background, either here or in RotateAround.
        /// </summary>
        void IGameObject.Rotate(Ixmeno.Geometry.Angle r)
        {

        }

        void IGameObject.RotateAround(Ixmeno.Geometry.Dim2.Vector v, Ixmeno.Geometry.Angle r)
        {

        }

        IGameObject IGameObject.Clone(Game into)
        {
            return Clone(into);
        }

        IEnumerable<TextureKey> IGameObject.UsedTextures
        {
            get
            {
                // A background uses exactly one texture, its current key.
                yield return tk;
            }
        }

        /*
         * Internal members
         */

        void setTextureInternal(TextureKey tk)
        {
            // Applies a key without recording anything; the constructor and both SetTexture
            // closures use it. Refresh is skipped while the background is not in game.Backgrounds,
            // for example during construction.
            tex = game.Textures.GetTexture(tk);
            this.tk = tk;
            Update();
            if (game.Backgrounds.Contains(this))
                game.Backgrounds.Refresh(this);
        }

        /// <summary>
        /// Returns 1.2 raised to the level: 1 at level 0, 1.44 at level 2, and about 2.99 at
        /// MaxParallaxLevel 6.
        /// </summary>
        public static double GetParallaxFactor(int level)
        {
            return Math.Pow(1.2, level);
        }
    }
}
