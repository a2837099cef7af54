/*
 * Stored as a byte; Up is zero, and None comes last with value four.
 */
namespace ZennoVik.Ships.Crew
{
    public enum TravelDirection : byte
    {
        Up,
        Left,
        Right,
        Down,
        None
    }
}
