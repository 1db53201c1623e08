/*
 * Pins two polyjects together with a physics hinge joint. The polyject references are recorded
 * values in the game's Vcr. Moving the hinge moves the joint and refreshes the hinge's entry in
 * the pin manager. When polyjects are replaced, the joint is rebuilt on the new bodies with the
 * same location and softness. Serialization writes only the pin type and both polyjects' unique
 * IDs.
 */
using System;
using System.Collections.Generic;
using Ixmeno;
using Ixmeno.Serialization;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using DorsaTor;
using Ixmeno.Vcr;
using Physics2DDotNet;
using Physics2DDotNet.Joints;
using Caves.Editor;
using Caves.Game.Polyjects;

namespace Caves.Game.Pins
{
	class Hinge : Pin
	{
		public Hinge(Game game, Polyject pj1, Polyject pj2) : base(game)
		{
			this.pj1 = new RecordedValue<Polyject>(game.Vcr, pj1);
			this.pj2 = new RecordedValue<Polyject>(game.Vcr, pj2);
			Body b1 = getBody(pj1);
			Body b2 = getBody(pj2);
			// The joint starts at the empty vector with zero softness.
			joint = new HingeJoint(b1, b2, (AdvanceMath.Vector2D)Vector.Empty, new Lifespan(), game.Vcr) { Softness = 0 };
		}

		public override void Translate(Vector v)
		{
			joint.Translate(v);
			Update();
			// The refresh applies only to a hinge that is already registered with the pin manager.
			if(game.Pins.Contains(this)) game.Pins.Refresh(this);
		}

		public override void TranslateLocal(Polyject pj, Vector v)
		{
			joint.TranslateLocal(getBody(pj), v);
			Update();
			if(game.Pins.Contains(this)) game.Pins.Refresh(this);
		}

		public override Vector Location
		{
			get { return joint.Location; }
		}

		/// <summary>
		/// The editor limits softness to the range 0 to 1 in steps of 0.000001, and the setter
		/// stores the value as a float.
		/// </summary>
		[Serial, Editable(Name = "Softness", Group = PropertyGroup.Physics, MinValue = 0, MaxValue = 1, Tooltip = "The softness of the hinge, affecting how far objects can move away from the hinge.", Fraction = 0.000001), Optional, Cloneable]
		public double Softness
		{
			get { return joint.Softness; }
			set { joint.Softness = (float)value; }
		}

		public Polyject Polyject1
		{
			get { return pj1.Value; }
		}

		public Polyject Polyject2
		{
			get { return pj2.Value; }
		}

		public override IEnumerable<Polyject> Polyjects
		{
			get { yield return pj1.Value; yield return pj2.Value; }
		}

		public override void UpdateToRenamedPolyjects(IDictionary<Polyject, Polyject> renamedPjs)
		{
			// This might have been changed while polyjects are undergoing modification. Update to the modifieds.
			if(renamedPjs.ContainsKey(pj1.Value))
				pj1.Value = renamedPjs[pj1.Value];
			if(renamedPjs.ContainsKey(pj2.Value))
				pj2.Value = renamedPjs[pj2.Value];
			Body b1 = getBody(pj1.Value);
			Body b2 = getBody(pj2.Value);
			// A new joint is built because the bodies may have changed; it keeps the old joint's
			// location and softness.
			joint = new HingeJoint(b1, b2, joint.Location, new Lifespan(), game.Vcr) { Softness = joint.Softness };
		}

		protected override Texture getTexture()
		{
			if(tex == null) tex = app.Display.CreateTexture("Data\\Gui\\hinge.png");
			return tex;
		}

		protected override void serializeDerived(Serializer s, SerialWriter stream)
		{
			s.GenericSerialize(stream, "Type", PinType.Hinge);
			s.GenericSerialize(stream, "Polyject1", pj1.Value.UniqueID);
			s.GenericSerialize(stream, "Polyject2", pj2.Value.UniqueID);
		}

		protected override Pin getDerivedClone(Game into)
		{
			return new Hinge(into, pj1.Value, pj2.Value);
		}
		
		private static Texture tex;
		private RecordedValue<Polyject> pj1;
		private RecordedValue<Polyject> pj2;
		/// <summary>
		/// PinManager reads this field by reflection under the name joint, so renaming it breaks
		/// adding and removing pins.
		/// </summary>
		private HingeJoint joint;
	}
}
