using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Children
{
	/// <summary>
	/// Places a list of child widgets inside a rect (stacking, tiling, centering...).
	/// </summary>
	public interface ILayoutAlgorithm
	{
		/// <summary>Sets the rects of the children.</summary>
		/// <param name="children">The widgets to place, in order.</param>
		/// <param name="containerScreenRect">The rect to place them in, in UI space.</param>
		/// <param name="widgetPadding">Space between neighbouring widgets.</param>
		void DoLayout(IEnumerable<Widget> children, Rect containerScreenRect, Vector2D widgetPadding);

		/// <summary>True if the algorithm sets the width of this child itself (so its auto width is ignored).</summary>
		bool ShouldSuppressAutoWidth(Widget widget);

		/// <summary>True if the algorithm sets the height of this child itself (so its auto height is ignored).</summary>
		bool ShouldSuppressAutoHeight(Widget widget);
	}
}
