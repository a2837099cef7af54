/*
 * Draws a sprite as a nine-slice panel, where the corners keep their texel proportions while the
 * edge strips and centre stretch to fill a target rectangle. Draw turns the serialized texel
 * borders into draw-unit widths and UV insets and builds a four-by-four vertex grid. It can rotate
 * every vertex about the panel centre, then issues nine quads under the sprite's material. The
 * fields are read afresh on each call and nothing is cached.
 */
using Halfling;
using Halfling.App;
using Halfling.Assets;
using Halfling.Assets.Loaders;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using System;
namespace ZennoVik.Game.Overlays {
    [ReflectiveSerializable(Explicit = true)]
    internal class NineSlice {
        [Serial]
        public ISprite Sprite;

        [Serial]
        public float LeftBorderPixels;
        [Serial]
        public float RightBorderPixels;
        [Serial]
        public float TopBorderPixels;
        [Serial]
        public float BottomBorderPixels;

        /// <summary>
        /// Inflation grows the rectangle outward on each side before slicing. It uses the same
        /// texel-to-unit factor as the borders and leaves the UVs untouched.
        /// </summary>
        [Serial]
        public float InflateLeftPixels;
        [Serial]
        public float InflateRightPixels;
        [Serial]
        public float InflateTopPixels;
        [Serial]
        public float InflateBottomPixels;

        /// <summary>
        /// colorFactor multiplies the sprite's own vertex colour. pixelScale divides the per-texel
        /// size, so a value of 2 halves border thickness and inflation without changing which
        /// texels are sampled.
        /// </summary>
        public void Draw(Rect rect, Direction rot, Color colorFactor, float zDepth = 0f, float pixelScale = 1f) {
            var texDimensions = Sprite.Texture.ActualSize;
            // Draw units per texel: with a sprite Size.X of 64, a 128-texel-wide texture and
            // pixelScale 1, xSlice is 0.5, so an 8-texel left border draws 4 units wide.
            float xSlice = Sprite.Size.X / ((float)texDimensions.X * pixelScale);
            float ySlice = Sprite.Size.Y / ((float)texDimensions.Y * pixelScale);

            float leftBorderWidth = LeftBorderPixels * xSlice;
            float rightBorderWidth = RightBorderPixels * xSlice;
            float topBorderHeight = TopBorderPixels * ySlice;
            float bottomBorderHeight = BottomBorderPixels * ySlice;

            // Inflation is applied before the grid lines are computed. So the borders sit inside
            // the enlarged rectangle, and the rotation centre below is the enlarged rectangle's
            // centre.
            rect.Left -= InflateLeftPixels * xSlice;
            rect.Right += InflateRightPixels * xSlice;
            rect.Top -= InflateTopPixels * ySlice;
            rect.Bottom += InflateBottomPixels * ySlice;
            
            float left1 = rect.Left;
            float left2 = rect.Left + leftBorderWidth;
            float right1 = rect.Right - rightBorderWidth;
            float right2 = rect.Right;

            float top1 = rect.Top;
            float top2 = rect.Top + topBorderHeight;
            float bottom1 = rect.Bottom - bottomBorderHeight;
            float bottom2 = rect.Bottom;


            // UV insets divide raw texel counts by the full texture size, without pixelScale, so
            // the sampled corner regions stay fixed at any drawn size. Example: a 16-texel top
            // border on a 256-texel-tall texture puts uvTop2 0.0625 below uvRect.Top.
            var uvRect = Sprite.UVRect;
            var uvLeft1 = uvRect.Left;
            var uvLeft2 = uvRect.Left + LeftBorderPixels / texDimensions.X;
            var uvRight1 = uvRect.Right - RightBorderPixels / texDimensions.X;
            var uvRight2 = uvRect.Right;

            var uvTop1 = uvRect.Top;
            var uvTop2 = uvRect.Top + TopBorderPixels / texDimensions.Y;
            var uvBottom1 = uvRect.Bottom - BottomBorderPixels / texDimensions.Y;
            var uvBottom2 = uvRect.Bottom;

            var col = Sprite.VertexColor * colorFactor;

            // Vertices form a grid read row by row: v1 to v4 on the top edge, v5 to v8 under the
            // top border, v9 to v12 above the bottom border and v13 to v16 on the bottom edge.
            // Neighbouring quads reuse the same vertices, so their edges meet exactly.
            var v1 = new Vert(new Vector3D(left1, top1, zDepth), col, new Vector2D(uvLeft1, uvTop1));
            var v2 = new Vert(new Vector3D(left2, top1, zDepth), col, new Vector2D(uvLeft2, uvTop1));
            var v3 = new Vert(new Vector3D(right1, top1, zDepth), col, new Vector2D(uvRight1, uvTop1));
            var v4 = new Vert(new Vector3D(right2, top1, zDepth), col, new Vector2D(uvRight2, uvTop1));

            var v5 = new Vert(new Vector3D(left1, top2, zDepth), col, new Vector2D(uvLeft1, uvTop2));
            var v6 = new Vert(new Vector3D(left2, top2, zDepth), col, new Vector2D(uvLeft2, uvTop2));
            var v7 = new Vert(new Vector3D(right1, top2, zDepth), col, new Vector2D(uvRight1, uvTop2));
            var v8 = new Vert(new Vector3D(right2, top2, zDepth), col, new Vector2D(uvRight2, uvTop2));

            var v9 = new Vert(new Vector3D(left1, bottom1, zDepth), col, new Vector2D(uvLeft1, uvBottom1));
            var v10 = new Vert(new Vector3D(left2, bottom1, zDepth), col, new Vector2D(uvLeft2, uvBottom1));
            var v11 = new Vert(new Vector3D(right1, bottom1, zDepth), col, new Vector2D(uvRight1, uvBottom1));
            var v12 = new Vert(new Vector3D(right2, bottom1, zDepth), col, new Vector2D(uvRight2, uvBottom1));

            var v13 = new Vert(new Vector3D(left1, bottom2, zDepth), col, new Vector2D(uvLeft1, uvBottom2));
            var v14 = new Vert(new Vector3D(left2, bottom2, zDepth), col, new Vector2D(uvLeft2, uvBottom2));
            var v15 = new Vert(new Vector3D(right1, bottom2, zDepth), col, new Vector2D(uvRight1, uvBottom2));
            var v16 = new Vert(new Vector3D(right2, bottom2, zDepth), col, new Vector2D(uvRight2, uvBottom2));


            // Rotation happens after UVs are assigned, so the texture turns with the panel. Only X
            // and Y are rotated and zDepth is reapplied unchanged. Cosine and sine are computed
            // once for all sixteen points.
            if (rot != Direction.Zero) {
                var rotAbout = rect.Center;
                var cos = (float)Math.Cos(rot);
                var sin = (float)Math.Sin(rot);

                v1.Location = new Vector3D(((Vector2D)v1.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v2.Location = new Vector3D(((Vector2D)v2.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v3.Location = new Vector3D(((Vector2D)v3.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v4.Location = new Vector3D(((Vector2D)v4.Location).RotateAround(rotAbout, cos, sin), zDepth);

                v5.Location = new Vector3D(((Vector2D)v5.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v6.Location = new Vector3D(((Vector2D)v6.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v7.Location = new Vector3D(((Vector2D)v7.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v8.Location = new Vector3D(((Vector2D)v8.Location).RotateAround(rotAbout, cos, sin), zDepth);

                v9.Location = new Vector3D(((Vector2D)v9.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v10.Location = new Vector3D(((Vector2D)v10.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v11.Location = new Vector3D(((Vector2D)v11.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v12.Location = new Vector3D(((Vector2D)v12.Location).RotateAround(rotAbout, cos, sin), zDepth);

                v13.Location = new Vector3D(((Vector2D)v13.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v14.Location = new Vector3D(((Vector2D)v14.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v15.Location = new Vector3D(((Vector2D)v15.Location).RotateAround(rotAbout, cos, sin), zDepth);
                v16.Location = new Vector3D(((Vector2D)v16.Location).RotateAround(rotAbout, cos, sin), zDepth);
            }

            // The material is set once for all nine quads, since they all sample the same sprite.
            App.Renderer.SetToMaterial(Sprite);

            // Quad corners are given as top-left, top-right, bottom-left, bottom-right from two
            // adjacent grid rows. This first row covers the top-left corner, the top edge and the
            // top-right corner, the next the sides and centre, the last the bottom.
            var quad = new Quad(v1, v2, v5, v6);
            App.Renderer.Draw(ref quad);

            quad = new Quad(v2, v3, v6, v7);
            App.Renderer.Draw(ref quad);

            quad = new Quad(v3, v4, v7, v8);
            App.Renderer.Draw(ref quad);


            quad = new Quad(v5, v6, v9, v10);
            App.Renderer.Draw(ref quad);

            quad = new Quad(v6, v7, v10, v11);
            App.Renderer.Draw(ref quad);

            quad = new Quad(v7, v8, v11, v12);
            App.Renderer.Draw(ref quad);


            quad = new Quad(v9, v10, v13, v14);
            App.Renderer.Draw(ref quad);

            quad = new Quad(v10, v11, v14, v15);
            App.Renderer.Draw(ref quad);

            quad = new Quad(v11, v12, v15, v16);
            App.Renderer.Draw(ref quad);
        }
    }
}
