/*
 * Pin that holds one polyject's physics body to a fixed point with a hinge joint. Moving the nail
 * moves the joint anchor, then updates the pin's manager rectangle and, if the nail is already in
 * game.Pins, its grid entry. Renaming a polyject rebuilds the joint on the new body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Graphics;
using Physics2DDotNet.Joints;
using Ixmeno.Geometry.Dim2;
using Caves.Editor;
using Ixmeno.Serialization;
using DorsaTor;
using Caves.Game.Polyjects;
using Ixmeno.Vcr;

namespace Caves.Game.Pins
{
    internal class Nail : Pin
    {
        /// <summary>
        /// Texture shared by all nails and loaded on first draw.
        /// </summary>
        private static Texture tex;

        /// <summary>
        /// Held as a recorded value, so changes to the nailed polyject go through the VCR.
        /// </summary>
        private RecordedValue<Polyject> pj;
        private FixedHingeJoint joint;

        public Nail(Game game, Polyject pj) : base(game)
        {
			this.pj = new RecordedValue<Polyject>(game.Vcr, pj);
            var body = getBody(pj);
            // The anchor starts at Vector.Empty, and Pin.Clone moves clones into place by
            // translating them by Location. Softness starts at 0.
            this.joint = new FixedHingeJoint(body, Vector.Empty, new Physics2DDotNet.Lifespan(), game.Vcr) { Softness = 0 };
        }

		public override void Translate(Vector v)
		{
			joint.Translate(v);
			Update();
			if (game.Pins.Contains(this))
				game.Pins.Refresh(this);
		}
		public override void TranslateLocal(Polyject pj, Vector v)
		{
			joint.TranslateLocal(getBody(pj), v);
			Update();
			if (game.Pins.Contains(this))
				game.Pins.Refresh(this);
		}

		public override Vector Location
        {
            get { return joint.Anchor; }
        }

        #region Editable

        [Editable(Name = "Softness", Tooltip = "The softness of the nail, affecting how far objects can move away from the nail.",
            Group = PropertyGroup.Physics, MinValue = 0, MaxValue = 1, Fraction = 0.000001)]
		[Optional]
		[Cloneable]
		[Serial]
        public double Softness { get { return joint.Softness; } set { joint.Softness = (float)value; } }

        #endregion

        public Polyject Polyject { get { return pj.Value; } }
		public override IEnumerable<Polyject> Polyjects
        {
            get { yield return pj.Value; }
        }

        public override void UpdateToRenamedPolyjects(IDictionary<Polyject, Polyject> renamedPjs)
        {
			if (renamedPjs.ContainsKey(pj.Value))
				pj.Value = renamedPjs[pj.Value];
			var body = getBody(pj.Value);
			// The old joint is replaced rather than retargeted; the new one keeps the old anchor
			// and softness.
			this.joint = new FixedHingeJoint(body, joint.Anchor, new Physics2DDotNet.Lifespan(), game.Vcr) { Softness = joint.Softness };
		}

        protected override Texture getTexture()
        {
            if (tex == null)
                tex = app.Display.CreateTexture("Data\\Gui\\nail.png");
            return tex;
        }

        protected override void serializeDerived(Ixmeno.Serialization.Serializer s, SerialWriter stream)
        {
            s.GenericSerialize(stream, "Type", PinType.Nail);
            // Only the type tag and the polyject's ID are written here; Pin.Serialize has already
            // dumped the members, Softness among them, and the position.
            s.GenericSerialize(stream, "Polyject", pj.Value.UniqueID);
        }
		protected override Pin getDerivedClone(Game into)
		{
			// Returns a bare nail anchored at Vector.Empty; Pin.Clone then copies the members and
			// moves it into place.
			return new Nail(into, pj.Value);
		}
	}
}
