namespace Ixmeno.Particles.Dim2
{
	using Ixmeno.Animation;
	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Graphics;
	using Ixmeno.Geometry;

	/// <summary>
	/// A particle with an animated picture.
	/// </summary>
	public class AnimatedParticle : ParticleEx
	{
		/// <summary>
		/// The animation used by this particle.
		/// </summary>
		public AnimatedPicture Animation;

		/// <summary>
		/// The offset of this animation from the start of the particle's lifetime.
		/// </summary>
		public int AnimationOffset;

		/// <summary>
		/// The size of the display of the animation, in perceived pixels.
		/// Set to Vector.Empty to use the size of the current frame of the animation.
		/// </summary>
		public Vector Size = Vector.Empty;

		/// <summary>
		/// Whether to play the animation once and end when it finishes.
		/// </summary>
		public bool SingleLoop = true;

		/// <summary>
		/// Creates an animated particle.
		/// </summary>
		public AnimatedParticle()
		{
			// The single blank frame gives Draw a frame to read when no animation has been
			// assigned.
			Picture blank = new Picture();
			blank.Texture = null;
			blank.Source = (Rect)IntRect.Empty;
			blank.Color = (IntColor)System.Drawing.Color.White;
			blank.Size = new Vector(0, 0);
			this.Animation = new AnimatedPicture(new Picture[] {blank}, 0);
		}

		/// <summary>
		/// Draws this particle at the specified time.
		/// </summary>
		/// <param name="dis">The device to draw with.</param>
		/// <param name="time">The time to draw this particle at.</param>
		public override void Draw(Ixmeno.Graphics.Display dis, int time)
		{
			if (this.IsDead(time))
				return;

			// Animation time is measured from AnimationOffset, so frames start when the offset
			// elapses.
			Picture curPic = this.Animation.GetPictureFromTime(time - this.AnimationOffset);
			Vector renderLoc = this.Location.Interpolate(time);
			// An empty Size means the current frame's own size is drawn.
			Rect rect = new Rect(renderLoc, this.Size == Vector.Empty ? curPic.Size : this.Size);
			// DrawCenter is a fraction of the size, so (0.5, 0.5) centers the rect on the
			// location.
			rect.Location -= Vector.ComponentMultiply(rect.Size, this.DrawCenter);
			dis.State.SetToPicture(curPic);
			dis.Draw(new Quad(rect, this.Depth, 0, 0, (Angle)this.Rot.Interpolate(time), this.RotCenter, new IntColor((byte)this.Alpha.Interpolate(time), this.Color.R, this.Color.G, this.Color.B) * curPic.Color, curPic.Source));
		}

		/// <summary>
		/// Checks if this particle is dead.
		/// </summary>
		/// <param name="time">The time to check.</param>
		/// <returns>Whether the particle is dead.</returns>
		public override bool IsDead(int time)
 		{
			// With SingleLoop, the particle dies once one full pass has played, that is at the
			// offset plus the interval times the frame count.
			return base.IsDead(time) || (this.SingleLoop && !(time < AnimationOffset + this.Animation.Interval * this.Animation.FrameCount));
		}
	}
}
