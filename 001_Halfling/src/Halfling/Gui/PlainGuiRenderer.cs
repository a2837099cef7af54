/*
 * Draws each GUI sprite as a single quad, draws text through its TextRenderer, and clips by
 * narrowing the renderer's clip rectangle. Each step is virtual so a subclass can override it.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using System;

namespace Halfling.Gui
{
    public class PlainGuiRenderer : IGuiRenderer
    {
        public static readonly PlainGuiRenderer Instance = new PlainGuiRenderer();

        protected PlainGuiRenderer()
        {
            
        }

        public virtual void DrawSprite(ISprite sprite, Vector2D scale, IntRect pos, IGui gui, int tileID, Rect? uvRectOverride = null)
        {
            if (sprite == null) throw new ArgumentNullException("sprite");

            App.Renderer.SetToMaterial(sprite);
            // A UV override, when given, replaces the sprite's own UV rectangle.
            var quad = new Quad((Rect)pos, sprite.VertexColor, uvRectOverride ?? sprite.UVRect);
            App.Renderer.Draw(ref quad);
        }

        public virtual void DrawText(TextRenderer tr, GuiTextSettings textAppearance, Vector2D scale, IntRect pos, IGui gui)
        {
            if (tr == null) throw new ArgumentNullException("tr");

            // The text renderer keeps this rectangle after drawing.
            tr.Rect = pos;
            tr.Draw();
        }

        public virtual IntRect? Clip(Vector2D scale, IntRect pos, IGui gui)
        {
            // Returns the clip that was active before intersecting with pos. Passing it to Unclip
            // restores that clip, so Clip and Unclip calls must pair up in nested order.
            var parentClipper = App.Renderer.Clipper;
            App.Renderer.IntersectClippers(pos);
            return parentClipper;
        }

        public virtual void Unclip(IntRect? clipper, IGui gui)
        {
            App.Renderer.Clipper = clipper;
        }

        public virtual void OutOfView(IGui gui)
        {
            
        }
    }
}
