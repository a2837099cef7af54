/*
 * Five single directions, in the same order as AllowedBuildPointDirections' flag bits.
 */
namespace ZennoVik.Ships.Generators.Stages.Structural
{
    enum BuildPointDirection
    {
        Center,
        Left,
        Right,
        Up,
        Down
    }
}
