using System;

namespace Halfling.Geometry
{
	public partial struct IntRect
	{
		/// <summary>
		/// Sets the location and size at once.
		/// </summary>
		public void SetBounds(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The whole-number center (X + W/2, Y + H/2); the name the callers that want integer cells use.
		/// </summary>
		public IntVector2D IntCenter
		{
			get { return new IntVector2D(X + Width / 2, Y + Height / 2); }
		}

		/// <summary>
		/// The smallest rectangle that holds both <paramref name="a"/> and <paramref name="b"/>.
		/// </summary>
		public static IntRect BoundRects(IntRect a, IntRect b)
		{
			int left = Math.Min(a.X, b.X);
			int top = Math.Min(a.Y, b.Y);
			int right = Math.Max(a.X + a.Width, b.X + b.Width);
			int bottom = Math.Max(a.Y + a.Height, b.Y + b.Height);
			return new IntRect(left, top, right - left, bottom - top);
		}
	}
}
