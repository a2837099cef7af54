/*
 * Exposes whether something is selected, raising events when selection is gained or lost.
 */
using System;

namespace Halfling.Gui.Components.Selection
{
	public interface ISelectionStateProvider
	{
		event EventHandler<EventArgs> Selected;

		event EventHandler<EventArgs> Deselected;

		bool IsSelected
		{
			get;
		}
	}
}
