/*
 * Layer indices with matching bit masks, each mask being 1 shifted by its index.
 */
namespace ZennoVik
{
	static class RenderLayers
	{
		public const int Ships = 1;
		public const uint ShipsMask = 2;

		public const int Grid = 2;
		public const uint GridMask = 4;
	}
}
