/*
 * Makes a Time editable inline as one double edit field, read-only when the flags ask for it, and
 * hands the edited value back as a Time.
 */
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;

namespace Halfling.Timing
{
	public partial struct Time : IEditable
	{
		EditorFormFactor IEditable.GetEditorFormFactor( EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags )
		{
			return EditorFormFactor.Inline;
		}

		object IEditable.OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags )
		{
			return (Time) gui.DoubleEditField( this, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
