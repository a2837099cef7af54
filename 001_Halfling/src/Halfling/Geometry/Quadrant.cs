/*
 * Names the four quadrants, listed clockwise starting from the top left.
 */
namespace Halfling.Geometry
{
	public enum Quadrant
	{
		TopLeft,
		TopRight,
		BottomRight,
		BottomLeft
	}
}
