using System;

namespace Halfling.Gui.Components.DragAndDrop
{
	/// <summary>
	/// The drag-and-drop state of a drag source or drop target widget (flags, so that toggles can match several states).
	/// </summary>
	[Flags]
	public enum DragAndDropState
	{
		/// <summary>Not involved in a drag.</summary>
		None = 0,
		/// <summary>Being dragged (source).</summary>
		Active = 1 << 0,
		/// <summary>Being dragged over a target that accepts it (source).</summary>
		DroppableOnActive = 1 << 1,
		/// <summary>Something is being dragged that this target could take (target).</summary>
		InTransit = 1 << 2,
		/// <summary>Something is dragged over this target (target).</summary>
		DroppingOn = 1 << 3,
		/// <summary>What is dragged over this target is accepted (target).</summary>
		DropValid = 1 << 4,
		/// <summary>What is dragged over this target is refused (target).</summary>
		DropInvalid = 1 << 5,
	}
}
