using Halfling.Serialization;

namespace Halfling.Graphics
{
	public partial struct Compression
	{
		/// <summary>Gets or sets which block format the texture is compressed to.</summary>
		[Serialize]
		public CompressionFormat Format { get; set; }

		/// <summary>Gets or sets how much time the compressor spends on quality.</summary>
		[Serialize(Optional = true)]
		public CompressionQuality Quality { get; set; }
	}

	/// <summary>
	/// How a texture is block-compressed: not at all, without alpha (BC1), with alpha that is on or off (BC1 with
	/// transparent texels), or with full alpha (BC3).
	/// </summary>
	public enum CompressionFormat : byte
	{
		None,
		NoAlpha,
		AlphaCutout,
		FullAlpha,
	}

	/// <summary>
	/// How much time texture compression spends on quality.
	/// </summary>
	public enum CompressionQuality : byte
	{
		Fast,
		Normal,
		Best,
	}
}
