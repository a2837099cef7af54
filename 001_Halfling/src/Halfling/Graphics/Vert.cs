using System;
using System.Runtime.InteropServices;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	/// <summary>
	/// One vertex of a drawn primitive: position, color and texture coordinate.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct Vert : IEquatable<Vert>
	{
		/// <summary>
		/// The position (Z orders drawing).
		/// </summary>
		[VertexField(SemanticClass.Position)]
		public Vector3D Location;
		/// <summary>
		/// The vertex color.
		/// </summary>
		[VertexField(SemanticClass.Color)]
		public Color Color;
		/// <summary>
		/// The texture coordinate.
		/// </summary>
		[VertexField(SemanticClass.TexCoord)]
		public Vector2D TextureUV;

		public Vert(Vector3D location, Color color, Vector2D textureUV)
		{
			Location = location;
			Color = color;
			TextureUV = textureUV;
		}

		public Vert(Vector2D location, Color color, Vector2D textureUV)
			: this(new Vector3D(location.X, location.Y, 0f), color, textureUV)
		{
		}

		public override bool Equals(object obj)
		{
			return obj is Vert && Equals((Vert)obj);
		}

		public bool Equals(Vert v)
		{
			return Location == v.Location && Color == v.Color && TextureUV == v.TextureUV;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int h = Location.GetHashCode();
				h = (h * 397) ^ Color.GetHashCode();
				return (h * 397) ^ TextureUV.GetHashCode();
			}
		}

		public static bool operator ==(Vert a, Vert b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vert a, Vert b)
		{
			return !a.Equals(b);
		}
	}
}
