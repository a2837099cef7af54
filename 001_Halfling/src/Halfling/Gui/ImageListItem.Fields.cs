using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	public partial class ImageListItem
	{
		private static ImageListItem p_default;

		/// <summary>The rect the image is drawn in (inside the item's nine slice).</summary>
		public InnerRectProvider ImageRectController { get; private set; }
		/// <summary>The item's image.</summary>
		public WidgetSingleSprite ImageSprite { get; private set; }
	}
}
