/*
 * Default editor for byte values: its unranged path shows a byte edit field, locked when the flags
 * mark it read-only, and returns the field's value.
 */
using System.Reflection;
using JetBrains.Annotations;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
namespace Halfling.Developer.Editing.CustomEditors
{
	[DefaultEditor]
	public class ByteEditor : RangedEditorBase<byte>
	{
		protected override byte OnUnrangedEditorGui
		(
			QuickGui	gui,
			EditorFactory	ef,
			MemberInfo	member,
			byte		curValue,
			string		curPath,
			EditorFlags	flags
		)
		{
			return gui.ByteEditField (curValue, EditorHelpers.ReadOnly (flags));
		}
	}
}
