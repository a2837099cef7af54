namespace Halfling.Gui.Components.Graphics
{
	// A GuiSprite is the sprite that WidgetSpriteUVManager manages (ProgressBar passes its nine-slice's center sprite).
	public partial class GuiSprite : IWidgetSprite
	{
	}
}
