/*
 * Default editor for double values: its unranged path shows a double edit field, locked when the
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
	public class DoubleEditor : RangedEditorBase<double>
	{
		protected override double OnUnrangedEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			double		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			return gui.DoubleEditField (curValue, EditorHelpers.ReadOnly (flags));
		}
	}
}
