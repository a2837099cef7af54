using System.Runtime.InteropServices;

namespace Halfling.Geometry
{
	/// <summary>
	/// The sixteen elements of Matrix (row letter, then column letter) and the static values its static constructor sets.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public partial struct Matrix
	{
		#region Fields

		public float XX;
		public float XY;
		public float XZ;
		public float XW;
		public float YX;
		public float YY;
		public float YZ;
		public float YW;
		public float ZX;
		public float ZY;
		public float ZZ;
		public float ZW;
		public float WX;
		public float WY;
		public float WZ;
		public float WW;

		public static readonly Matrix Zero;
		public static readonly Matrix Identity;
		public static readonly Matrix YFlip;

		#endregion
	}
}
