/*
 * Supplies RangedEditorBase with the unranged short edit: a plain Int16 field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class Int16Editor : RangedEditorBase<short>
	{
		protected override short OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, short curValue, string curPath, EditorFlags flags )
		{
			return gui.Int16EditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
