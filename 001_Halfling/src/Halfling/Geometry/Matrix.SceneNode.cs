namespace Halfling.Geometry
{
	/// <summary>
	/// The shape-typed transform and the out-parameter inverse that scene nodes, cameras and viewports
	/// (Halfling.Scene.Dim2) call.
	/// </summary>
	public partial struct Matrix
	{
		#region Scene Node Helpers

		/// <summary>
		/// Transforms a shape by this Matrix and returns it as its own type (see <see cref="Transform(IShape)"/>).
		/// </summary>
		public T Transform<T>(T shape) where T : IShape
		{
			// The point overloads take an optional perspectiveDivide, so a call with the point alone binds here;
			// pass the flag so they are reached (Transform(IShape) dispatches points back to this method).
			switch (shape)
			{
				case Vector2D v2:
					return (T)(IShape)Transform(v2, true);
				case Vector3D v3:
					return (T)(IShape)Transform(v3, true);
				case Vector4D v4:
					return (T)(IShape)Transform(v4, true);
				default:
					return (T)Transform((IShape)shape);
			}
		}

		/// <summary>
		/// Stores the inverse of this Matrix in <paramref name="result"/> (see <see cref="Invert()"/>).
		/// </summary>
		public void Invert(out Matrix result)
		{
			result = Invert();
		}

		#endregion
	}
}
