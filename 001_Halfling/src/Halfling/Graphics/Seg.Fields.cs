using System.Runtime.InteropServices;

namespace Halfling.Graphics
{
	// The two vertices of Seg, whose members are in Seg.cs; a Seg is drawn as one line.
	[CustomPrimitive(UnderlyingPrimitiveType.Line, 1, typeof(Vert))]
	public partial struct Seg
	{
		#region Fields

		/// <summary>The first vertex.</summary>
		public Vert V1;

		/// <summary>The second vertex.</summary>
		public Vert V2;

		#endregion
	}
}
