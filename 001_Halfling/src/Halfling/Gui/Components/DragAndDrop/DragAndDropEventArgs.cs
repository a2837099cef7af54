/*
 * Event arguments that pair a source widget and a target widget with an arbitrary data object.
 */
using System;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Layout;

namespace Halfling.Gui.Components.DragAndDrop
{
	public partial class DragAndDropEventArgs : EventArgs
	{
		public DragAndDropEventArgs( Widget sourceWidget, Widget targetWidget, object data )
		{
			// Arguments are stored unchecked, so null values pass through as given.
			SourceWidget = sourceWidget;
			TargetWidget = targetWidget;
			Data = data;
		}
	}
}
