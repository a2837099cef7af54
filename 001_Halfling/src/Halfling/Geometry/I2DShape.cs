/*
 * Adds axis side-of-line tests to shapes, plus bounded shapes exposing a bounding rectangle and
 * center.
 */
namespace Halfling.Geometry
{
	public interface I2DShape : IShape
	{
		bool IsLeftOf(float x);

		bool IsRightOf(float x);

		bool IsAbove(float y);

		bool IsBelow(float y);
	}

	public interface IBounded2DShape : I2DShape
	{
		Rect BoundingRect
		{
			get;
		}

		Vector2D Center
		{
			get;
		}
	}
}
