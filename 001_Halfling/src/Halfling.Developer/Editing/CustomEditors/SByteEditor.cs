/*
 * Supplies RangedEditorBase with the unranged sbyte edit: a plain SByte field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class SByteEditor : RangedEditorBase<sbyte>
	{
		protected override sbyte OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, sbyte curValue, string curPath, EditorFlags flags )
		{
			return gui.SByteEditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
