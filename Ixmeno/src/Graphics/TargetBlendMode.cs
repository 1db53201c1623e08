namespace Ixmeno.Graphics
{
	/// <summary>
	/// How drawn colors (source) are combined with the render target (destination).
	/// </summary>
	public enum TargetBlendMode
	{
		/// <summary>Alpha blending: src * srcAlpha + dest * (1 - srcAlpha).</summary>
		Opaque = 0,
		/// <summary>The source replaces the destination.</summary>
		Transparent,
		/// <summary>src + dest.</summary>
		Lighten,
		/// <summary>dest - src.</summary>
		Multiply,
		/// <summary>src - dest.</summary>
		Difference,
		/// <summary>src * dest.</summary>
		Invert,
		/// <summary>Adds the source to the destination (Lighten).</summary>
		AdesAdd = Lighten,
		/// <summary>Subtracts the source from the destination (Multiply).</summary>
		AinvDesAdd = Multiply,
		/// <summary>Multiplies the destination by the source (Invert).</summary>
		Normal = Invert,
	}
}
