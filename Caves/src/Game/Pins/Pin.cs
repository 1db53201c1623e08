/*
 * Base for markers attached to polyjects, drawn as a 32 by 32 textured quad at Location and kept
 * in a unit manager through managerPos. Subclasses supply the location, the movement, the texture,
 * the serialization of their own data and a bare clone. Update has to follow any movement so that
 * managerPos stays centred on Location. Rotation about a point becomes a translation of the
 * location, and cloning and serialization combine the base steps with the subclass hooks.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Game.Units;
using Ixmeno.Graphics;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Geometry;
using Caves.Editor;
using Ixmeno.Vcr;
using Caves.Game.Physics;
using System.Reflection;
using Caves.Game.Polyjects;
using Physics2DDotNet;
using Ixmeno.Serialization;
using DorsaTor;
using Caves.Game.Textures;

namespace Caves.Game.Pins
{
    internal abstract class Pin : IGameObject, IUnit, IGenericSerializable
    {
        public const double PinWidth = 32;
        public const double PinHeight = 32;

        #region Members

        protected Game game;
        protected App app;
        /// <summary>
        /// The rectangle the unit manager sees as this pin's position: its size is set in the
        /// constructor and Update moves its centre.
        /// </summary>
        protected Rect managerPos = Rect.Empty;

        #endregion

        public Pin(Game game)
        {
            this.game = game;
            this.app = game.App;
            managerPos.Size = new Vector(PinWidth, PinHeight);
        }

        public void Draw()
        {
            // Drawn opaque when the Pins filter is on, and at alpha 100 when it is off.
            IntColor color = (game.FilterSettings.Pins ? new IntColor(255, 255, 255, 255) : new IntColor(100, 255, 255, 255));
            Rect absPos = new Rect();
            absPos.Size = new Vector(PinWidth, PinHeight);
            absPos.Center = Vector.Empty;
            Texture tex = getTexture();

            app.Display.State.SetToPicture(tex);
            // The quad is built around the origin and placed by the world transform, so only the
            // transform depends on Location.
            app.Display.State.WorldTransform = Matrix.Translation(Location);
            app.Display.Draw(new Quad(absPos, color, tex.SourceRect));
        }
        void IUnit.Draw(Ixmeno.Graphics.Display dis, int animationTime)
        {
            Draw();
        }

        public void Update()
        {
            managerPos.Center = Location;
        }

        public abstract void Translate(Vector v);
        public abstract void TranslateLocal(Polyject pj, Vector v);

        public void RotateAround(Vector v, Angle r)
        {
            // Rotation becomes a translation, the rotated location minus the current one: a
            // Location of (10, 0) that rotates to (0, 10) passes on (-10, 10).
            Translate(Location.RotateAround(v, r) - Location);
        }
        public void RotateAroundLocal(Polyject pj, Vector v, Angle r)
        {
            TranslateLocal(pj, Location.RotateAround(v, r) - Location);
        }

        public abstract IEnumerable<Polyject> Polyjects { get; }

		public abstract void UpdateToRenamedPolyjects(IDictionary<Polyject, Polyject> renamedPjs);
		public abstract Vector Location { get; }
		protected abstract Texture getTexture();
		IBoundedShape IUnit.Position
        {
            get { return (IBoundedShape)managerPos; }
        }

        public void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
        {
            // Writes in this order: the member dump, then LinearPosition, then the subclass
            // fields.
            s.GenericDump(this, stream);
			s.GenericSerialize(stream, "LinearPosition", Location);
			serializeDerived(s, stream);
		}
		protected abstract void serializeDerived(Serializer s, SerialWriter stream);

		public Pin Clone(Game into = null)
		{
			// With no target game the clone goes into this pin's game.
			Pin pin = getDerivedClone(into ?? game);
			// Copying and placing run with recording suppressed, so building the clone leaves no
			// VCR entries. Translating by Location moves a clone whose anchor starts at
			// Vector.Empty, as a Nail's does, onto the original's location.
			using (pin.game.Vcr.SuppressRecording())
			{
				AutoCloner.CopyMembers(this, pin);
				pin.Translate(Location);
			}
			return pin;
		}
		protected abstract Pin getDerivedClone(Game into);

		#region IGameObject

		Game IGameObject.Game
        {
            get { return game; }
        }
        Rect IGameObject.BoundingRect
        {
            get { return new Rect { Size = new Vector(PinWidth, PinHeight), Center = Location }; }
        }
        Vector IGameObject.Centroid
        {
            get { return Location; }
        }
        /// <summary>
        /// Rotating in place does nothing for a pin.
        /// </summary>
        void IGameObject.Rotate(Angle r)
        { }
        IGameObject IGameObject.Clone(Game into)
        {
            return Clone(into);
        }

        IEnumerable<TextureKey> IGameObject.UsedTextures
        {
            // A pin reports no textures.
            get { yield break; }
        }

        #endregion

        protected Body getBody(Polyject pj)
        {
            Type t = pj.GetType();
            // Reads the polyject's private body field through reflection.
            FieldInfo fi = t.GetField("body", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Body)fi.GetValue(pj);
        }
    }
}
