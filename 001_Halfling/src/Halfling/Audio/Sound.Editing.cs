/*
 * Shows a sound in the developer editor as an expandable or pop-out entry. The entry displays the
 * sound's duration and has a PREVIEW button that plays the sound through App.Audio.
 */
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;

namespace Halfling.Audio
{
	public abstract partial class Sound : IEditable
	{
		Developer.Editing.EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) => EditorFormFactor.ExpandableBelowOrPopout;

		object IEditable.OnEditorGui(Gui.Quick.QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			using(gui.InlineLabelLayout("Duration"))
				gui.Label($"{Duration:.00} seconds", QuickWidgetModifiers.TextAlignLeft);
			if(gui.Button("PREVIEW"))
				App.Audio.Play(this);

			// Nothing here changes the sound, so the method returns the same instance it was
			// called on.
			return this;
		}
	}
}
