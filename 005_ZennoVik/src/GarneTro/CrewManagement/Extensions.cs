/*
 * Grid helpers for the four TravelDirection values: Opposite gives the reverse direction and
 * AtDirection gives the adjacent cell one step that way, with Up decreasing Y. Any other value
 * throws InvalidOperationException.
 */
using System;
using Halfling.Geometry;

namespace ZennoVik.Ships.Crew
{
	static class Extensions
	{
		public static TravelDirection Opposite(this TravelDirection dir)
		{
			switch (dir)
			{
			case TravelDirection.Up: return TravelDirection.Down;
			case TravelDirection.Left: return TravelDirection.Right;
			case TravelDirection.Right: return TravelDirection.Left;
			case TravelDirection.Down: return TravelDirection.Up;
			default: throw new InvalidOperationException("Unknown TravelDirection '" + dir + "'.");
			}
		}

		/// <summary>
		/// For example cell (4,7) with Up gives (4,6), with Left (3,7) and with Down (4,8).
		/// </summary>
		public static Halfling.Geometry.IntVector2D AtDirection(this IntVector2D cell, TravelDirection dir)
		{
			switch (dir)
			{
			case TravelDirection.Up: return new Halfling.Geometry.IntVector2D(cell.X, cell.Y - 1);
			case TravelDirection.Left: return new Halfling.Geometry.IntVector2D(cell.X - 1, cell.Y);
			case TravelDirection.Right: return new Halfling.Geometry.IntVector2D(cell.X + 1, cell.Y);
			case TravelDirection.Down: return new Halfling.Geometry.IntVector2D(cell.X, cell.Y + 1);
			default: throw new InvalidOperationException("Unknown TravelDirection '" + dir + "'.");
			}
		}
	}
}
