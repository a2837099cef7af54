/*
 * Edits a Path member as a single-line text field; empty text gives null, and text whose Path
 * conversion throws leaves the current value in place, so invalid input is discarded.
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
	public class PathEditor : EditorBase<Path>
	{
		protected override Path OnEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			Path		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			string val = gui.TextEditField (
				TextEditField.Style.SingleLine,
				(string) curValue,
				EditorHelpers.ReadOnly (flags));

			try
			{
				return string.IsNullOrEmpty (val) ? null : (Path) val;
			}
			catch
			{
				return curValue;
			}
		}
	}
}
