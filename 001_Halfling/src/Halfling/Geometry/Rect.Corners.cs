/*
 * Gives the rectangle's corners a second set of names that just return TopLeft, TopRight,
 * BottomLeft and BottomRight. It also builds the four edges as segments between those corners.
 */
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// The corner and edge names that Matrix, GraphicsManager and DeveloperTools use.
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

		#region Edges

		/// <summary>
		/// The edges chain head to tail: TopLeft to TopRight, then BottomRight, then BottomLeft,
		/// and back to TopLeft. Walking TopEdge, RightEdge, BottomEdge and LeftEdge therefore
		/// traces the outline in one direction.
		/// </summary>
		public Segment TopEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Segment(TopLeftCorner, TopRightCorner); } }

		public Segment LeftEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Segment(BottomLeftCorner, TopLeftCorner); } }

		public Segment RightEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Segment(TopRightCorner, BottomRightCorner); } }

		public Segment BottomEdge { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return new Segment(BottomRightCorner, BottomLeftCorner); } }

		#endregion
	}
}
