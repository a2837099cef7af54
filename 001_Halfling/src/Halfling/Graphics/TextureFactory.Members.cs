using System.Drawing;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Performance;

namespace Halfling.Graphics
{
	public abstract partial class TextureFactory
	{
		protected abstract Texture CreateTexture(Bitmap bmp, AbsolutePath filepath, TextureSampleMode sampleMode, TextureUVMode uvMode,
			int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha, PerformanceMode perfMode);

		protected abstract Texture CreateTexture(Fast2DArray<IntColor> array, AbsolutePath filepath, TextureSampleMode sampleMode,
			TextureUVMode uvMode, int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha,
			PerformanceMode perfMode);

		protected abstract Texture CreateTexture(IntVector2D size, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels,
			PerformanceMode perfMode);
	}
}
