/*
 * Edits a bool as a check-style toggle whose caption is the current value's text ("True" or
 * "False"), read-only as the editor flags say.
 */
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class BooleanEditor : EditorBase<bool>
	{
		protected override bool OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, bool curValue, string curPath, EditorFlags flags )
		{
			return gui.ToggleButton( ToggleButton.Style.Check, curValue.ToString(), curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
