/*
 * Lets an editor support fields and properties by implementing only the type-based checks. The
 * FieldInfo and PropertyInfo overloads of CanEdit and CreateGui forward to the abstract Type
 * overloads using the member's declared type. A subclass can override a member overload to use the
 * member itself rather than just its type.
 */
using Halfling.Gui;
using System;
using System.Reflection;

namespace Halfling.Developer.Editing
{
    public abstract class EditorBase : IEditor
    {
        public abstract bool CanEdit(EditorCreator ec, System.Type type);
        /// <summary>
        /// The field must be non-null, because FieldType is read directly.
        /// </summary>
        public virtual bool CanEdit(EditorCreator ec, System.Reflection.FieldInfo field) { return CanEdit(ec, field.FieldType); }
        public virtual bool CanEdit(EditorCreator ec, System.Reflection.PropertyInfo property) { return CanEdit(ec, property.PropertyType); }


        public abstract IGui CreateGui(EditorCreator ec, System.Type type, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor);
        /// <summary>
        /// The out onUpdate and ref formFactor pass straight through, so whatever the Type overload
        /// assigns reaches the caller unchanged.
        /// </summary>
        public virtual IGui CreateGui(EditorCreator ec, FieldInfo field, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor) { return CreateGui(ec, field.FieldType, curValue, flags, onValueChanged, out onUpdate, ref formFactor); }
        public virtual IGui CreateGui(EditorCreator ec, PropertyInfo property, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor) { return CreateGui(ec, property.PropertyType, curValue, flags, onValueChanged, out onUpdate, ref formFactor); }
    }
}
