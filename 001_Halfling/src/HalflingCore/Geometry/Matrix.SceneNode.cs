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
			return (T)Transform((IShape)shape);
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
