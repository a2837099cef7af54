/*
 * Bridges the untyped IEditor interface to an editor for exactly one value type: each explicit
 * interface member casts the boxed current value to TValue and forwards it to a typed protected
 * method.
 */
using System;
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing
{
	public abstract class EditorBase<TValue> : IEditor
	{
		protected abstract TValue OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, TValue curValue, string curPath, EditorFlags flags);


		bool IEditor.CanEdit(EditorFactory ef, Type type, MemberInfo member)
		{
			// Only an exact type match is claimed, so types derived from TValue are not edited
			// here.
			return type == typeof (TValue);
		}


		EditorFormFactor IEditor.GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags)
		{
			// Callers must pass a value of type TValue, or this cast fails.
			return GetEditorFormFactor(ef, member, (TValue)curValue, curPath, flags);
		}


		object IEditor.OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags)
		{
			return OnEditorGui(gui, ef, member, (TValue)curValue, curPath, flags);
		}


		/// <summary>
		/// Subclasses override this to request a form factor other than inline.
		/// </summary>
		protected virtual EditorFormFactor GetEditorFormFactor(EditorFactory ef, MemberInfo member, TValue curValue, string curPath, EditorFlags flags)
		{
			return EditorFormFactor.Inline;
		}
	}
}
