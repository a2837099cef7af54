/*
 * Meets the IGuiRenderer contract while drawing and clipping nothing. It is reached through one
 * shared instance, since the constructor is private.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Gui
{
    public class NoOpGuiRenderer : IGuiRenderer
    {
        public static readonly NoOpGuiRenderer Instance = new NoOpGuiRenderer();

        private NoOpGuiRenderer()
        {
        }

        public void DrawSprite(ISprite sprite, Vector2D scale, IntRect pos, IGui gui, int tileID, Rect? uvRectOverride = null)
        {
        }

        public void DrawText(TextRenderer tr, GuiTextSettings textAppearance, Vector2D scale, IntRect pos, IGui gui)
        {

        }

        public IntRect? Clip(Vector2D scale, IntRect pos, IGui gui)
        {
            // No clip is applied, so null is what reaches Unclip, which also does nothing.
            return null;
        }

        public void Unclip(IntRect? clipper, IGui gui)
        {
            
        }

        public void OutOfView(IGui gui)
        {

        }
    }
}
