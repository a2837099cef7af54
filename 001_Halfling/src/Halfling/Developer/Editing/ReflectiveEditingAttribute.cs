using System;

namespace Halfling.Developer.Editing
{
    /// <summary>
    /// Marks a type or interface as supporting <see cref="ReflectiveEditorFactory"/>-implemented object editing.
    /// The attribute is inherited from parent classes; it will be enabled on subclasses of a type it is applied to
    /// unless the inherited attribute is overriden with a new attribute instance of the same type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class ReflectiveEditingAttribute : Attribute
    {
        public ReflectiveEditingAttribute()
        {
        }
    }
}
