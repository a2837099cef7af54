namespace Zennovik.Ships.Parts.Doors
{
    enum DoorOrientation
    {
        Horizontal,
        Vertical
    }
}
