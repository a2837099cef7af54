using System;
using Halfling.Geometry;

namespace Halfling.Gui
{
	// A widget that isn't a rect for the mouse (e.g. a round button) says which points are inside it.
	public partial class Widget
	{
		/// <summary>
		/// Gets or sets a test of whether a UI point inside the screen rect is inside the widget's shape, for the mouse
		/// and point look-ups; null: the whole screen rect is.
		/// </summary>
		public Func<Widget, Vector2D, bool> CustomShapeFunc { get; set; }

		/// <summary>Whether a UI point is inside the screen rect and the custom shape.</summary>
		public bool IsInsideShape(Vector2D uiPoint)
		{
			return ScreenRect.Contains(uiPoint) && (CustomShapeFunc == null || CustomShapeFunc(this, uiPoint));
		}
	}
}
