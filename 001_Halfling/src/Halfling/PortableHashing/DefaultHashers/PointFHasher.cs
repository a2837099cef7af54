using System;
using System.Drawing;

namespace Halfling.PortableHashing.DefaultHashers
{
    /// <summary>
    /// Represents an IPortableHasher used for hashing PointFs.
    /// </summary>
    public class PointFHasher : IPortableHasher
    {
        /// <summary>
        /// Returns <c>true</c> if Type == typeof(PointF);
        /// </summary>
        public bool CanPortableHash(PortableHasher h, Type type)
        {
            return type == typeof(PointF);
        }

        /// <summary>
        /// Gets the hash code for a Object using a PortableHasher.
        /// </summary>
        public int GetPortableHash(PortableHasher h, object obj, Type type)
        {
            PointF point = (PointF)obj;

            int hashCode = 17;
            hashCode = (hashCode * 23) + h.GetPortableHash(point.X);
            hashCode = (hashCode * 23) + h.GetPortableHash(point.Y);
            return hashCode;
        }
    }
}
