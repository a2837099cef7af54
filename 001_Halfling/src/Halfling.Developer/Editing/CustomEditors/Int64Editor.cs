/*
 * Supplies RangedEditorBase with the unranged long edit: a plain Int64 field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class Int64Editor : RangedEditorBase<long>
	{

		protected override long OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, long curValue, string curPath, EditorFlags flags )
		{
			return gui.Int64EditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
