/*
 * Rotates the eight adjacency bits around the ring of neighbours.
 */
using Halfling.Geometry;

namespace ZennoVik.Ships.Parts {
	static class Extensions {
		/// <summary>
		/// Each quarter turn moves bits two places left, wrapping: 192 with rot 1 gives 3. Negative
		/// rot falls to default, unchanged.
		/// </summary>
		public static AdjacencyFlags Rotate(this AdjacencyFlags flags, int rot)
		{
			byte b = (byte)flags;
			switch(rot % 4)
			{
				case 1:
					return (AdjacencyFlags)(byte)(((b & 63) << 2) | ((b & 192) >> 6));
				case 2:
					return (AdjacencyFlags)(byte)(((b & 15) << 4) | ((b & 240) >> 4));
				case 3:
					return (AdjacencyFlags)(byte)(((b & 3) << 6) | ((b & 252) >> 2));
				default:
					return flags;
			}
		}
	}
}
