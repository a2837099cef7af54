using System;

namespace Halfling.PortableHashing
{
    /// <summary>
    /// Represents an Attribute that makes a Type be IPortableHashable by default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class ReflectivePortableHashableAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReflectivePortableHashableAttribute"/> class.
        /// </summary>
        public ReflectivePortableHashableAttribute()
        {
        }
    }
}
