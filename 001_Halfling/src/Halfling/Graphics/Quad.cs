using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	/// <summary>
	/// A four-vertex rectangle primitive. V1 is the top-left corner, V2 the top-right, V3 the bottom-left and
	/// V4 the bottom-right (so its two triangles are V1 V2 V3 and V3 V2 V4).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(Vert))]
	public partial struct Quad : ICustomPrimitive, IEquatable<Quad>
	{
		#region Static Values

		/// <summary>
		/// The UV rectangle covering a whole texture.
		/// </summary>
		public static readonly Rect DefaultUVRect = new Rect(0f, 0f, 1f, 1f);

		#endregion

		#region Fields

		public Vert V1;
		public Vert V2;
		public Vert V3;
		public Vert V4;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a quad from its four corners (top-left, top-right, bottom-left, bottom-right).
		/// </summary>
		public Quad(Vert v1, Vert v2, Vert v3, Vert v4)
		{
			V1 = v1;
			V2 = v2;
			V3 = v3;
			V4 = v4;
		}

		/// <summary>
		/// A white quad over <paramref name="rect"/> with the whole texture.
		/// </summary>
		public Quad(Rect rect)
			: this(rect, Color.White, DefaultUVRect)
		{
		}

		/// <summary>
		/// A colored quad over <paramref name="rect"/> with the whole texture.
		/// </summary>
		public Quad(Rect rect, Color color)
			: this(rect, color, DefaultUVRect)
		{
		}

		/// <summary>
		/// A white quad over <paramref name="rect"/> showing <paramref name="uvRect"/> of the texture.
		/// </summary>
		public Quad(Rect rect, Rect uvRect)
			: this(rect, Color.White, uvRect)
		{
		}

		/// <summary>
		/// A colored quad over <paramref name="rect"/> showing <paramref name="uvRect"/> of the texture.
		/// </summary>
		public Quad(Rect rect, Color color, Rect uvRect)
		{
			V1 = new Vert(new Vector3D(rect.Left, rect.Top, 0f), color, new Vector2D(uvRect.Left, uvRect.Top));
			V2 = new Vert(new Vector3D(rect.Right, rect.Top, 0f), color, new Vector2D(uvRect.Right, uvRect.Top));
			V3 = new Vert(new Vector3D(rect.Left, rect.Bottom, 0f), color, new Vector2D(uvRect.Left, uvRect.Bottom));
			V4 = new Vert(new Vector3D(rect.Right, rect.Bottom, 0f), color, new Vector2D(uvRect.Right, uvRect.Bottom));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Moves the corners onto <paramref name="rect"/>, keeping Z, colors and UVs.
		/// </summary>
		public void SetPosition(Rect rect)
		{
			V1.Location.X = rect.Left;
			V1.Location.Y = rect.Top;
			V2.Location.X = rect.Right;
			V2.Location.Y = rect.Top;
			V3.Location.X = rect.Left;
			V3.Location.Y = rect.Bottom;
			V4.Location.X = rect.Right;
			V4.Location.Y = rect.Bottom;
		}

		/// <summary>
		/// Sets Z of all corners.
		/// </summary>
		public void SetZ(float z)
		{
			V1.Location.Z = z;
			V2.Location.Z = z;
			V3.Location.Z = z;
			V4.Location.Z = z;
		}

		/// <summary>
		/// Sets the color of all corners.
		/// </summary>
		public void SetColor(Color color)
		{
			V1.Color = color;
			V2.Color = color;
			V3.Color = color;
			V4.Color = color;
		}

		/// <summary>
		/// Sets the texture coordinates from <paramref name="uvRect"/>.
		/// </summary>
		public void SetUVs(Rect uvRect)
		{
			V1.TextureUV = new Vector2D(uvRect.Left, uvRect.Top);
			V2.TextureUV = new Vector2D(uvRect.Right, uvRect.Top);
			V3.TextureUV = new Vector2D(uvRect.Left, uvRect.Bottom);
			V4.TextureUV = new Vector2D(uvRect.Right, uvRect.Bottom);
		}

		/// <summary>
		/// Rotates the corners by <paramref name="radians"/> around <paramref name="point"/>.
		/// </summary>
		public void RotateAround(float radians, Vector2D point)
		{
			V1.Location = Rotate(V1.Location, radians, point);
			V2.Location = Rotate(V2.Location, radians, point);
			V3.Location = Rotate(V3.Location, radians, point);
			V4.Location = Rotate(V4.Location, radians, point);
		}

		private static Vector3D Rotate(Vector3D v, float radians, Vector2D point)
		{
			Vector2D r = new Vector2D(v.X, v.Y).RotateAround(point, radians);
			return new Vector3D(r.X, r.Y, v.Z);
		}

		public override bool Equals(object obj)
		{
			return obj is Quad && Equals((Quad)obj);
		}

		public bool Equals(Quad q)
		{
			return V1 == q.V1 && V2 == q.V2 && V3 == q.V3 && V4 == q.V4;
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

		public static bool operator ==(Quad a, Quad b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Quad a, Quad b)
		{
			return !a.Equals(b);
		}

		#endregion

		#region ICustomPrimitive

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitTo(byte* dest)
		{
			*(Quad*)dest = this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitFrom(byte* source)
		{
			this = *(Quad*)source;
		}

		#endregion
	}
}
