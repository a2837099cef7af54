namespace Halfling.Graphics
{
	/// <summary>
	/// The parts of a graphics manager's render state; a graphics manager is told which one changed.
	/// </summary>
	public enum RenderStateProperty
	{
		Shader,
		Viewport,
		Clipper,
		RenderTarget,
		TargetBlendMode,
		DepthBufferMode,
		StencilBufferMode,

		BlendMode = TargetBlendMode,
		DepthBuffer = DepthBufferMode,
		StencilBuffer = StencilBufferMode,
	}
}
