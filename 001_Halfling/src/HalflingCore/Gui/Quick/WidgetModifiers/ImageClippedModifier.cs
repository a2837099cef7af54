/*
 * Writes the held bool to the Clipped flag of an image widget's sprite each time this modifier's
 * Modify is applied.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{
  using Components.Graphics;

  public sealed class ImageClippedModifier : BaseQuickWidgetModifier<IImageWidget, bool, ImageClippedModifier>
  {
    public ImageClippedModifier(bool value)
      : base(value)
    { }

    protected override void Modify(IImageWidget widget, bool value)
    {
      widget.ImageSprite.Clipped = value;
    }
  }
}
