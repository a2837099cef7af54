using System.Runtime.InteropServices;
using Halfling.Serialization;

namespace Halfling.Geometry
{
	/// <summary>
	/// The sixteen elements of Matrix (row letter, then column letter) and the static values its static constructor sets.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public partial struct Matrix
	{
		#region Fields

		[Serialize]
		public float XX;
		[Serialize]
		public float XY;
		[Serialize]
		public float XZ;
		[Serialize]
		public float XW;
		[Serialize]
		public float YX;
		[Serialize]
		public float YY;
		[Serialize]
		public float YZ;
		[Serialize]
		public float YW;
		[Serialize]
		public float ZX;
		[Serialize]
		public float ZY;
		[Serialize]
		public float ZZ;
		[Serialize]
		public float ZW;
		[Serialize]
		public float WX;
		[Serialize]
		public float WY;
		[Serialize]
		public float WZ;
		[Serialize]
		public float WW;

		public static readonly Matrix Zero;
		public static readonly Matrix Identity;
		public static readonly Matrix YFlip;

		#endregion
	}
}
