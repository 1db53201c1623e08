namespace Ixmeno.Graphics
{
	/// <summary>
	/// Names a property of a RenderState, one per property.
	/// </summary>
	public enum RenderStateProperty
	{
		Texture,
		TextureMode,
		LightEnable,
		AmbientLightColor,
		WorldTransform,
		ViewTransform,
		ProjectionTransform,
		Clipper,
		RenderTarget,
		TargetBlendMode,
		ColorWritingEnable,
		DepthWritingEnable,
		DepthTestingEnable,
		StencilWritingEnable,
		StencilTestingEnable,
		StencilReference,
		StencilComparison,
		StencilWriteMask,
		StencilTestMask,
	}
}
