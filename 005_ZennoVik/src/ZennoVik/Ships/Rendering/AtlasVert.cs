using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;

namespace ZennoVik.Ships.Rendering
{
	/// <summary>
	/// A vertex of a ship sprite drawn from a texture atlas: its place, color, where its first animation frame lies in
	/// the atlas and how the animation runs (the shader picks the frame from the time).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	internal struct AtlasVert : ICustomPrimitive, IEquatable<AtlasVert>
	{
		#region Fields

		/// <summary>Position; Z carries the time the crew shader interpolates with.</summary>
		[VertexField(SemanticClass.Position)]
		public Vector3D Location;

		[VertexField(SemanticClass.Color)]
		public Color Color;

		/// <summary>Texture coordinate of this corner in the atlas, for the first animation frame.</summary>
		[VertexField(SemanticClass.TexCoord)]
		public Vector2D AnimTextureUV;

		/// <summary>Coordinate of this corner within the sprite (0 to 1), or an offset the crew shader lerps from.</summary>
		[VertexField(SemanticClass.TexCoord, 1)]
		public Vector2D SpriteUV;

		/// <summary>Center of the drawn object and (Z) a rotation offset the crew shader lerps from.</summary>
		[VertexField(SemanticClass.TexCoord, 2)]
		public Vector3D Center;

		/// <summary>Time the animation started.</summary>
		[VertexField(SemanticClass.TexCoord, 3)]
		public float AnimStartTime;

		/// <summary>Time each animation frame shows.</summary>
		[VertexField(SemanticClass.TexCoord, 4)]
		public float AnimInterval;

		/// <summary>Number of animation frames.</summary>
		[VertexField(SemanticClass.TexCoord, 5)]
		public float AnimFrameCount;

		/// <summary>Horizontal texture offset from one frame to the next in the atlas.</summary>
		[VertexField(SemanticClass.TexCoord, 6)]
		public float AnimFrameUVOffset;

		/// <summary>1 when the animation stops at its last frame, 0 when it loops.</summary>
		[VertexField(SemanticClass.TexCoord, 7)]
		public float AnimClamp;

		#endregion

		#region Methods

		public bool Equals(AtlasVert v)
		{
			return Location == v.Location && Color == v.Color && AnimTextureUV == v.AnimTextureUV &&
				SpriteUV == v.SpriteUV && Center == v.Center && AnimStartTime == v.AnimStartTime &&
				AnimInterval == v.AnimInterval && AnimFrameCount == v.AnimFrameCount &&
				AnimFrameUVOffset == v.AnimFrameUVOffset && AnimClamp == v.AnimClamp;
		}

		public override bool Equals(object obj)
		{
			return obj is AtlasVert && Equals((AtlasVert)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int h = Location.GetHashCode();
				h = (h * 397) ^ AnimTextureUV.GetHashCode();
				return (h * 397) ^ AnimStartTime.GetHashCode();
			}
		}

		public static bool operator ==(AtlasVert a, AtlasVert b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AtlasVert a, AtlasVert b)
		{
			return !a.Equals(b);
		}

		#endregion

		#region ICustomPrimitive

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitTo(byte* dest)
		{
			*(AtlasVert*)dest = this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitFrom(byte* source)
		{
			this = *(AtlasVert*)source;
		}

		#endregion
	}
}
