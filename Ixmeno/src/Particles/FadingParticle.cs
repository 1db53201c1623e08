using System.Drawing;

namespace Ixmeno.Particles;

public abstract class FadingParticle : Particle
{
	public int StartTime;
	public int FadeInDuration;
	public int InDuration;
	public int FadeOutDuration;
	public Color Color1;
	public Color Color2;
	public Color Color3;

	public override bool IsDead(int time)
	{
		// Alive up to and including the final tick of the fade-out, dead only after it.
		return time > StartTime + FadeInDuration + InDuration + FadeOutDuration;
	}

	/// <summary>
	/// Calculates the Color at a given time
	/// </summary>
	protected Color getColor(int time)
	{
		time -= StartTime;
		if (time <= 0) return Color1;
		// Example: FadeInDuration 10 at time 5 gives a factor of 0.5, halfway between Color1 and
		// Color2.
		if (time < FadeInDuration) return calcColor(Color1, Color2, (float)time / (float)FadeInDuration);
		if (time < (FadeInDuration + InDuration)) return Color2;
		// The factor is measured from the end of the steady phase, so it runs from 0 to 1 across
		// the fade-out.
		if (time < (FadeInDuration + InDuration + FadeOutDuration)) return calcColor(Color2, Color3, (float)(time - FadeInDuration - InDuration) / (float)FadeOutDuration);
		else return Color3;
	}

	/// <summary>
	/// Calculates the color between c1 and c2.
	/// </summary>
	/// <param name="factor">The location of the color between c1 and c2. 0 = c1, 1 = c2.</param>
	private Color calcColor(Color c1, Color c2, float factor)
	{
		float f1 = 1 - factor;
		// Each channel is a weighted sum of two bytes with weights adding to 1, so it stays within
		// 0..255 and the cast truncates.
		int a = (int)(f1 * c1.A + factor * c2.A);
		int r = (int)(f1 * c1.R + factor * c2.R);
		int g = (int)(f1 * c1.G + factor * c2.G);
		int b = (int)(f1 * c1.B + factor * c2.B);
		return Color.FromArgb(a, r, g, b);
	}
}
