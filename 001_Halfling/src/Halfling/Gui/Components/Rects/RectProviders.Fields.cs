using Halfling.Geometry;

namespace Halfling.Gui.Components.Rects
{
	// State of rect providers whose members are in other files
	// (Halfling.ActiveVersion/.../ReadOnlyRectProvider.cs, Halfling/Halfling/.../PaddedRectProvider.cs).

	public partial class ReadOnlyRectProvider
	{
		private readonly IRectProvider _rectProvider;
	}

	public partial class PaddedRectProvider : IRectProvider
	{
		private Rect _screenRect;

		/// <summary>The sender of the rect events: this provider.</summary>
		private object _sender => this;
		private IRectProvider p_rectProvider;
		private Borders p_padding;
	}
}

namespace Halfling.Gui.Components.Rects
{
	// State of the controller whose members are in Halfling.ActiveVersion/Gui/Components/Rects/WidgetSimpleRectController.cs.
	public partial class WidgetSimpleRectController
	{
		private IRectProvider p_rectProvider;
		private bool p_forceOverride;
	}
}
