namespace Ixmeno.Game.Units {
	using Dim2 = Ixmeno.Geometry.Dim2;
	using Graphics = Ixmeno.Graphics;
	using Ixmeno.Animation;
	using Ixmeno.Serialization;
	using DorsaTor;
	
	
	/// <summary>Represents the type of a <see cref="Unit">unit</see>.</summary>
	[AutoSerializable]
	[DeserializeOnce]
	public class UnitType {
		[Serial]
		[Alias("Animation")]
		/// <summary>The animation this unit type uses.</summary>
		protected AnimatedPicture anim;
		/// <summary>Initializes a new instance of <see cref="UnitType">UnitType</see>.</summary>
		/// <param name="anim">The animation the type uses.</param>
		public UnitType(AnimatedPicture anim) {
			this.anim = anim;
		}
		#region Graphics
		/// <summary>Draws a <see cref="Unit">unit</see> on the specified <see cref="Graphics.Display">display</see>.</summary>
		/// <param name="dis">The display to draw to.</param>
		/// <param name="pos">The screen position and size to draw the unit.</param>
		/// <param name="animTime">The point in the animation to draw the unit at.</param>
		/// <param name="rot">The rotation to draw the unit at.</param>
		public virtual void Draw(Graphics.Display dis, Dim2.Rect pos, int animTime, Ixmeno.Geometry.Angle rot) {
			// The picture for the given time sets the display state before the quad is drawn with
			// the same picture's color and source.
			Graphics.Picture pic = anim.GetPictureFromTime(animTime);
			dis.State.SetToPicture(pic);
			// The rotation centre of .5,.5 turns the unit about the middle of pos.
			dis.Draw(new Graphics.Quad(pos,0.0f,0.0,0.0,rot,new Dim2.Vector(.5,.5),pic.Color,pic.Source));
		}
		#endregion
		#region Misc
		/// <summary>Returns a random time offset used to animate the unit type.</summary>
		/// <returns>The random offset.</returns>
		public virtual int GetRandomTimeOffset() {
			// Picks an offset inside one full loop of the animation; with an interval of 100 and 4
			// frames this is 0 to 399.
			return Rand.Default.PickInt32(0,anim.Interval*anim.FrameCount-1);
		}
		#endregion
	}
}
