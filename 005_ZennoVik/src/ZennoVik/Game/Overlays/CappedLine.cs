/*
 * Draws a line between two world points as a strip of three textured quads: a left cap, a
 * stretched middle and a right cap. The cap ends of the sprite keep their look while the middle
 * stretches to the line's length. Draw lays eight vertices on an axis-aligned rectangle centred at
 * the line's midpoint and gives the caps CapBeginPixels and CapEndPixels of texture width. It then
 * rotates the vertices about the midpoint toward the end point. GetRenderBounds grows the box
 * around the two end points by half the same scaled thickness.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using System;
using static Halfling.App;

namespace ZennoVik.Game.Overlays
{
	[ReflectiveSerializable(Explicit = true)]
	class CappedLine
	{
		/// <param name="begin">World-space beginning of line.</param>
		/// <param name="end">World-space ending of line.</param>
		/// <param name="colorFactor">Factor to multiply Sprite.VertexColor.</param>
		/// <param name="zDepth">World-space depth that the line should be drawn at.</param>
		/// <param name="thicknessScale">Scale to multiply Thickness by.</param>
		public void Draw(Vector2D begin, Vector2D end, Color colorFactor, float zDepth = 0f, float thicknessScale = 1f)
		{
			// Pixel calculations

			var pixels = Sprite.Texture.ActualSize;

			// Thickness

			float thickness = Thickness * thicknessScale;
			// Each cap reaches half the thickness past its end point, so the drawn line is longer
			// than the segment by one full thickness.
			float thickness2 = thickness / 2f;

			// Line calculations

			var center = (begin + end) / 2f;
			// The strip is first built along the x axis with this length, then turned by rotation.
			// This avoids any per-axis trigonometry when laying out the vertices.
			var length = (end - begin).Magnitude;
			var rotation = begin.DirectionTo(end);

			// Core quad

			var quad = Rect.CenteredOn(center, new Vector2D(length, thickness));

			// Base locations

			var L = quad.Left - thickness2;
			// X positions of the four vertex columns. Example: length 10 and thickness 2 centred
			// at 0 give L = -6, LC = -5, RC = 5 and R = 6, so each cap is 1 unit wide.
			var LC = quad.Left;
			var RC = quad.Right;
			var R = quad.Right + thickness2;

			var T = quad.Top;
			var B = quad.Bottom;

			// Base UVs

			var uvQuad = Sprite.UVRect;

			var uvL = uvQuad.Left;
			// Cap widths are converted from pixels to UV by the full texture width. Example:
			// CapBeginPixels 8 on a 64-pixel-wide texture moves the inner left U by 0.125 from the
			// UV rect's left edge.
			var uvLC = uvQuad.Left + CapBeginPixels / pixels.X;
			var uvRC = uvQuad.Right - CapEndPixels / pixels.X;
			var uvR = uvQuad.Right;

			var uvT = uvQuad.Top;
			var uvB = uvQuad.Bottom;

			// Verts

			var color = Sprite.VertexColor * colorFactor;

			// The top row and bottom row share the same four U values, so the whole texture height
			// spans the line's thickness.
			var TL = new Vert(new Vector3D(L, T, zDepth), color, new Vector2D(uvL, uvT));
			var TLC = new Vert(new Vector3D(LC, T, zDepth), color, new Vector2D(uvLC, uvT));
			var TRC = new Vert(new Vector3D(RC, T, zDepth), color, new Vector2D(uvRC, uvT));
			var TR = new Vert(new Vector3D(R, T, zDepth), color, new Vector2D(uvR, uvT));

			var BL = new Vert(new Vector3D(L, B, zDepth), color, new Vector2D(uvL, uvB));
			var BLC = new Vert(new Vector3D(LC, B, zDepth), color, new Vector2D(uvLC, uvB));
			var BRC = new Vert(new Vector3D(RC, B, zDepth), color, new Vector2D(uvRC, uvB));
			var BR = new Vert(new Vector3D(R, B, zDepth), color, new Vector2D(uvR, uvB));

			// Rotate verts

			if (rotation != Direction.Zero)
			{
				// Cosine and sine are computed once and shared by all eight rotations.
				var cos = (float)Math.Cos((float)rotation);
				var sin = (float)Math.Sin((float)rotation);

				TL.Location = new Vector3D(((Vector2D)TL.Location).RotateAround(center, cos, sin), zDepth);
				TLC.Location = new Vector3D(((Vector2D)TLC.Location).RotateAround(center, cos, sin), zDepth);
				TRC.Location = new Vector3D(((Vector2D)TRC.Location).RotateAround(center, cos, sin), zDepth);
				TR.Location = new Vector3D(((Vector2D)TR.Location).RotateAround(center, cos, sin), zDepth);

				BL.Location = new Vector3D(((Vector2D)BL.Location).RotateAround(center, cos, sin), zDepth);
				BLC.Location = new Vector3D(((Vector2D)BLC.Location).RotateAround(center, cos, sin), zDepth);
				BRC.Location = new Vector3D(((Vector2D)BRC.Location).RotateAround(center, cos, sin), zDepth);
				BR.Location = new Vector3D(((Vector2D)BR.Location).RotateAround(center, cos, sin), zDepth);
			}

			// Draw

			Graphics.SetToMaterial(Sprite);
			// Passes the world-space length to the material through ShaderConstantIDs.Length
			// before any quad is drawn.
			Graphics.SetFloat(ShaderConstantIDs.Length, length);

			// The quads share the vertices TLC/BLC and TRC/BRC, so the cap and middle pieces meet
			// with no gap.
			Graphics.Draw(new Quad(TL, TLC, BL, BLC));
			Graphics.Draw(new Quad(TLC, TRC, BLC, BRC));
			Graphics.Draw(new Quad(TRC, TR, BRC, BR));
		}

		public Rect GetRenderBounds(Vector2D begin, Vector2D end, float thicknessScale = 1f)
		{
			float thickness = Thickness * thicknessScale;
			float thickness2 = thickness / 2f;

			// Pass the same thicknessScale as Draw, so the box grows by the same half thickness.
			return Rect.BoundPoints(begin, end).Inflate(thickness2, thickness2);
		}

		/// <summary>
		/// Sprite supplies the texture, UV rect, vertex colour and material for Draw.
		/// </summary>
		[Serial]
		public ISprite Sprite;

		[Serial]
		public float Thickness;

		/// <summary>
		/// Cap widths are in texture pixels, not world units.
		/// </summary>
		[Serial]
		public float CapBeginPixels;

		[Serial]
		public float CapEndPixels;
	}
}
