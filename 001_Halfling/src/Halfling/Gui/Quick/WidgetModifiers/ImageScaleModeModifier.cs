/*
 * Sets the ScaleMode of an image widget's sprite, reached through IImageWidget, to the stored
 * SpriteScaleMode.
 */
using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class ImageScaleModeModifier : BaseQuickWidgetModifier<IImageWidget, SpriteScaleMode, ImageScaleModeModifier>
	{
		public ImageScaleModeModifier(SpriteScaleMode value) : base(value)
		{}		
		
		protected override void Modify(IImageWidget widget, SpriteScaleMode value)
		{
			widget.ImageSprite.ScaleMode = value;
		}
	}
}
