using System;

namespace Halfling.PortableHashing
{
    /// <summary>
    /// Indicates that a type supports reflective portable hashing via <see cref="PortableHash"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class ReflectivePortableHashingAttribute : Attribute
    {
    }
}
