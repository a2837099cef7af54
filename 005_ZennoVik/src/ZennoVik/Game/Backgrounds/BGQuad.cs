using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;

namespace ZennoVik.Game.Backgrounds
{
	/// <summary>
	/// A vertex of a background object: the background shader turns it about the object's center by its rotation
	/// speed and adds its twinkle color in a cycle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	internal struct BGVert
	{
		/// <summary>Position; Z is the object's depth.</summary>
		[VertexField(SemanticClass.Position)]
		public Vector3D Location;

		/// <summary>Center of the object, which it turns about.</summary>
		[VertexField(SemanticClass.TexCoord, 1)]
		public Vector2D Center;

		[VertexField(SemanticClass.Color)]
		public Color Color;

		[VertexField(SemanticClass.TexCoord)]
		public Vector2D TextureUV;

		/// <summary>Radians per second.</summary>
		[VertexField(SemanticClass.TexCoord, 2)]
		public float RotSpeed;

		/// <summary>Length of one twinkle cycle in seconds (0 for none).</summary>
		[VertexField(SemanticClass.TexCoord, 3)]
		public float TwinkleInterval;

		/// <summary>Where in its cycle the object starts.</summary>
		[VertexField(SemanticClass.TexCoord, 4)]
		public float TwinkleOffset;

		/// <summary>Color added at the peak of a twinkle.</summary>
		[VertexField(SemanticClass.Color, 1)]
		public Color TwinkleColor;
	}

	/// <summary>
	/// Four <see cref="BGVert"/>s drawing one background object.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(BGVert))]
	internal struct BGQuad : ICustomPrimitive
	{
		#region Fields

		public BGVert V1;
		public BGVert V2;
		public BGVert V3;
		public BGVert V4;

		#endregion

		#region Methods

		/// <summary>
		/// Places the quad over the rect, turned by the angle about the rect's center.
		/// </summary>
		public void SetPosition(Rect rect, float radians)
		{
			Vector2D center = rect.Center;
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			V1.Location = Corner(rect.Left, rect.Top, center, c, s, V1.Location.Z);
			V2.Location = Corner(rect.Right, rect.Top, center, c, s, V2.Location.Z);
			V3.Location = Corner(rect.Left, rect.Bottom, center, c, s, V3.Location.Z);
			V4.Location = Corner(rect.Right, rect.Bottom, center, c, s, V4.Location.Z);
			V1.Center = center;
			V2.Center = center;
			V3.Center = center;
			V4.Center = center;
		}

		public void SetUVs(Rect uvRect)
		{
			V1.TextureUV = new Vector2D(uvRect.Left, uvRect.Top);
			V2.TextureUV = new Vector2D(uvRect.Right, uvRect.Top);
			V3.TextureUV = new Vector2D(uvRect.Left, uvRect.Bottom);
			V4.TextureUV = new Vector2D(uvRect.Right, uvRect.Bottom);
		}

		public void SetZ(float z)
		{
			V1.Location.Z = z;
			V2.Location.Z = z;
			V3.Location.Z = z;
			V4.Location.Z = z;
		}

		public void SetRotSpeed(float radiansPerSecond)
		{
			V1.RotSpeed = radiansPerSecond;
			V2.RotSpeed = radiansPerSecond;
			V3.RotSpeed = radiansPerSecond;
			V4.RotSpeed = radiansPerSecond;
		}

		public void SetColor(Color color)
		{
			V1.Color = color;
			V2.Color = color;
			V3.Color = color;
			V4.Color = color;
		}

		public void SetTwinkle(float interval, float offset, Color color)
		{
			V1.TwinkleInterval = V2.TwinkleInterval = V3.TwinkleInterval = V4.TwinkleInterval = interval;
			V1.TwinkleOffset = V2.TwinkleOffset = V3.TwinkleOffset = V4.TwinkleOffset = offset;
			V1.TwinkleColor = V2.TwinkleColor = V3.TwinkleColor = V4.TwinkleColor = color;
		}

		private static Vector3D Corner(float x, float y, Vector2D center, float c, float s, float z)
		{
			float dx = x - center.X, dy = y - center.Y;
			return new Vector3D(center.X + c * dx - s * dy, center.Y + s * dx + c * dy, z);
		}

		#endregion

		#region ICustomPrimitive

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitTo(byte* dest)
		{
			*(BGQuad*)dest = this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitFrom(byte* source)
		{
			this = *(BGQuad*)source;
		}

		#endregion
	}
}
