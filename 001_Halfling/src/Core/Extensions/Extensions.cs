/*
 * Declares the static class Extensions in the Halfling namespace, with no members.
 */
namespace Halfling
{
    public static class Extensions
    {
    }
}
