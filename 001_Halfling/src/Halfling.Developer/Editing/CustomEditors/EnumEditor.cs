/*
 * Edits any enum value inline with a drop list. CanEdit accepts types derived from System.Enum,
 * which excludes Enum itself. OnEditorGui passes the runtime type and the boxed value to
 * EnumDropList and returns whatever it yields.
 */
using System;
using System.Reflection;
using Halfling.Gui.Quick;

namespace Halfling.Developer.Editing.CustomEditors
{

	public class EnumEditor
	{

		public bool CanEdit( EditorFactory ef, Type type, MemberInfo member )
		{
			return type.IsSubclassOf( typeof( Enum ) );
		}



		public EditorFormFactor GetEditorFormFactor( EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags )
		{
			return EditorFormFactor.Inline;
		}


		public object OnEditorGui( QuickGui gui, EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags )
		{
			return gui.EnumDropList( type, curValue );
		}
	}
}
