/*
 * Two orientations; Horizontal is zero and therefore the default value.
 */
namespace ZennoVik.Ships.Parts.Doors
{
    enum DoorOrientation
    {
        Horizontal,
        Vertical
    }
}
