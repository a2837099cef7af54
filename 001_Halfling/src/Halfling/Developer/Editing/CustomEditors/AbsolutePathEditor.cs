/*
 * Edits an AbsolutePath member as a single-line text field, reading its text through Path; empty
 * text gives null.
 */
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.IO;

namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class AbsolutePathEditor : EditorBase<AbsolutePath>
	{
		protected override AbsolutePath OnEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			AbsolutePath	curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			string val = gui.TextEditField (
				TextEditField.Style.SingleLine,
				(string) (Path) curValue,
				EditorHelpers.ReadOnly (flags));
			// If the AbsolutePath conversion throws on the typed text, the current value is kept,
			// so invalid input is discarded.
			try
			{
				return string.IsNullOrEmpty (val) ? null : (AbsolutePath) val;
			}
			catch
			{
				return curValue;
			}
		}
	}
}
