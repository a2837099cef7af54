/*
 * Declares GenericMath, a static class generic over T, with no members.
 */
using System.Linq.Expressions;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling
{
    public static class GenericMath<T>
    {
    }
}
