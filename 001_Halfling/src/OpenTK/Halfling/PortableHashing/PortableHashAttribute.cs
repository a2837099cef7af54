using System;

namespace Halfling.PortableHashing
{
    /// <summary>
    /// Represents an Attribute that includes a field/property when portable-hashing a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PortableHashAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PortableHashAttribute"/> class.
        /// </summary>
        public PortableHashAttribute()
        {
        }
    }
}
