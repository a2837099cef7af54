using System;
using Halfling.Geometry;
using Halfling.IO;

namespace Halfling.Graphics
{
	public abstract partial class Texture
	{
		#region Properties

		/// <summary>Gets what the texture was created from.</summary>
		public CreationParameters CreateParams { get; private set; }

		/// <summary>Gets how the texture's data is expected to change.</summary>
		public PerformanceMode PerformanceMode { get; private set; }

		/// <summary>Gets or sets a pixel of the given mip level.</summary>
		public abstract IntColor this[int x, int y, int mipLevel = 0] { get; set; }

		/// <summary>Gets the size of the texture in memory (level 0).</summary>
		public abstract IntVector2D ActualSize { get; }

		/// <summary>Gets the size of the image the texture was made from.</summary>
		public abstract IntVector2D SourceSize { get; }

		/// <summary>Gets the number of mip levels.</summary>
		public abstract int MipLevels { get; }

		/// <summary>Gets or sets how the texture is sampled.</summary>
		public abstract TextureSampleMode SampleMode { get; set; }

		/// <summary>Gets or sets how texture coordinates outside 0..1 are treated.</summary>
		public abstract TextureUVMode UVMode { get; set; }

		#endregion

		#region Abstract Methods

		/// <summary>Recomputes the mip levels below level 0.</summary>
		public abstract void CalculateMipmaps(bool fixTransparentColors, bool preMultipliedByAlpha);

		/// <summary>Makes a copy of the texture with the given performance mode.</summary>
		public abstract Texture Clone(PerformanceMode perfMode);

		/// <summary>Gets a pointer to the pixels of a mip level, valid until the texture is next used.</summary>
		public abstract IntPtr GetUnsafeTempPointer(int mipLevel, out int strideBytes, bool readOnly);

		/// <summary>Gets the graphics manager that owns the texture.</summary>
		protected abstract GraphicsManager GetGraphicsManager();

		/// <summary>Gets the pixels of a mip level that the texture is being initialized with.</summary>
		protected abstract MipLevelData GetInitializationData(int mipLevel);

		#endregion

		#region Nested Types

		public partial class CreationParameters
		{
			public AbsolutePath FilePath { get; private set; }

			public IntColor ColorKey { get; private set; }

			public bool FixTransparentColors { get; private set; }

			public bool PreMultiplyByAlpha { get; private set; }
		}

		protected partial struct MipLevelData
		{
			public IntPtr Pointer { get; private set; }

			public int StrideBytes { get; private set; }

			public IntVector2D Size { get; private set; }
		}

		#endregion
	}
}
