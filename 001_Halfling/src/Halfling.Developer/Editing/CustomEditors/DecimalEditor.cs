/*
 * Supplies RangedEditorBase with the unranged decimal edit: a plain decimal field, read-only as
 * the editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class DecimalEditor : RangedEditorBase<decimal>
	{
		protected override decimal OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, decimal curValue, string curPath, EditorFlags flags )
		{
			return gui.DecimalEditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
