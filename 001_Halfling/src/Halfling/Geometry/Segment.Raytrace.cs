using System;
using System.Collections.Generic;

namespace Halfling.Geometry
{
	public partial struct Segment
	{
		#region Raytrace

		/// <summary>
		/// Adds to <paramref name="cells"/> every whole-number grid cell that the segment passes through, in order
		/// from Point1 to Point2.
		/// </summary>
		public void Raytrace(List<IntVector2D> cells)
		{
			if (cells == null)
			{
				throw new ArgumentNullException(nameof(cells));
			}

			var dx = Math.Abs(Point2.X - Point1.X);
			var dy = Math.Abs(Point2.Y - Point1.Y);

			var x = (int)Math.Floor(Point1.X);
			var y = (int)Math.Floor(Point1.Y);

			var numCells = 1;   // Starting cell is already counted
			int xDir;               // Which direction are we heading in on the X Axis?
			int yDir;               // Which direction are we heading in on the Y Axis?
			float error;
			if (dx == 0)
			{
				xDir = 0;
				error = float.PositiveInfinity;
			}
			else if (Point2.X > Point1.X)
			{
				xDir = 1;
				numCells += (int)Math.Floor(Point2.X) - x;
				error = (((float)Math.Floor(Point1.X) + 1f) - Point1.X) * dy;
			}
			else
			{
				xDir = -1;
				numCells += x - (int)Math.Floor(Point2.X);
				error = (Point1.X - (float)Math.Floor(Point1.X)) * dy;
			}

			if (dy == 0)
			{
				yDir = 0;
				error -= float.PositiveInfinity;
			}
			else if (Point2.Y > Point1.Y)
			{
				yDir = 1;
				numCells += (int)Math.Floor(Point2.Y) - y;
				error -= (((float)Math.Floor(Point1.Y) + 1f) - Point1.Y) * dx;
			}
			else
			{
				yDir = -1;
				numCells += y - (int)Math.Floor(Point2.Y);
				error -= (Point1.Y - (float)Math.Floor(Point1.Y)) * dx;
			}

			for (; numCells > 0; --numCells)
			{
				cells.Add(new IntVector2D(x, y));

				if (error > 0f)
				{
					y += yDir;
					error -= dx;
				}
				else
				{
					x += xDir;
					error += dy;
				}
			}
		}

		#endregion
	}
}
