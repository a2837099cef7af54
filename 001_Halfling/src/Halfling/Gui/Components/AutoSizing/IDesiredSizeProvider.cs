using System;

namespace Halfling.Gui.Components.AutoSizing
{
	/// <summary>
	/// Something that knows the size (in UI units) its content would like to have.
	/// </summary>
	public interface IDesiredSizeProvider
	{
		/// <summary>Raised when <see cref="DesiredScreenWidth"/> may have changed (it is recalculated lazily).</summary>
		event EventHandler<EventArgs> DesiredScreenWidthPotentiallyChanged;

		/// <summary>Raised when <see cref="DesiredScreenHeight"/> may have changed (it is recalculated lazily).</summary>
		event EventHandler<EventArgs> DesiredScreenHeightPotentiallyChanged;

		float DesiredScreenWidth { get; }

		float DesiredScreenHeight { get; }
	}
}
