namespace Halfling.Gui
{
	/// <summary>
	/// Where a drop-down (a drop target of the GUI root) is placed relative to the widget that opened it.
	/// </summary>
	public enum DropTargetPositionMode
	{
		/// <summary>Left where it is.</summary>
		None,
		/// <summary>Below the owner, or above it if there is no room below.</summary>
		AutoPositionTopBottom,
		/// <summary>Right of the owner, or left of it if there is no room right.</summary>
		AutoPositionLeftRight,
		/// <summary>Right of the owner, top edges aligned.</summary>
		RightOfOwner,
		/// <summary>Right of the owner, bottom edges aligned.</summary>
		RightAbove,
		/// <summary>In the corner of the screen with the most room.</summary>
		EmptyCorner,

		AutoLocateTopBottom = AutoPositionTopBottom,
		AutoLocateLeftRight = AutoPositionLeftRight,
	}
}
