namespace Ixmeno.Graphics
{
	/// <summary>
	/// How the stencil reference is compared with the stencil buffer for a pixel to pass.
	/// </summary>
	public enum StencilComparison
	{
		Equal = 0,
		NotEqual,
		Less,
		LessOrEqual,
		Greater,
		GreaterOrEqual,
	}
}
