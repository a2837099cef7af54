/*
 * Binary tree node holding a draw-all flag and two child nodes.
 */
namespace Halfling.Game.Maps
{
	public class MapDrawInfo
	{
		internal bool drawAll;
		internal MapDrawInfo child1, child2;
	}
}
