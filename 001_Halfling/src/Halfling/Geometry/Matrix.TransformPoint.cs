using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// TransformPoint and TransformOffset, which render trees, scene nodes and sprites call.
	/// </summary>
	public partial struct Matrix
	{
		#region Point, Offset and Rect Transforms

		/// <summary>
		/// Transforms the specified point by this Matrix,
		/// optionally applying a perspective divide afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector4D TransformPoint(Vector4D point, bool perspectiveDivide = true)
		{
			Vector4D transformed = new Vector4D(
				(XX * point.X) + (XY * point.Y) + (XZ * point.Z) + (XW * point.W),
				(YX * point.X) + (YY * point.Y) + (YZ * point.Z) + (YW * point.W),
				(ZX * point.X) + (ZY * point.Y) + (ZZ * point.Z) + (ZW * point.W),
				(WX * point.X) + (WY * point.Y) + (WZ * point.Z) + (WW * point.W)
			);
			if (perspectiveDivide)
			{
				transformed /= transformed.W;
			}

			return transformed;
		}

		/// <summary>
		/// Transforms the specified point by this Matrix,
		/// optionally applying a perspective divide afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3D TransformPoint(Vector3D point, bool perspectiveDivide = true)
		{
			Vector3D transformed = new Vector3D(
				(XX * point.X) + (XY * point.Y) + (XZ * point.Z) + (XW),
				(YX * point.X) + (YY * point.Y) + (YZ * point.Z) + (YW),
				(ZX * point.X) + (ZY * point.Y) + (ZZ * point.Z) + (ZW)
			);
			if (perspectiveDivide)
			{
				float w = (WX * point.X) + (WY * point.Y) + (WZ * point.Z) + (WW);
				transformed /= w;
			}

			return transformed;
		}

		/// <summary>
		/// Transforms the specified offset by this Matrix,
		/// ignoring the translation and perspective components.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3D TransformOffset(Vector3D offset)
		{
			Vector3D transformed = new Vector3D(
				(XX * offset.X) + (XY * offset.Y) + (XZ * offset.Z),
				(YX * offset.X) + (YY * offset.Y) + (YZ * offset.Z),
				(ZX * offset.X) + (ZY * offset.Y) + (ZZ * offset.Z)
			);
			return transformed;
		}

		/// <summary>
		/// Transforms the specified point by this Matrix,
		/// optionally applying a perspective divide afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D TransformPoint(Vector2D point, bool perspectiveDivide = true)
		{
			Vector2D transformed = new Vector2D(
				(XX * point.X) + (XY * point.Y) + (XW),
				(YX * point.X) + (YY * point.Y) + (YW)
			);
			if (perspectiveDivide)
			{
				float w = (WX * point.X) + (WY * point.Y) + WW;
				transformed /= w;
			}

			return transformed;
		}

		/// <summary>
		/// Transforms the specified offset by this Matrix,
		/// ignoring the translation and perspective components.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D TransformOffset(Vector2D offset)
		{
			Vector2D transformed = new Vector2D(
				(XX * offset.X) + (XY * offset.Y),
				(YX * offset.X) + (YY * offset.Y)
			);
			return transformed;
		}

		/// <summary>
		/// The bounds of the transformed corners of <paramref name="rect"/> (as Transform(Rect)).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Rect TransformRect(Rect rect)
		{
			return Transform(rect);
		}

		#endregion

		#region Composition

		/// <summary>
		/// The product <paramref name="m1"/> * <paramref name="m2"/>: transforming by it transforms by
		/// <paramref name="m2"/> first, then by <paramref name="m1"/> (a parent's world transform, then a child's local one).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Product(Matrix m1, Matrix m2)
		{
			return m1 * m2;
		}

		/// <summary>
		/// The transform that scales, then rotates (Euler angles in radians), then translates (as Transformation3D).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Transformation(Vector3D scaling, Vector3D rotation, Vector3D translation, out Matrix result)
		{
			result = Transformation3D(scaling, rotation, translation);
		}

		#endregion
	}
}
