using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	public partial class ImageButton
	{
		private static ImageButton p_default;

		/// <summary>The rect the image is drawn in (inside the button's nine slice).</summary>
		public InnerRectProvider ImageRectController { get; private set; }
		/// <summary>The button's image.</summary>
		public WidgetSingleSprite ImageSprite { get; private set; }
	}
}
