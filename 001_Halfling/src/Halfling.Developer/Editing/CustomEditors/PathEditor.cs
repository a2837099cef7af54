/*
 * Edits a Path as single-line text. Empty text gives null, and text that makes the Path cast throw
 * leaves the current value unchanged.
 */
using System.Reflection;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.IO;
using JetBrains.Annotations;

namespace Halfling.Developer.Editing.CustomEditors
{
	public class PathEditor : EditorBase<Path>
	{
		protected override Path OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, Path curValue, string curPath, EditorFlags flags )
		{
			string newString = gui.TextEditField( TextEditField.Style.SingleLine, (string)curValue, EditorHelpers.ReadOnly( flags ) );

			try
			{
				return string.IsNullOrEmpty( newString ) ? null : (Path)newString;
			}
			catch
			{
				return curValue;
			}
		}
	}
}
