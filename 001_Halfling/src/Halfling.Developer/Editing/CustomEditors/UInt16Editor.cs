/*
 * Supplies RangedEditorBase with the unranged ushort edit: a plain UInt16 field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class UInt16Editor : RangedEditorBase<ushort>
	{
		protected override ushort OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, ushort curValue, string curPath, EditorFlags flags )
		{
			return gui.UInt16EditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
