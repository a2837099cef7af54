/*
 * Declares widget selection, with select and deselect events plus bool-returning methods to
 * attempt selection, attempt deselection, query and deselect.
 */
using System;

namespace Halfling.Gui.Components.Selection
{
	public interface ISelectionManager
	{
		event EventHandler<WidgetEventArgs> WidgetSelected;

		event EventHandler<WidgetEventArgs> WidgetDeselected;

		bool AttemptToSelect(Widget widget);

		bool AttemptToDeselect(Widget widget);

		bool IsWidgetSelected(Widget widget);

		bool DeselectWidget(Widget widget);
	}
}
