using Halfling.Gui.Components.Toggles;

namespace Halfling.Gui.Components.DragAndDrop
{
	// The drag source and drop target (Widgets/Components/DragAndDrop/*.cs) have the IDragAndDropStateProvider surface.

	public partial class WidgetDragAndDropSource : IDragAndDropStateProvider
	{
	}

	public partial class WidgetDragAndDropTarget : IDragAndDropStateProvider
	{
	}
}
