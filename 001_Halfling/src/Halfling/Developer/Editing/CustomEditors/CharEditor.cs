/*
 * Edits a char member in one of two modes chosen from a context menu: as its numeric code in an
 * unsigned integer field, or as a formatted one-character string in a text field.
 */
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class CharEditor : EditorBase<char>
	{
		protected override char OnEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			char		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			// Keyed by curPath so each edited member path keeps its own mode choice.
			var ascii = gui.GetVariable<bool> (curPath + ".isAscii");

			ContextMenuRef menu;
			using(gui.ContextMenu (out menu))
			{
				bool isAscii = ascii;
				// The second half of each condition makes the variable change only when the user
				// picks the mode that is not already active.
				if(gui.MenuToggleItem (ToggleButton.Style.Radio, "C-Style", !isAscii) && isAscii)
				{
					ascii.Value = false;
				}
				if(gui.MenuToggleItem (ToggleButton.Style.Radio, "Ascii", isAscii) && !isAscii)
				{
					ascii.Value = true;
				}
			}

			if(ascii)
			{
				return (char) gui.UInt32EditField
				(
					(uint) curValue,
					EditorHelpers.ReadOnly (flags),
					menu,
					EditorHelpers.ContextMenuTooltip
				);
			}
			else
			{
				string str = StringTools.FormatString (new string (curValue, 1), true, false);
				gui.TextEditField
				(
					TextEditField.Style.SingleLine,
					ref str,
					EditorHelpers.ReadOnly (flags),
					menu,
					EditorHelpers.ContextMenuTooltip
				);
				// The edited text is wrapped in quotes so it deformats as a string literal; only
				// its first character is used, and an empty result keeps the old char.
				string val = StringTools.DeformatString ("\"" + str + "\"");
				if(val.Length > 0) { return val [0]; }
				else { return curValue; }
			}
		}
	}
}
