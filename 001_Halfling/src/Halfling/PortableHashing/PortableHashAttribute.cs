using System;

namespace Halfling.PortableHashing
{
    /// <summary>
    /// Specifies that the value of a member variable or property should be included in a call to <see cref="HashBuilder.Add"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PortableHashAttribute : Attribute
    {
    }
}
