using Halfling.Graphics;

namespace Halfling.IO
{
	public partial class TextureDataStream
	{
		#region Fields

		private readonly TextureData _data;
		private long _position;

		#endregion

		#region Properties

		/// <summary>The number of low bits of each pixel's red channel that hold stream data.</summary>
		public int RBits { get; private set; }

		/// <summary>The number of low bits of each pixel's green channel that hold stream data.</summary>
		public int GBits { get; private set; }

		/// <summary>The number of low bits of each pixel's blue channel that hold stream data.</summary>
		public int BBits { get; private set; }

		/// <summary>The number of low bits of each pixel's alpha channel that hold stream data.</summary>
		public int ABits { get; private set; }

		#endregion
	}
}
