using System;
using System.Drawing;

namespace Halfling.PortableHashing.DefaultHashers
{
    /// <summary>
    /// Represents an IPortableHasher used for hashing Sizes.
    /// </summary>
    public class SizeHasher : IPortableHasher
    {
        /// <summary>
        /// Returns <c>true</c> if Type == typeof(Size);
        /// </summary>
        public bool CanPortableHash(PortableHasher h, Type type)
        {
            return type == typeof(Size);
        }

        /// <summary>
        /// Gets the hash code for a Object using a PortableHasher.
        /// </summary>
        public int GetPortableHash(PortableHasher h, object obj, Type type)
        {
            Size size = (Size)obj;

            int hashCode = 17;
            hashCode = (hashCode * 23) + h.GetPortableHash(size.Width);
            hashCode = (hashCode * 23) + h.GetPortableHash(size.Height);
            return hashCode;
        }
    }
}
