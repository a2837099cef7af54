/*
 * Supplies RangedEditorBase with the unranged float edit: a plain Single field, read-only as the
 * editor flags say.
 */
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class SingleEditor : RangedEditorBase<float>
	{

		protected override float OnUnrangedEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, float curValue, string curPath, EditorFlags flags )
		{
			return gui.SingleEditField( curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
