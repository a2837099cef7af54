using System;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	// A rotated placement of a Quad, which the 2D particle renderer (Halfling.Particles.Dim2.ParticleRenderer) draws with.
	public partial struct Quad
	{
		/// <summary>
		/// A quad over <paramref name="rect"/> turned by <paramref name="rotation"/> about its center,
		/// with the given vertex color and UVs.
		/// </summary>
		public Quad(Rect rect, Direction rotation, Color color, Rect uvRect)
			: this(rect, color, uvRect)
		{
			SetPosition(rect, rotation);
		}

		/// <summary>
		/// A quad over <paramref name="rect"/> turned by <paramref name="rotation"/> about its center,
		/// with the sprite's color and UVs.
		/// </summary>
		public Quad(Rect rect, Direction rotation, ISprite sprite)
			: this(rect, rotation, sprite.VertexColor, sprite.UVRect)
		{
		}

		/// <summary>
		/// Moves the corners onto <paramref name="rect"/> turned by <paramref name="rotation"/> about its center,
		/// keeping Z, colors and UVs.
		/// </summary>
		public void SetPosition(Rect rect, Direction rotation)
		{
			float radians = rotation;
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			float cx = rect.Left + rect.Width * 0.5f;
			float cy = rect.Top + rect.Height * 0.5f;
			float hw = rect.Width * 0.5f;
			float hh = rect.Height * 0.5f;

			SetCorner(ref V1, -hw, -hh, cx, cy, cos, sin);
			SetCorner(ref V2, hw, -hh, cx, cy, cos, sin);
			SetCorner(ref V3, -hw, hh, cx, cy, cos, sin);
			SetCorner(ref V4, hw, hh, cx, cy, cos, sin);
		}

		private static void SetCorner(ref Vert v, float x, float y, float cx, float cy, float cos, float sin)
		{
			v.Location.X = cx + x * cos - y * sin;
			v.Location.Y = cy + x * sin + y * cos;
		}
	}
}
