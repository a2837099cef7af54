using System;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
	/// <summary>
	/// Something that knows the bounds (in its own local space) of the content it holds, e.g. for scrolling.
	/// </summary>
	public interface IContentsBoundsProvider
	{
		/// <summary>Raised when <see cref="ContentsBounds"/> may have changed (it is recalculated lazily).</summary>
		event EventHandler<EventArgs> ContentsBoundsPotentiallyChanged;

		Rect ContentsBounds { get; }
	}
}
