using System;
using static System.Runtime.CompilerServices.Unsafe;

namespace Halfling.Geometry
{
	public partial struct Matrix
	{
		#region Shape Transforms

		/// <summary>
		/// Returns this shape, transformed by applying this Matrix to each of its points. The shape returned may not
		/// always be of the same type as this one.
		/// </summary>
		public IShape TransformShape(IShape shape)
		{
			return Transform(shape);
		}

		/// <summary>
		/// Returns this shape, transformed by applying this Matrix to each of its points. The shape returned is
		/// guaranteed to be of the same type as this shape.
		/// </summary>
		public T TransformShape<T>(T shape) where T : struct, IShape
		{
			Type T_type = typeof(T);

			if (T_type == typeof(Vector2D))
			{
				ref Vector2D s = ref As<T, Vector2D>(ref shape);
				s = Transform(s, true);
			}
			else if (T_type == typeof(Vector3D))
			{
				ref Vector3D s = ref As<T, Vector3D>(ref shape);
				s = Transform(s, true);
			}
			else if (T_type == typeof(Vector4D))
			{
				ref Vector4D s = ref As<T, Vector4D>(ref shape);
				s = Transform(s, true);
			}
			else if (T_type == typeof(Segment))
			{
				ref Segment s = ref As<T, Segment>(ref shape);
				s = Transform(s);
			}
			else if (T_type == typeof(Ray))
			{
				ref Ray s = ref As<T, Ray>(ref shape);
				s = Transform(s);
			}
			else if (T_type == typeof(Line))
			{
				ref Line s = ref As<T, Line>(ref shape);
				s = Transform(s);
			}
			else if (T_type == typeof(Circle))
			{
				ref Circle s = ref As<T, Circle>(ref shape);
				s = Transform(s);
			}
			else if (T_type == typeof(Sector))
			{
				ref Sector s = ref As<T, Sector>(ref shape);
				s = Transform(s);
			}
			else if (T_type == typeof(Rect))
			{
				ref Rect s = ref As<T, Rect>(ref shape);
				s = Transform(s);
			}
			else if (T_type == typeof(RotRect))
			{
				ref RotRect s = ref As<T, RotRect>(ref shape);
				s = Transform(s);
			}
			else throw new NotSupportedException("Transform type not supported.");

			return shape;
		}

		#endregion
	}
}
