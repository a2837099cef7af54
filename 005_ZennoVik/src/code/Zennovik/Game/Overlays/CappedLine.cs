/*
 * Draws a textured line between two points as three quads: a begin cap, a stretched middle and an
 * end cap. The quads are laid out axis-aligned around the segment's midpoint and then rotated into
 * place. The sprite, thickness and cap pixel widths are serialized fields that set which parts of
 * the texture form the caps.
 */
namespace ZennoVik.Game.Overlays
{
    using System;
    using Halfling;
    using Halfling.Geometry;
    using Halfling.Graphics;
    using Halfling.Serialization;
    using Math = System.Math;

    /// <summary>
    ///   Represents a 2D-line with the halfs of the texture as caps.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    internal class CappedLine
    {
        /// <summary>
        ///   The sprite used to draw the line.
        /// </summary>
        [Serial]
        public ISprite Sprite;

        /// <summary>
        ///   The thickness of the line, in pixels.
        /// </summary>
        [Serial]
        public float Thickness;

        /// <summary>
        ///   The pixels of texture to use for the cap at the begin of the line.
        /// </summary>
        [Serial]
        public float CapBeginPixels;

        /// <summary>
        ///   The pixels of texture to use for the cap at the end of the line.
        /// </summary>
        [Serial]
        public float CapEndPixels;

        /// <summary>
        ///   Draws this instance.
        /// </summary>
        public void Draw(Vector2D begin, Vector2D end, Color colorFactor, float zDepth = 0, float thicknessScale = 1)
        {
            // The texture's actual width converts the cap pixel counts into UV fractions further
            // down.
            var size = this.Sprite.Texture.ActualSize;
            var center = (begin + end) / 2;

            float length = (end - begin).Magnitude;
            float thickness = this.Thickness * thicknessScale;
            // Each cap extends past its endpoint by half the thickness, whatever the cap pixel
            // counts are. For example, begin (0,0), end (100,0) and thickness 10 give a box from x
            // 0 to 100 and y -5 to 5, a left cap from -5 to 0 and a right cap from 100 to 105.
            float border = thickness / 2;
            var angle = begin.DirectionTo(end);
            // The box is as long as the segment and centered on its midpoint, so before rotation
            // its left and right edges sit exactly on begin and end.
            var box = Rect.CenteredOn(center, new Vector2D(length, thickness));
            var vertLeft = box.Left - border;
            var vertLeftBegin = box.Left;
            var vertRight = box.Right;
            var vertRightEnd = box.Right + border;
            var vertTop = box.Top;
            var vertBottom = box.Bottom;

            var uvRect = this.Sprite.UVRect;
            var uvLeft = uvRect.Left;
            // Cap pixel counts become UV offsets from the sprite's UV edges. For example, a
            // 64-pixel-wide texture with UVRect 0..1 and 16 begin pixels gives uvLeftBegin 0.25.
            var uvLeftBegin = uvRect.Left + this.CapBeginPixels / size.X;
            var uvRightEnd = uvRect.Right - this.CapEndPixels / size.X;
            var uvRight = uvRect.Right;
            var uvTop = uvRect.Top;
            var uvBottom = uvRect.Bottom;

            // The sprite's own vertex tint is multiplied by the caller's color factor.
            var vertexColor = this.Sprite.VertexColor * colorFactor;

            var vertTLeft = new Vert(new Vector3D(vertLeft, vertTop, zDepth), vertexColor, new Vector2D(uvLeft, uvTop));
            var vertTLeftBegin = new Vert(new Vector3D(vertLeftBegin, vertTop, zDepth), vertexColor, new Vector2D(uvLeftBegin, uvTop));
            var vertTRightEnd = new Vert(new Vector3D(vertRight, vertTop, zDepth), vertexColor, new Vector2D(uvRightEnd, uvTop));
            var vertTRight = new Vert(new Vector3D(vertRightEnd, vertTop, zDepth), vertexColor, new Vector2D(uvRight, uvTop));
            var vertBLeft = new Vert(new Vector3D(vertLeft, vertBottom, zDepth), vertexColor, new Vector2D(uvLeft, uvBottom));
            var vertBLeftBegin = new Vert(new Vector3D(vertLeftBegin, vertBottom, zDepth), vertexColor, new Vector2D(uvLeftBegin, uvBottom));
            var vertBRightEnd = new Vert(new Vector3D(vertRight, vertBottom, zDepth), vertexColor, new Vector2D(uvRightEnd, uvBottom));
            var vertBRight = new Vert(new Vector3D(vertRightEnd, vertBottom, zDepth), vertexColor, new Vector2D(uvRight, uvBottom));

            // A zero direction needs no rotation because the vertices already lie along the x
            // axis.
            if (angle != Direction.Zero)
            {
                // Cosine and sine are computed once and reused for all eight vertices.
                var cos = (float)Math.Cos(angle);
                var sin = (float)Math.Sin(angle);

                // Each vertex is rotated about the midpoint in 2D; z is set again because the cast
                // to Vector2D drops it.
                vertTLeft.Location = new Vector3D(((Vector2D)vertTLeft.Location).RotateAround(center, cos, sin), zDepth);
                vertTLeftBegin.Location = new Vector3D(((Vector2D)vertTLeftBegin.Location).RotateAround(center, cos, sin), zDepth);
                vertTRightEnd.Location = new Vector3D(((Vector2D)vertTRightEnd.Location).RotateAround(center, cos, sin), zDepth);
                vertTRight.Location = new Vector3D(((Vector2D)vertTRight.Location).RotateAround(center, cos, sin), zDepth);
                vertBLeft.Location = new Vector3D(((Vector2D)vertBLeft.Location).RotateAround(center, cos, sin), zDepth);
                vertBLeftBegin.Location = new Vector3D(((Vector2D)vertBLeftBegin.Location).RotateAround(center, cos, sin), zDepth);
                vertBRightEnd.Location = new Vector3D(((Vector2D)vertBRightEnd.Location).RotateAround(center, cos, sin), zDepth);
                vertBRight.Location = new Vector3D(((Vector2D)vertBRight.Location).RotateAround(center, cos, sin), zDepth);
            }

            // The material is set once for all three quads.
            App.Renderer.SetToMaterial(this.Sprite);
            // The quads share their inner edge vertices, so the caps and the middle join without
            // gaps. Vertex order is top-left, top-right, bottom-left, bottom-right.
            var quad = new Quad(vertTLeft, vertTLeftBegin, vertBLeft, vertBLeftBegin);
            App.Renderer.Draw(ref quad);
            quad = new Quad(vertTLeftBegin, vertTRightEnd, vertBLeftBegin, vertBRightEnd);
            App.Renderer.Draw(ref quad);
            quad = new Quad(vertTRightEnd, vertTRight, vertBRightEnd, vertBRight);
            App.Renderer.Draw(ref quad);
        }
    }
}
