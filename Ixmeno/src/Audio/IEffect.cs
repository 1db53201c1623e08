using Ixmeno.Serialization;

namespace Ixmeno.Audio
{
	/// <summary>
	/// A sound and how to play it; saved data holding an effect is read as an <see cref="Effect"/>.
	/// </summary>
	[DeserializeAs(typeof(Effect))]
	public interface IEffect
	{
		/// <remarks />
		Sound Sound { get; }
		/// <remarks />
		double Volume { get; }
		/// <remarks />
		double Speed { get; }
	}
}
