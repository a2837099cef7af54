namespace Halfling.Graphics
{
	/// <summary>
	/// A texture that can be rendered to (see <see cref="GraphicsManager.PushRenderTarget(RenderTarget)"/>).
	/// </summary>
	public abstract class RenderTarget : Texture
	{
		protected RenderTarget(CreationParameters createParams, PerformanceMode perfMode)
			: base(createParams, perfMode)
		{
		}
	}
}
