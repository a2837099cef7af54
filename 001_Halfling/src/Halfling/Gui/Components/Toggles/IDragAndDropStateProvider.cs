using System;
using Halfling.Gui.Components.DragAndDrop;

namespace Halfling.Gui.Components.Toggles
{
	/// <summary>
	/// Something with a drag-and-drop state (drag sources and drop targets).
	/// </summary>
	public interface IDragAndDropStateProvider
	{
		event EventHandler<ValueChangedEventArgs<DragAndDropState>> DragAndDropStateChanged;

		DragAndDropState DragAndDropState { get; }
	}
}
