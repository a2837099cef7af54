/*
 * Sets the DesiredSize of an image widget's sprite to the stored Vector2D. Any widget implementing
 * IImageWidget can take it.
 */
using Halfling.Geometry;
using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class ImageDesiredSizeModifier : BaseQuickWidgetModifier<IImageWidget, Vector2D, ImageDesiredSizeModifier>
	{
		public ImageDesiredSizeModifier(Vector2D value) : base(value)
		{}		
		
		protected override void Modify(IImageWidget widget, Vector2D value)
		{
			widget.ImageSprite.DesiredSize = value;
		}
	}
}
