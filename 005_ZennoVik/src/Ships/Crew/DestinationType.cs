/*
 * Two destination kinds, Point and Rect; Point is zero and therefore the default.
 */
namespace ZennoVik.Ships.Crew
{
    enum DestinationType
    {
        Point,
        Rect
    }
}
