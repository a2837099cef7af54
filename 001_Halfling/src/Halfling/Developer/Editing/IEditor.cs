using System;
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing
{
	/// <summary>
	/// An object that can edit values of some types for the reflective editor.
	/// </summary>
	public interface IEditor
	{
		/// <summary>Whether this editor can edit a value of the type (produced by the member, if not null).</summary>
		bool CanEdit(EditorFactory ef, Type type, MemberInfo member);

		/// <summary>How the editor of the value is laid out.</summary>
		EditorFormFactor GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags);

		/// <summary>Makes the editor gui of the value for this frame and returns the (possibly changed) value.</summary>
		object OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags);
	}
}
