namespace Halfling.Geometry
{
	// Conversions to the System.Numerics vectors, which the particle updaters use for SIMD arithmetic.

	public partial struct Vector2D
	{
		public static explicit operator System.Numerics.Vector2(Vector2D v)
		{
			return new System.Numerics.Vector2(v.X, v.Y);
		}
	}

	public partial struct Vector3D
	{
		public static explicit operator System.Numerics.Vector3(Vector3D v)
		{
			return new System.Numerics.Vector3(v.X, v.Y, v.Z);
		}
	}

	public partial struct Vector4D
	{
		public static explicit operator System.Numerics.Vector4(Vector4D v)
		{
			return new System.Numerics.Vector4(v.X, v.Y, v.Z, v.W);
		}
	}
}
