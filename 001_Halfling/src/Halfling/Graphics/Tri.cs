using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	/// <summary>
	/// A three-vertex triangle primitive.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 1, typeof(Vert))]
	public struct Tri : ICustomPrimitive
	{
		#region Fields

		public Vert V1;
		public Vert V2;
		public Vert V3;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an untextured triangle of one color.
		/// </summary>
		public Tri(Vector2D point1, Vector2D point2, Vector2D point3, Color color)
		{
			V1 = new Vert(point1, color, Vector2D.Zero);
			V2 = new Vert(point2, color, Vector2D.Zero);
			V3 = new Vert(point3, color, Vector2D.Zero);
		}

		#endregion

		#region ICustomPrimitive

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitTo(byte* dest)
		{
			*(Tri*)dest = this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe void ICustomPrimitive.BlitFrom(byte* source)
		{
			this = *(Tri*)source;
		}

		#endregion
	}
}
