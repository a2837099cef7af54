/*
 * Supplies RangedEditorBase with the unranged double edit: a plain double field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class DoubleEditor : RangedEditorBase<double>
	{
		protected override double OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, double curValue, string curPath, EditorFlags flags )
		{
			return gui.DoubleEditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
