/*
 * Draws a picture as one quad at Position, rotated by Rot about RotCenter and tinted by the fade
 * color for the given time.
 */
using Ixmeno.Graphics;
using Ixmeno.Geometry.Dim2;

namespace Ixmeno.Particles.Dim2;

public class FadingPictureParticle : FadingParticle
{
	public Picture Picture;
	public Rect Position;
	public Direction Rot = 0;
	//Default Rotation Center
	public Vector RotCenter = new Vector();
	public float Depth;

	public override void Draw(Display dis, int time)
	{
		dis.State.SetToPicture(Picture);
		Quad q = new Quad(Position, Depth, 0, 0, Rot, RotCenter, getColor(time), Picture.Source);
		dis.Draw(q);
	}
}
