using Halfling.Geometry;

namespace ZennoVik.Game.Gui
{
	///<summary>
	/// Indicates that a <see cref="GameObject" /> can also be tooltip receptor.
	///</summary>
	interface IGameObjectToolTip
	{
		///<summary>
		/// Gets the textual content of the tooltip.
		///</summary>
		string ToolTipText { get; }

		///<summary>
		/// Gets the rectangle that displays the tooltip.
		///</summary>
		Rect WorldRect { get; }

		///<summary>
		/// Gets if the tooltip is a valid target for requesting.
		///</summary>
		bool IsValid { get; }
	}
}
