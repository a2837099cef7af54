/*
 * Supplies RangedEditorBase with the unranged uint edit: a plain UInt32 field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class UInt32Editor : RangedEditorBase<uint>
	{

		protected override uint OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, uint curValue, string curPath, EditorFlags flags )
		{
			return gui.UInt32EditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
