/*
 * Projects a sequence of Geo pairs onto only their objects or only their positions. Both methods
 * are iterators, so the source is walked only when the result is enumerated, and walked again on
 * each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Numerics;
using System.Reflection.Emit;
using System.Security.Cryptography;
using Halfling.Geometry;
using Halfling.Geometry.Containers;

public static class Extensions
{
    /// <summary>
    /// A null sequence does not throw here. Because enumeration is deferred, it throws only when
    /// the result is first enumerated.
    /// </summary>
    public static IEnumerable<TObj> GetObjects<TObj, TPos>(this IEnumerable<Geo<TObj, TPos>> geos) where TPos : IShape
    {
        foreach (Geo<TObj, TPos> geo in geos)
        {
            yield return geo.Object;
        }
    }

    public static IEnumerable<TPos> GetPositions<TObj, TPos>(this IEnumerable<Geo<TObj, TPos>> geos) where TPos : IShape
    {
        foreach (Geo<TObj, TPos> geo in geos)
        {
            yield return geo.Position;
        }
    }
}
