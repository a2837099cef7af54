namespace Halfling.Gui.Components.Rects
{
	// The rect providers below have the IRectProvider surface; this joins them to the interface.

	public partial class SimpleRectProvider : IRectProvider
	{
	}

	public partial class FullWindowRectProvider : IRectProvider
	{
	}
}

namespace Halfling.Gui.Components.Rects
{
	public partial class ScaledRectProvider : IRectProvider
	{
	}
}
