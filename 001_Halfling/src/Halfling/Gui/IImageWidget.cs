using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui
{
	/// <summary>
	/// A widget that shows an image (so that image settings can be applied to it).
	/// </summary>
	public interface IImageWidget
	{
		WidgetSingleSprite ImageSprite { get; }
	}
}
