/*
 * Supplies RangedEditorBase with the unranged int edit: a plain Int32 field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class Int32Editor : RangedEditorBase<int>
	{

		protected override int OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, int curValue, string curPath, EditorFlags flags )
		{
			return gui.Int32EditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
