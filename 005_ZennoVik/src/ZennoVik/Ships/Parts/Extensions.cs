/*
 * Rotates an adjacency flag byte, read as four 2-bit pairs, circularly by whole pairs.
 */
using Halfling;
using Halfling.Geometry;
using ZennoVik.Ships.Crew;

namespace ZennoVik.Ships.Parts
{
    static class Extensions
    {
        public static AdjacencyFlags Rotate(this AdjacencyFlags flags, int rot)
        {
            byte n = (byte)flags;
            // Case 1 shifts each pair up one slot, wrapping the top pair to the bottom; case 3
            // reverses that; remainder 0 returns flags unchanged.
            switch (rot % 4)
            {
            case 3:
                return (AdjacencyFlags)(((n & 0b_00_00_00_11) << 6) | ((n & 0b_11_11_11_00) >> 2));
            case 2:
                return (AdjacencyFlags)(((n & 0b_00_00_11_11) << 4) | ((n & 0b_11_11_00_00) >> 4));
            case 1:
                return (AdjacencyFlags)(((n & 0b_00_11_11_11) << 2) | ((n & 0b_11_00_00_00) >> 6));
            }
            return flags;
        }
    }
}
