namespace Zennovik.Ships.Crew
{
    enum DestinationType
    {
        Point,
        Rect
    }
}
