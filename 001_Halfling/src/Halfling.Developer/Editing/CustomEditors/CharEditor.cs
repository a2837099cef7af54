/*
 * Edits a char in one of two modes chosen from the field's context menu: a numeric field over its
 * code, or a text field showing it in C-style form. The mode is a GUI variable keyed by the edit
 * path, so each edited char keeps its own choice.
 */
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{

	public class CharEditor : EditorBase<char>
	{
		protected override char OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, char curValue, string curPath, EditorFlags flags )
		{
			QuickVar<bool> isAscii = gui.GetVariable<bool>( curPath + ".isAscii" );
			ContextMenuRef menu;
			using( gui.ContextMenu( out menu ) )
			{
				bool isA = isAscii;
				// Each radio item writes only when it changes the mode, so picking the active item
				// does nothing.
				if( gui.MenuToggleItem( ToggleButton.Style.Radio, "C-Style", !isA ) && isA ) isAscii.Value = false;
				if( gui.MenuToggleItem( ToggleButton.Style.Radio, "Ascii", isA ) && !isA ) isAscii.Value = true;
			}

			if( isAscii )
			{
				return (char)gui.UInt32EditField( (uint)curValue, EditorHelpers.ReadOnly( flags ), menu, EditorHelpers.ContextMenuTooltip );
			}
			else
			{
				string cStyle = StringTools.FormatString( curValue.ToString(), true, false );
				gui.TextEditField( TextEditField.Style.SingleLine, ref cStyle, EditorHelpers.ReadOnly( flags ), menu, EditorHelpers.ContextMenuTooltip );
				// The text is quoted and deformatted like a string literal, and its first char is
				// taken; empty text keeps the old value.
				string cConstant = StringTools.DeformatString( "\"" + cStyle + "\"" );
				return cConstant.Length > 0 ? cConstant[ 0 ] : curValue;
			}
		}
	}
}
