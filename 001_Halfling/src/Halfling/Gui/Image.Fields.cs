using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui
{
	public partial class Image
	{
		private static Image p_default;

		/// <summary>
		/// The sprite that the image draws (and sizes itself to).
		/// </summary>
		public WidgetSingleSprite Sprite { get; private set; }
	}
}
