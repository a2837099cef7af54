namespace Halfling.Gui.Components.DragAndDrop
{
	// Properties of the event args whose constructor is in HalflingCore/Gui/Components/DragAndDrop/DragManager.cs.
	public partial class DragAndDropEventArgs
	{
		/// <summary>The widget being dragged.</summary>
		public Widget SourceWidget { get; private set; }

		/// <summary>The widget under the drag that accepts it, or null.</summary>
		public Widget TargetWidget { get; private set; }

		/// <summary>What is dragged.</summary>
		public object Data { get; private set; }
	}
}
