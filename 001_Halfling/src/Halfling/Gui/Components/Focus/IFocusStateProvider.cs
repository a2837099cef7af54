using System;

namespace Halfling.Gui.Components.Focus
{
	/// <summary>
	/// Something that can have the (keyboard) focus and says when it gets or loses it.
	/// </summary>
	public interface IFocusStateProvider
	{
		event EventHandler<EventArgs> Focused;
		event EventHandler<EventArgs> Defocused;

		bool IsFocused { get; }
	}
}
