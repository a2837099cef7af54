using System;

namespace Halfling.Developer.Editing
{
    /// <summary>
    /// Declares that the type being activated should be a class inheriting the type,
    /// rather than the type itself. Requires a <see cref="SingleSubclassAttribute"/> be declared on the class.
    /// May only be used on types which do not declare any attributes on their members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class EditorInstantiateSubclassesAttribute : Attribute
    {
        public EditorInstantiateSubclassesAttribute()
        {
        }
    }
}
