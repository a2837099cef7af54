using System;

namespace Halfling.Geometry
{
	public partial struct Rect
	{
		/// <summary>
		/// The smallest rectangle that holds both <paramref name="a"/> and <paramref name="b"/>.
		/// </summary>
		public static Rect BoundRects(Rect a, Rect b)
		{
			float left = Math.Min(a.Left, b.Left);
			float top = Math.Min(a.Top, b.Top);
			float right = Math.Max(a.Right, b.Right);
			float bottom = Math.Max(a.Bottom, b.Bottom);
			return new Rect(left, top, right - left, bottom - top);
		}
	}
}
