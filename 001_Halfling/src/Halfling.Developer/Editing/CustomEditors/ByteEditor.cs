/*
 * Supplies RangedEditorBase with the unranged byte edit: a plain byte field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class ByteEditor : RangedEditorBase<byte>
	{

		protected override byte OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, byte curValue, string curPath, EditorFlags flags )
		{
			return gui.ByteEditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
