/*
 * Edits an AbsolutePath as single-line text: the value is shown by converting it to Path and then
 * to string. Empty text gives null.
 */
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.IO;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class AbsolutePathEditor : EditorBase<AbsolutePath>
	{
		protected override AbsolutePath OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, AbsolutePath curValue, string curPath, EditorFlags flags )
		{
			string newString = gui.TextEditField( TextEditField.Style.SingleLine, (string)(Path)curValue, EditorHelpers.ReadOnly( flags ) );

			try
			{
				return string.IsNullOrEmpty( newString ) ? null : (AbsolutePath)newString;
			}
			catch
			{
				// If the typed text fails the AbsolutePath cast, the current value is kept
				// unchanged.
				return curValue;
			}
		}
	}
}
