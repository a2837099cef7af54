namespace Halfling.Geometry
{
	/// <summary>
	/// Casts between the 2D vector and the wider vectors that the scene code uses (a 2D point widens to z = 0 without
	/// a cast; a wider vector narrows to its x and y).
	/// </summary>
	public partial struct Vector3D
	{
		#region Conversions

		public static implicit operator Vector3D(Vector2D v)
		{
			return new Vector3D(v.X, v.Y, 0f);
		}

		#endregion
	}

	public partial struct Vector4D
	{
		#region Conversions

		public static explicit operator Vector2D(Vector4D v)
		{
			return new Vector2D(v.X, v.Y);
		}

		#endregion
	}
}
