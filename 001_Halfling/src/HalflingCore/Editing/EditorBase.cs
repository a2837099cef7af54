using System;
using System.ComponentModel.Design;
using Halfling.Gui;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing
{
    public abstract class EditorBase<TValue>: IEditor
    {
        #region IEditor
        
        bool IEditor.CanEdit(EditorFactory ef, Type type, System.Reflection.MemberInfo member)
        {
            return type == typeof(TValue);
        }

        EditorFormFactor IEditor.GetEditorFormFactor(EditorFactory ef, Type type,
            System.Reflection.MemberInfo member, object curValue, string curPath, EditorFlags flags)
        {
            return this.GetEditorFormFactor(ef, member, (TValue) curValue, curPath, flags);
        }

        object IEditor.OnEditorGui(QuickGui gui, EditorFactory ef,
            Type type, System.Reflection.MemberInfo member,
            object curValue, string curPath, EditorFlags flags)
        {
            return this.OnEditorGui(gui, ef, member, (TValue) curValue, curPath, flags);
        }
        
        #endregion

        #region Overridable
        
        /// <summary>
        /// Gets the form factor of the custom interface generated.
        /// </summary>
        /// <returns>How the editor should manifest itself.</returns>
        protected virtual EditorFormFactor GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, TValue curValue, string curPath, EditorFlags flags)
        {
            return EditorFormFactor.Inline;
        }

        /// <summary>
        /// Produces a new value if the value is edited, or returns the input value unchanged if not altered.
        /// If <see cref="GetEditorFormFactor"/> is <see cref="EditorFormFactor.Inline"/>, the layout will be within a
        /// smaller layout in the middle of a <see cref="EditorWindow"/>; otherwise the layout will be within
        /// a popup <see cref="EditorWindow"/>.
        /// </summary>
        protected abstract TValue OnEditorGui(IQuickGui gui, EditorFactory editorFactory, System.Reflection.MemberInfo member, TValue curValue, string curPath, EditorFlags flags);
        
        #endregion
    }
}
