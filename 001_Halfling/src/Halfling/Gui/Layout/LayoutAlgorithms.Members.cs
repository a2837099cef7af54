using Halfling.Gui.Components.Children;

namespace Halfling.Gui.Layout
{
	// The interface, nested enums and state of the layout algorithms whose members are in Halfling/Layout/*.cs.

	public partial class LayoutStretchAlgorithm : ILayoutAlgorithm
	{
		/// <summary>The direction children are stacked in; they are stretched across the other direction.</summary>
		public enum LayoutDirection
		{
			TopToBottom,
			BottomToTop,
			LeftToRight,
			RightToLeft,
		}

		private readonly LayoutDirection _direction;
	}

	public partial class LayoutTileAlgorithm : ILayoutAlgorithm
	{
		/// <summary>The corner tiling starts at and the direction rows (or columns) fill in.</summary>
		public enum LayoutDirection
		{
			TopLeftHorizontal,
			TopLeftVertical,
			TopRightHorizontal,
			TopRightVertical,
			BottomLeftHorizontal,
			BottomLeftVertical,
			BottomRightHorizontal,
			BottomRightVertical,

			/// <summary>Same as <see cref="TopLeftVertical"/>: columns filled from the top down, starting at the top left.</summary>
			TopToBottom = TopLeftVertical,
			Vertical = TopLeftVertical,
		}

		private readonly LayoutDirection _direction;
		private readonly bool _wrap;
		private readonly int _maxPerLine;
	}

	public partial class LayoutCenterAlgorithm : ILayoutAlgorithm
	{
		/// <summary>Where the group of children is centered and how it is arranged.</summary>
		public enum LayoutArrangement
		{
			MiddleByRow,
			MiddleByColumn,
			Left,
			Right,
			Top,
			Bottom,
		}

		private readonly LayoutArrangement _arrangement;
		private readonly bool _wrap;
	}
}
