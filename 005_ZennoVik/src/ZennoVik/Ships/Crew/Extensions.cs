namespace ZennoVik.Ships.Crew {
	using System;
	using Halfling.Geometry;

	/// <summary>A class to hold general-use extension methods specific to Star-Wright, particularly crew-related ones.</summary>
	internal static class Extensions {
		#region TravelDirection Extensions
		/// <summary>Gets the opposite direction of this travel direction.</summary>
		/// <param name="dir">The travel direction to get the opposite of.</param>
		/// <returns>The opposite direction.</returns>
		public static TravelDirection Opposite(this TravelDirection dir) {
			switch (dir) {
				case TravelDirection.Up:
					return TravelDirection.Down;
				case TravelDirection.Left:
					return TravelDirection.Right;
				case TravelDirection.Right:
					return TravelDirection.Left;
				case TravelDirection.Down:
					return TravelDirection.Up;
				default:
					throw new InvalidOperationException(String.Format("Unknown TravelDirection '{0}'.", dir));
			}
		}
		#endregion

		#region IntVector2D Extensions
		/// <summary>Gets the adjacent cell location from a given cell in a given direction.</summary>
		/// <param name="cell">The cell to go in the direction of.</param>
		/// <param name="dir">The direction.</param>
		public static IntVector2D AtDirection(this IntVector2D cell, TravelDirection dir) {
			switch (dir) {
				case TravelDirection.Up:
					return new IntVector2D(cell.X, cell.Y - 1);
				case TravelDirection.Left:
					return new IntVector2D(cell.X - 1, cell.Y);
				case TravelDirection.Right:
					return new IntVector2D(cell.X + 1, cell.Y);
				case TravelDirection.Down:
					return new IntVector2D(cell.X, cell.Y + 1);
				default:
					throw new InvalidOperationException(String.Format("Unknown TravelDirection '{0}'.", dir));
			}
		}
		#endregion
	}
}
