using System;
using System.Drawing;

namespace Halfling.PortableHashing.DefaultHashers
{
    /// <summary>
    /// Represents an IPortableHasher used for hashing Colors.
    /// </summary>
    public class ColorHasher : IPortableHasher
    {
        /// <summary>
        /// Returns <c>true</c> if Type == typeof(Color);
        /// </summary>
        public bool CanPortableHash(PortableHasher h, Type type)
        {
            return type == typeof(Color);
        }

        /// <summary>
        /// Gets the hash code for a Object using a PortableHasher.
        /// </summary>
        public int GetPortableHash(PortableHasher h, object obj, Type type)
        {
            Color color = (Color)obj;

            // Only the ARGB value is relevant.
            return h.GetPortableHash(color.ToArgb());
        }
    }
}
