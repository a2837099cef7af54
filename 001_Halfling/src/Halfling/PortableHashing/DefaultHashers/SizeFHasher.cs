using System;
using System.Drawing;

namespace Halfling.PortableHashing.DefaultHashers
{
    /// <summary>
    /// Represents an IPortableHasher used for hashing SizeFs.
    /// </summary>
    public class SizeFHasher : IPortableHasher
    {
        /// <summary>
        /// Returns <c>true</c> if Type == typeof(SizeF);
        /// </summary>
        public bool CanPortableHash(PortableHasher h, Type type)
        {
            return type == typeof(SizeF          );
        }

        /// <summary>
        /// Gets the hash code for a Object using a PortableHasher.
        /// </summary>
        public int GetPortableHash(PortableHasher h, object obj, Type type)
        {
            SizeF size = (SizeF)obj;

            int hashCode = 17;
            hashCode = (hashCode * 23) + h.GetPortableHash(size.Width);
            hashCode = (hashCode * 23) + h.GetPortableHash(size.Height);
            return hashCode;
        }
    }
}
