using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// The corner names that Matrix and GraphicsManager use (the other version of Rect calls its corners so).
	/// </summary>
	public partial struct Rect
	{
		#region Corners

		public Vector2D TopLeftCorner
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return TopLeft; }
		}

		public Vector2D TopRightCorner
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return TopRight; }
		}

		public Vector2D BottomLeftCorner
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return BottomLeft; }
		}

		public Vector2D BottomRightCorner
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return BottomRight; }
		}

		#endregion
	}
}
