using System;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing
{
    /// <summary>
    /// Marks a property or field as automatically editable with a reflection editor environment.
    /// This attribute allows the editor to identify this member as editable.
    /// <see cref="ReflectiveEditorFactory"/>-implemented environments will only support inspecting or modifying
    /// this property if there is both a class (or ancestral) declaration with <see cref="ReflectiveEditingAttribute"/>
    /// and one of the member types further has an <see cref="EditableAttribute"/> applied to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class EditableAttribute : Attribute
    {
        /// <summary>
        /// Singleton instance of default <see cref="EditableAttribute"/>.
        /// </summary>
        public static readonly EditableAttribute Default;

        static EditableAttribute()
        {
            Default = new EditableAttribute();
        }
    }
}
