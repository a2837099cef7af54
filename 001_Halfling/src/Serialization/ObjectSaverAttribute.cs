using System;

namespace Halfling.Serialization
{
    /// <summary>
    /// Attribute that specifies that the given field should be serialized by <see cref="ObjectSaver"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ObjectSaverAttribute : Attribute
    {
    }
}
