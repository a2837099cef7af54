using System;
using Halfling.Gui;

namespace Halfling.Gui.Components.DragAndDrop
{
	/// <summary>
	///     Event arguments describing a drag-and-drop event.
	/// </summary>
	public partial class DragAndDropEventArgs : EventArgs
	{
		/// <summary>
		///     Initializes the event arguments.
		/// </summary>
		/// <param name="sourceWidget">The widget that is acting as the drag source.</param>
		/// <param name="targetWidget">The widget that is acting as the drag target.</param>
		/// <param name="data">The data being transferred via the drag.</param>
		public DragAndDropEventArgs( Widget sourceWidget, Widget targetWidget, [CanBeNull] object data )
		{
			SourceWidget = sourceWidget;
			TargetWidget = targetWidget;
			Data = data;
		}
	}
}
