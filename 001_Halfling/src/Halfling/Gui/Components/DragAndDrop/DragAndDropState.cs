namespace Halfling.Gui.Components.DragAndDrop
{
	/// <summary>
	/// The drag-and-drop state of a drag source or drop target widget.
	/// </summary>
	public enum DragAndDropState
	{
		/// <summary>Not involved in a drag.</summary>
		None,
		/// <summary>Being dragged (source).</summary>
		Active,
		/// <summary>Being dragged over a target that accepts it (source).</summary>
		DroppableOnActive,
		/// <summary>Something is being dragged that this target could take (target).</summary>
		InTransit,
		/// <summary>Something is dragged over this target (target).</summary>
		DroppingOn,
		/// <summary>What is dragged over this target is accepted (target).</summary>
		DropValid,
		/// <summary>What is dragged over this target is refused (target).</summary>
		DropInvalid,
	}
}
