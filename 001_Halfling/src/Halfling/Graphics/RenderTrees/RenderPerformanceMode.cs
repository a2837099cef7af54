namespace Halfling.Graphics.RenderTrees
{
	/// <summary>
	/// Whether a render tree node's geometry is batched once (static) or rebuilt every draw (dynamic).
	/// </summary>
	public enum RenderPerformanceMode
	{
		Dynamic,
		Static,

		Fast = Dynamic,
		Medium = Dynamic,
		MostPerformance = Static,
		UseHardwareCaching = Static,
	}
}
