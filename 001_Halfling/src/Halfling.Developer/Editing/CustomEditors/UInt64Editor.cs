/*
 * Supplies RangedEditorBase with the unranged ulong edit: a plain UInt64 field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class UInt64Editor : RangedEditorBase<ulong>
	{

		protected override ulong OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, ulong curValue, string curPath, EditorFlags flags )
		{
			return gui.UInt64EditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
