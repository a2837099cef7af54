using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
	/// <summary>
	/// Something that has a rect in screen (UI) space and says when it changes.
	/// </summary>
	public interface IRectProvider
	{
		/// <summary>Raised after <see cref="ScreenRect"/> changes.</summary>
		event EventHandler<RectEventArgs> ScreenRectChanged;

		/// <summary>Raised after the location of <see cref="ScreenRect"/> changes.</summary>
		event EventHandler<RectEventArgs> ScreenRectLocationChanged;

		/// <summary>Raised after the size of <see cref="ScreenRect"/> changes.</summary>
		event EventHandler<RectEventArgs> ScreenRectSizeChanged;

		/// <summary>The rect, in UI units.</summary>
		Rect ScreenRect { get; }
	}
}
