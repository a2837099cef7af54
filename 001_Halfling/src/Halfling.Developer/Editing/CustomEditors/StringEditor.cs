/*
 * Edits strings either as an inline single-line field or, when the member's EditableAttribute sets
 * MultiLine, as a multi-line field laid out below the label. Both methods read the attribute the
 * same way, falling back to EditableAttribute.Default when the member has none. This keeps the
 * chosen form factor and the drawn widget in agreement, so a change to one method must be matched
 * in the other.
 */
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class StringEditor : EditorBase<string>
	{
		protected override EditorFormFactor GetEditorFormFactor( EditorFactory ef, MemberInfo member, string curValue, string curPath, EditorFlags flags )
		{
			EditableAttribute attribute = EditorHelpers.GetAttribute<EditableAttribute>( member ) ?? EditableAttribute.Default;
			return attribute.MultiLine ? EditorFormFactor.ExpandableBelow : EditorFormFactor.Inline;
		}

		protected override string OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, string curValue, string curPath, EditorFlags flags )
		{
			EditableAttribute attribute = EditorHelpers.GetAttribute<EditableAttribute>( member ) ?? EditableAttribute.Default;

			// The multi-line field uses auto height and a horizontal scroll bar shown only when
			// needed, with the vertical bar turned off.
			return attribute.MultiLine
				? gui.TextEditField( TextEditField.Style.MultiLine,
				                     curValue,
				                     EditorHelpers.ReadOnly( flags ),
				                     QuickWidgetModifiers.AutoHeight,
				                     QuickWidgetModifiers.HorizontalScrollBar( ScrollBarShowMode.WhenNeeded ),
				                     QuickWidgetModifiers.VerticalScrollBar( ScrollBarShowMode.Never ) )
				: gui.TextEditField( TextEditField.Style.SingleLine, curValue, EditorHelpers.ReadOnly( flags ) );
		}
	}
}
