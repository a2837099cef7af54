/*
 * A drop-down list of color buttons whose face shows the chosen color in place of the usual center
 * sprite.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Color = Halfling.Graphics.Color;


namespace Halfling.Gui
{
    public class ColorDropper : ListDropper<DataButton<Color>, DataBox<Color>>
    {
        public ColorDropper()
            :this(DropButton.DropButtonSettings.Default)
        {

        }
        public ColorDropper(DropButton.DropButtonSettings settings)
            :base(settings)
        {

        }



        protected override  void DrawCenter(ISprite sprite, Vector2D scale, IntRect pos)
        {
            // With a selection, the first selected color is drawn as a sprite with no texture,
            // tinted with that color. With no selection, the base drawing is used, so an empty
            // list looks like a plain drop button.
            if (Target.SelectedChildren.Count > 0)
            {
                var color = Target.SelectedChildren[0].Data;
                GuiRenderer.DrawSprite(new Sprite((Texture)null, color, Vector2D.Zero, Rect.Zero), scale, pos, this, 4, null);
            }
            else
            {
                base.DrawCenter(sprite, scale, pos);
            }
        }
    }
}
