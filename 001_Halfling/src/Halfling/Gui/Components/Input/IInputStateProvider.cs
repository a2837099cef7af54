using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Input
{
	/// <summary>
	/// Something that tracks the <see cref="InputState"/> of a widget (normal, highlighted, pressed...).
	/// </summary>
	public interface IInputStateProvider
	{
		/// <summary>Raised after <see cref="InputState"/> changes.</summary>
		event EventHandler<ValueChangedEventArgs<InputState>> InputStateChanged;

		InputState InputState { get; }
	}
}
