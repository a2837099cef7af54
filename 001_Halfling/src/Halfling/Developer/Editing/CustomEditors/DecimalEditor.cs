/*
 * Default editor for decimal values: its unranged path shows a decimal edit field, locked when the
 * flags mark it read-only, and returns the field's value.
 */
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class DecimalEditor : RangedEditorBase<decimal>
	{
		protected override decimal OnUnrangedEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			decimal		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			return gui.DecimalEditField (curValue, EditorHelpers.ReadOnly (flags));
		}
	}
}
