using Halfling.Serialization;

namespace Halfling.Graphics
{
	public partial struct PostProcessParams
	{
		/// <summary>Gets or sets the color made transparent; the default color for none.</summary>
		[Serialize(Optional = true)]
		public IntColor ColorKey { get; set; }

		/// <summary>Gets or sets whether the color channels are multiplied by alpha.</summary>
		[Serialize(Optional = true)]
		public bool MultiplyByAlpha { get; set; }

		/// <summary>Gets or sets whether transparent texels take the color of their neighbours.</summary>
		[Serialize(Optional = true)]
		public bool FixTransparentColors { get; set; }

		/// <summary>Gets or sets the number of mip levels; 0 for all, 1 for none.</summary>
		[Serialize(Optional = true)]
		public int MipLevels { get; set; }

		/// <summary>Gets or sets the block compression.</summary>
		[Serialize(Optional = true)]
		public Compression Compression { get; set; }
	}
}
