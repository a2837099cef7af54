using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing
{
	/// <summary>
	/// A value that makes its own editor gui in the developer tools (instead of the editor the factory would pick for its type).
	/// </summary>
	public interface IEditable
	{
		/// <summary>How the editor of this value is laid out.</summary>
		EditorFormFactor GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags);

		/// <summary>Makes the editor gui of this value for this frame and returns the (possibly changed) value.</summary>
		object OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags);
	}
}
