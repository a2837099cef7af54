using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;

namespace ZennoVik.Ships.Rendering
{
	/// <summary>
	/// Four <see cref="AtlasVert"/>s drawing one <see cref="AtlasSprite"/> (from its place in the atlas) over a rect,
	/// turned about the rect's center.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(AtlasVert))]
	internal struct AtlasQuad : ICustomPrimitive, IEquatable<AtlasQuad>
	{
		#region Fields

		public AtlasVert V1;
		public AtlasVert V2;
		public AtlasVert V3;
		public AtlasVert V4;

		#endregion

		#region Constructors

		/// <summary>
		/// A quad whose animation starts at time 0.
		/// </summary>
		public AtlasQuad(Rect rect, float radians, AtlasSprite sprite, int uvRot = 0)
			: this(rect, radians, 0f, sprite, uvRot)
		{
		}

		/// <summary>
		/// A quad over the rect, turned by the angle about the rect's center, showing the sprite (its UVs turned by
		/// extra quarter turns) with its animation starting at the given time.
		/// </summary>
		public AtlasQuad(Rect rect, float radians, float animStartTime, AtlasSprite sprite, int uvRot = 0)
		{
			if (sprite == null) throw new ArgumentNullException(nameof(sprite));

			Rect uv = sprite.UVRect;
			var vert = new AtlasVert
			{
				Color = sprite.VertexColor,
				Center = new Vector3D(rect.Center.X, rect.Center.Y, 0f),
				AnimStartTime = animStartTime,
				AnimInterval = (float)sprite.AnimationInterval,
				AnimFrameCount = Math.Max(1, sprite.FrameCount),
				AnimFrameUVOffset = sprite.HorizontalUVOffsetPerFrame,
				AnimClamp = sprite.ClampAnimation ? 1f : 0f,
			};

			V1 = vert;
			V2 = vert;
			V3 = vert;
			V4 = vert;
			V1.Location = new Vector3D(rect.Left, rect.Top, 0f);
			V2.Location = new Vector3D(rect.Right, rect.Top, 0f);
			V3.Location = new Vector3D(rect.Left, rect.Bottom, 0f);
			V4.Location = new Vector3D(rect.Right, rect.Bottom, 0f);
			V1.AnimTextureUV = new Vector2D(uv.Left, uv.Top);
			V2.AnimTextureUV = new Vector2D(uv.Right, uv.Top);
			V3.AnimTextureUV = new Vector2D(uv.Left, uv.Bottom);
			V4.AnimTextureUV = new Vector2D(uv.Right, uv.Bottom);
			V1.SpriteUV = new Vector2D(0f, 0f);
			V2.SpriteUV = new Vector2D(1f, 0f);
			V3.SpriteUV = new Vector2D(0f, 1f);
			V4.SpriteUV = new Vector2D(1f, 1f);

			int rot = ((sprite.UVRotation + uvRot) % 4 + 4) % 4;
			if (rot != 0) AtlasSprite.RotateQuadUVs(ref this, rot);
			if (radians != 0f) RotateAround(rect.Center, radians);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Turns the corners about a point.
		/// </summary>
		public void RotateAround(Vector2D point, float radians)
		{
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			Rotate(ref V1.Location, point, c, s);
			Rotate(ref V2.Location, point, c, s);
			Rotate(ref V3.Location, point, c, s);
			Rotate(ref V4.Location, point, c, s);
		}

		/// <summary>
		/// Turns the corners about a point.
		/// </summary>
		public void RotateAround(Vector2D point, Direction direction)
		{
			RotateAround(point, (float)direction);
		}

		/// <summary>
		/// Multiplies the corner colors (tints the sprite).
		/// </summary>
		public void MultiplyColor(Color color)
		{
			V1.Color *= color;
			V2.Color *= color;
			V3.Color *= color;
			V4.Color *= color;
		}

		private static void Rotate(ref Vector3D v, Vector2D point, float c, float s)
		{
			float x = v.X - point.X, y = v.Y - point.Y;
			v.X = point.X + c * x - s * y;
			v.Y = point.Y + s * x + c * y;
		}

		public bool Equals(AtlasQuad q)
		{
			return V1 == q.V1 && V2 == q.V2 && V3 == q.V3 && V4 == q.V4;
		}

		public override bool Equals(object obj)
		{
			return obj is AtlasQuad && Equals((AtlasQuad)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int h = V1.GetHashCode();
				h = (h * 397) ^ V2.GetHashCode();
				h = (h * 397) ^ V3.GetHashCode();
				return (h * 397) ^ V4.GetHashCode();
			}
		}

		public static bool operator ==(AtlasQuad a, AtlasQuad b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AtlasQuad a, AtlasQuad b)
		{
			return !a.Equals(b);
		}

		#endregion

		#region ICustomPrimitive

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitTo(byte* dest)
		{
			*(AtlasQuad*)dest = this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitFrom(byte* source)
		{
			this = *(AtlasQuad*)source;
		}

		#endregion
	}
}
