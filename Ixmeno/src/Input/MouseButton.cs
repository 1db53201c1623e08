namespace Ixmeno.Input
{
	/// <summary>A button on the mouse.</summary>
	public enum MouseButton
	{
		/// <remarks />
		Left,
		/// <remarks />
		Right,
		/// <remarks />
		Middle
	}
}
