using System;
using System.Drawing;

namespace Halfling.PortableHashing.DefaultHashers
{
    /// <summary>
    /// Represents an IPortableHasher used for hashing Points.
    /// </summary>
    public class PointHasher : IPortableHasher
    {
        /// <summary>
        /// Returns <c>true</c> if Type == typeof(Point);
        /// </summary>
        public bool CanPortableHash(PortableHasher h, Type type)
        {
            return type == typeof(Point);
        }

        /// <summary>
        /// Gets the hash code for a Object using a PortableHasher.
        /// </summary>
        public int GetPortableHash(PortableHasher h, object obj, Type type)
        {
            Point point = (Point)obj;

            int hashCode = 17;
            hashCode = (hashCode * 23) + h.GetPortableHash(point.X);
            hashCode = (hashCode * 23) + h.GetPortableHash(point.Y);
            return hashCode;
        }
    }
}
