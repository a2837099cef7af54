/*
 * Edits a bool member as a check-style toggle button whose label is the value's own text, "True"
 * or "False", with the editor flags passed through EditorHelpers.ReadOnly as a modifier.
 */
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class BooleanEditor : EditorBase<bool>
	{
		protected override bool OnEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			bool		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			return gui.ToggleButton
			(
				ToggleButton.Style.Check,
				curValue.ToString (),
				curValue,
				EditorHelpers.ReadOnly (flags));
		}
	}
}
