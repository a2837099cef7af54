namespace Halfling.Geometry
{
	public partial struct RotRect
	{
		/// <summary>
		/// The X position of the corner the rectangle rotates about (its top-left before rotation).
		/// </summary>
		public float X;
		/// <summary>
		/// The Y position of the corner the rectangle rotates about.
		/// </summary>
		public float Y;
		/// <summary>
		/// The width before rotation.
		/// </summary>
		public float Width;
		/// <summary>
		/// The height before rotation.
		/// </summary>
		public float Height;
		/// <summary>
		/// The rotation about (X, Y).
		/// </summary>
		public Direction Rotation;
	}
}
