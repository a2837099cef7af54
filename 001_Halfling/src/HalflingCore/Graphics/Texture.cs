using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using Halfling.Collections;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.IO;
using Halfling.Logging;
using Halfling.Serialization;
using Halfling.Performance;

namespace Halfling.Graphics
{
	/// <summary>
	///     A texture that can be loaded onto the GPU and applied to triangles for drawing.
	///
	///     IMPORTANT NOTE!!!
	/// 
	///     Presume that ALL Texture is loaded "upside-down," because of a .NET Bitmap.Lock issue.
	///     This needs to be taken into account if you directly load custom data into mip-levels, 
	///     such as with GetInitializationData/PostprocessData methods. For .NET Bitmap objects, 
	///     these are loaded automatically to be right-side up (inside the GPU).
	/// </summary>
	[TrackMultipleReferences]
	public abstract partial class Texture : IDisposable, ICloneable, IMaterial, ISprite, IEditable
	{
		/// <summary>
		///     Gets the UV rect of the Texture's SourceSize.
		/// </summary>
		public Rect SourceUVRect
		{
			get
			{
				return new Rect(0f, 0f, (float)SourceSize.X / ActualSize.X, (float)SourceSize.Y / ActualSize.Y);
			}
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="Halfling.Graphics.Texture" /> class.
		/// </summary>
		/// <param name="createParams">Creation parameters.</param>
		/// <param name="perfMode">Performance mode.</param>
		/// <exception cref="System.ArgumentNullException">createParams is null.</exception>
		/// <exception cref="System.ComponentModel.InvalidEnumArgumentException">perfMode is an invalid value.</exception>
		protected Texture(CreationParameters createParams, PerformanceMode perfMode)
		{
			if (createParams == null)
				throw new ArgumentNullException("createParams");
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));

			CreateParams = createParams;
			PerformanceMode = perfMode;
		}

		/// <summary>
		///     Disposes of the texture, freeing its resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		///     Disposes of resources owned by this IGraphicsResource.
		/// </summary>
		/// <param name="disposing">True means resources are being disposed explicitly. False means called from finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Remove this texture from all shaders/texture units.
				GraphicsManager gm = GetGraphicsManager();
				Shader shader = gm.Shader ?? gm.DefaultShader;
				foreach (ShaderConstant sc in shader.Constants)
				{
					if (sc.Type == ShaderConstantType.Texture && gm.GetTexture(sc.ID) == this)
						gm.SetTexture(sc.ID, null);
				}
			}
		}

		/// <summary>
		///     Provides a hint to the Texture that it is a good idea to upload it
		///     to the GPU, since it will be immediately used.
		/// </summary>
		public virtual void UploadHint()
		{ }

		/// <summary>
		///     Clones the texture.
		/// </summary>
		/// <returns>Returns a clone of the texture.</returns>
		public Texture Clone()
		{
			return Clone(PerformanceMode);
		}

		/// <summary>
		///     Clones the object.
		/// </summary>
		/// <returns>A clone of the object.</returns>
		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		///     Converts the whole texture to a bitmap.
		/// </summary>
		/// <param name="useSourceSize">
		///     If true, the Bitmap is created using the source size of the Texture.
		///     If false, the Bitmap is created using the actual size of the Texture.
		/// </param>
		/// <returns>A bitmap object containing the pixels of the Texture.</returns>
		public Bitmap ToBitmap(bool useSourceSize)
		{
			IntVector2D bmpSize = useSourceSize ? SourceSize : ActualSize;
			Bitmap bmp;
			try
			{
				bmp = new Bitmap(bmpSize.X, bmpSize.Y, PixelFormat.Format32bppArgb);
			}
			catch
			{
				Logger.Log("Attempted to create Bitmap of size: " + bmpSize);
				throw;
			}
			CopyTo(0, new IntRect(IntVector2D.Zero, bmpSize), bmp, IntVector2D.Zero);
			return bmp;
		}

		/// <summary>
		///     Converts the whole texture to a Fast2DArray.
		/// </summary>
		/// <param name="useSourceSize">
		///     If true, the Bitmap is created using the source size of the Texture.
		///     If false, the Bitmap is created using the actual size of the Texture.
		/// </param>
		/// <returns>A Fast2DArray object containing the pixels of the Texture.</returns>
		public Fast2DArray<IntColor> ToFast2DArray(bool useSourceSize)
		{
			IntVector2D arraySize = useSourceSize ? SourceSize : ActualSize;
			Fast2DArray<IntColor> array = new Fast2DArray<IntColor>(arraySize.X, arraySize.Y);
			CopyTo(0, new IntRect(IntVector2D.Zero, arraySize), array, IntVector2D.Zero);
			return array;
		}

		/// <summary>
		///     Copies the whole texture to a bitmap.
		/// </summary>
		/// <param name="toBmp">The bitmap to copy to.</param>
		/// <param name="useSourceSize">
		///     If true, the whole Texture's SourceSize is copied, starting at 0, 0.
		///     If false, the whole Texture's ActualSize is copied, starting at 0, 0.
		/// </param>
		public void CopyTo(Bitmap toBmp, bool useSourceSize)
		{
			CopyTo(0, new IntRect(IntVector2D.Zero, useSourceSize ? SourceSize : ActualSize), toBmp, IntVector2D.Zero);
		}

		/// <summary>
		///     Copies a rectangle from the texture to the specified bitmap.
		///     The texture is copied "right-side up," since Bitmaps are not
		///     flipped when being fetched from the texture.
		/// </summary>
		/// <param name="toBmp">The bitmap to copy to.</param>
		/// <param name="fromMipLevel">Mip level of the Texture to copy from.</param>
		/// <param name="fromRect">Rectangle within the texture to copy from.</param>
		/// <param name="toLoc">Location within the bitmap to copy to. The source rect's width and height must fit entirely inside the dest bitmap.</param>
		public void CopyTo(int fromMipLevel, IntRect fromRect, Bitmap toBmp, IntVector2D toLoc)
		{
			if (toBmp == null)
				throw new ArgumentNullException("toBmp");
			if (fromMipLevel < 0 || fromMipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException("fromMipLevel");

			// Make sure from rect is valid
			IntVector2D actualMipLevelSize = GetActualMipLevelSize(fromMipLevel);
			if (fromRect.X < 0 ||
			    fromRect.Width < 0 ||
			    fromRect.Right > actualMipLevelSize.X ||
			    fromRect.Y < 0 ||
			    fromRect.Height < 0 ||
			    fromRect.Bottom > actualMipLevelSize.Y)
			{
				throw new ArgumentException("The from rectangle must be entirely inside the Texture.");
			}

			// Make sure to rect is valid
			if (toLoc.X < 0 || toLoc.X + fromRect.Width > toBmp.Width || toLoc.Y < 0 || toLoc.Y + fromRect.Height > toBmp.Height)
				throw new ArgumentException("The to rectangle must be entirely inside the Bitmap.");

			// Lock bitmap
			using (BitmapLock toBmpData = toBmp.Lock(toLoc == IntVector2D.Zero && fromRect.Size == (IntVector2D)toBmp.Size ?
				ImageLockMode.WriteOnly : ImageLockMode.ReadWrite))
			{
				// Get temporary texture data pointer
				int fromStride;
				IntPtr fromPtr = GetUnsafeTempPointer(PointerMode.ReadOnly,
					fromMipLevel, out fromStride);

				// Copy desired rect
				CopyRect(fromPtr, fromStride, fromRect,
					toBmpData.Pointer, toBmpData.Stride, toLoc);
			}
		}

		/// <summary>
		///     Copies a rectangle from the texture to the specified Fast2DArray.
		///     The texture is copied "right-side up," since Fast2DArrays are not
		///     flipped when being fetched from the texture. The indices and sizes
		///     are exact, so a pixel in the Texture at 100, 100 will go into
		///     the Fast2DArray at 100, 100 (if given those arguments).
		/// </summary>
		/// <param name="toArray">The Fast2DArray to copy to.</param>
		/// <param name="useSourceSize">
		///     If true, the whole Texture's SourceSize is copied, starting at 0, 0.
		///     If false, the whole Texture's ActualSize is copied, starting at 0, 0.
		/// </param>
		public void CopyTo(Fast2DArray<IntColor> toArray, bool useSourceSize)
		{
			CopyTo(0, new IntRect(IntVector2D.Zero, useSourceSize ? SourceSize : ActualSize), toArray, IntVector2D.Zero);
		}

		/// <summary>
		///     Copies the entire bitmap onto this texture, scaling to fill.
		/// </summary>
		/// <param name="fromBmp">The bitmap to copy from.</param>
		public void CopyFrom(Bitmap fromBmp)
		{
			CopyFrom(fromBmp, new IntRect(IntVector2D.Zero, (IntVector2D)fromBmp.Size), 0, IntVector2D.Zero);
		}

		/// <summary>
		///     Copies a rectangle from the specified bitmap to this texture.
		///     The texture is copied "upside-down," so when uploading a texture
		///     it should be flipped over to be copied correctly when later
		///     reading the texture data.
		/// </summary>
		/// <param name="fromBmp">The bitmap to copy from.</param>
		/// <param name="fromRect">Rectangle within the bitmap to copy from.</param>
		/// <param name="toMipLevel">Mip level to copy the pixels to.</param>
		/// <param name="toLoc">Location within this texture to copy to.</param>
		public void CopyFrom(Bitmap fromBmp, IntRect fromRect, int toMipLevel, IntVector2D toLoc)
		{
			if (fromBmp == null)
				throw new ArgumentNullException("fromBmp");
			if (toMipLevel < 0 || toMipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException("toMipLevel");

			// Get actual dest texture size
			IntVector2D actualMipLevelSize = GetActualMipLevelSize(toMipLevel);

			// Make sure from rect is valid
			if (fromRect.X < 0 ||
			    fromRect.Width < 0 ||
			    fromRect.Right > fromBmp.Width ||
			    fromRect.Y < 0 ||
			    fromRect.Height < 0 ||
			    fromRect.Bottom > fromBmp.Height)
			{
				throw new ArgumentException("The from rectangle must be entirely inside the Bitmap.");
			}

			// Make sure to rect is valid
			if (toLoc.X < 0 ||
			    toLoc.X + fromRect.Width > actualMipLevelSize.X ||
			    toLoc.Y < 0 ||
			    toLoc.Y + fromRect.Height > actualMipLevelSize.Y)
			{
				throw new ArgumentException("The to rectangle must be entirely inside the Texture.");
			}

			// Lock bitmap
			using (BitmapLock fromBmpData = fromBmp.Lock(ImageLockMode.ReadOnly))
			{
				// Get tmp texture pointer
				int toStride;
				IntPtr toPtr = GetUnsafeTempPointer(toLoc == IntVector2D.Zero &&
				                                    fromRect.Size == actualMipLevelSize
					                                    ? PointerMode.WriteOnly
					                                    : PointerMode.ReadWrite,
					toMipLevel, out toStride);

				// Copy desired rect
				CopyRect(fromBmpData.Pointer, fromBmpData.Stride, fromRect, toPtr, toStride, toLoc);
			}
		}

		/// <summary>
		///     Copies the entire array onto this texture, scaling to fill.
		/// </summary>
		/// <param name="fromArray">The array to copy from.</param>
		public void CopyFrom(Fast2DArray<IntColor> fromArray)
		{
			CopyFrom(fromArray, new IntRect(0, 0, fromArray.Width, fromArray.Height), 0, IntVector2D.Zero);
		}

		/// <summary>
		///     Gets the uv rect equivalent to the given pixel source rect.
		///     This method should only be used when actual size exactly matches source size.
		/// </summary>
		/// <param name="pixelSourceRect">The pixel source rect to transform.</param>
		/// <returns>The uv rect equivalent to the given pixel source rect.</returns>
		public Rect GetUVRect(Rect pixelSourceRect)
		{
			return new Rect(
				pixelSourceRect.X / ActualSize.X,
				pixelSourceRect.Y / ActualSize.Y,
				pixelSourceRect.Width / ActualSize.X,
				pixelSourceRect.Height / ActualSize.Y);
		}

		/// <summary>
		///     Gets the pixel source rect equivalent to the given uv rect.
		///     This method should only be used when actual size exactly matches source size.
		/// </summary>
		/// <param name="uvRect">The uv rect to transform.</param>
		/// <returns>The pixel source rect equivalent to the given uv rect.</returns>
		public Rect GetPixelSourceRect(Rect uvRect)
		{
			return new Rect(
				uvRect.X * ActualSize.X,
				uvRect.Y * ActualSize.Y,
				uvRect.Width * ActualSize.X,
				uvRect.Height * ActualSize.Y);
		}

		/// <summary>
		///     Gets the actual size of the given mip level.
		/// </summary>
		/// <param name="mipLevel">The mip level to check.</param>
		/// <returns>The actual size of the given mip level.</returns>
		public IntVector2D GetActualMipLevelSize(int mipLevel)
		{
			if (mipLevel < 0 || mipLevel >= MipLevels)
				throw new ArgumentOutOfRangeException("mipLevel");

			IntVector2D actualSize = ActualSize;
			return new IntVector2D(
				Mathx.Max(1, actualSize.X / (int)Mathx.Pow(2, mipLevel)),
				Mathx.Max(1, actualSize.Y / (int)Mathx.Pow(2, mipLevel)));
		}

		/// <summary>
		///     Gets the shader used by this material.
		/// </summary>
		Shader IMaterial.Shader
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		///     Gets the custom, material-specific shader constants.
		/// </summary>
		ShaderConstantCollection IMaterial.ShaderConstants
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		///     Gets the texture applied to the object rendered.
		/// </summary>
		Texture IMaterial.Texture
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		///     Gets an addition color applied to all vertex colors rendered with this material.
		/// </summary>
		Color IMaterial.Color
		{
			get
			{
				return Color.White;
			}
		}

		/// <summary>
		///     Gets the target blend mode.
		/// </summary>
		TargetBlendMode IMaterial.TargetBlendMode
		{
			get
			{
				return TargetBlendMode.AlphaBlend;
			}
		}

		/// <summary>
		///     Gets the color printed by Draw methods from ISprite.
		/// </summary>
		Color ISprite.VertexColor
		{
			get
			{
				return Color.White;
			}
		}

		/// <summary>
		///     Gets the size of the sprite.
		/// </summary>
		Vector2D ISprite.Size
		{
			get
			{
				return SourceSize;
			}
		}

		/// <summary>
		///     Gets the UV rect of the sprite.
		/// </summary>
		Rect ISprite.UVRect
		{
			get
			{
				return SourceUVRect;
			}
		}

		/// <summary>
		///     Gets the required mip levels for the specified size.
		/// </summary>
		/// <param name="size">The size you wish to check.</param>
		/// <returns>The required mip levels for the specified size.</returns>
		public static int GetMipLevelsForSize(IntVector2D size)
		{
			return Mathx.Max((int)Mathx.Log2(size.X) + 1, (int)Mathx.Log2(size.Y) + 1);
		}

		/// <summary>
		///     Gets the required mip level size for the specified size.
		/// </summary>
		/// <param name="mipLevel">The mip level you want to check the size on.</param>
		/// <param name="level0Size">Level 0 (original) size of the texture.</param>
		/// <returns>The size of the given mip level.</returns>
		public static IntVector2D GetMipLevelSize(int mipLevel, IntVector2D level0Size)
		{
			if (mipLevel < 0 || mipLevel >= GetMipLevelsForSize(level0Size))
				throw new ArgumentOutOfRangeException("mipLevel");

			return new IntVector2D(
				Mathx.Max(1, level0Size.X / (int)Mathx.Pow(2, mipLevel)),
				Mathx.Max(1, level0Size.Y / (int)Mathx.Pow(2, mipLevel)));
		}

		/// <summary>
		///     Copies a rectangle from one data source to a destination rectangle.
		///     Everything is assumed to be right-side up.
		/// </summary>
		/// <param name="fromPtr">Source pointer.</param>
		/// <param name="fromStride">Source data bitmap width, in bytes (not pixels).</param>
		/// <param name="fromRect">Rectangle to copy from.</param>
		/// <param name="toPtr">Destination pointer.</param>
		/// <param name="toStride">Destination data bitmap width, in bytes (not pixels).</param>
		/// <param name="toLoc">Destination copy rectangle's upper left corner relative to the destination bitmap.</param>
		protected static unsafe void CopyRect(IntPtr fromPtr, int fromStride, IntRect fromRect, IntPtr toPtr, int toStride, IntVector2D toLoc)
		{
			// Determine if this is a memcopy operation
			if (fromStride == toStride && fromRect.X == 0 && (fromRect.Width * sizeof(IntColor)) == fromStride)
			{
				// One big memcpy is all we need.
				IntPtr fromRectPtr = fromPtr + (fromRect.Y * fromStride);
				IntPtr toRectPtr = toPtr + (toLoc.Y * toStride);
				int memCpyCount = fromStride * fromRect.Height;
				MemoryTools.MemCpy(toRectPtr, fromRectPtr, memCpyCount);
			}
			else
			{
				// Calculate pointer values
				IntPtr fromRectPtr = fromPtr + (fromRect.Y * fromStride) + (fromRect.X * sizeof(IntColor));
				IntPtr toRectPtr = toPtr + (toLoc.Y * toStride) + (toLoc.X * sizeof(IntColor));
				int memCpyCount = fromRect.Width * sizeof(IntColor);

				// Copy the rect one scanline at a time.
				for (int y = 0; y < fromRect.Height; y++)
				{
					MemoryTools.MemCpy(toRectPtr, fromRectPtr, memCpyCount);
					fromRectPtr += fromStride;
					toRectPtr += toStride;
				}
			}
		}

		/// <summary>
		///     Loads the specified .NET Bitmap containing the texture data (with outside coords flipped) and copies it to level0.
		/// </summary>
		/// <param name="bmp">The bitmap to initialize from.</param>
		protected void LoadBitmap(Bitmap bmp)
		{
			using (BitmapLock source = bmp.Lock(ImageLockMode.ReadOnly))
			{
				MipLevelData level0 = GetInitializationData(0);
				CopyRect(source.Pointer, source.Stride,
					new IntRect(IntVector2D.Zero, (IntVector2D)bmp.Size), level0.Pointer, level0.StrideBytes, IntVector2D.Zero);
			}
		}

		/// <summary>
		///     Postprocesses the loaded level0 bitmap, including optionally mipmaps/premultiply, fixing 
		///     edges, and applying a color key transparent color. These options must be applied in a certain
		///     order. If these options are also disabled when texture is created/loaded, the data will be
		///     re-processed for every mipmap level, which would not look great.
		/// </summary>
		/// <param name="colorKey">Color to apply as transparent.</param>
		/// <param name="fixTransparentColors">True to fix the colors of all transparent colors to be the average neighboring color.</param>
		/// <param name="preMultiplyByAlpha">True to multiply the rgb values of all pixels by the alpha.</param>
		protected void PostprocessData(IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha)
		{
			MipLevelData level0 = GetInitializationData(0);

			// MAKE SURE TO DO THIS BEFORE MULTIPLYBYALPHA!!!
			if (colorKey.A > 0)
			{
				ApplyColorKey(level0, colorKey);
				if (!preMultiplyByAlpha)
					FixTransparentColors(level0);
			}
			else if (fixTransparentColors && !preMultiplyByAlpha)
				FixTransparentColors(level0);

			// MAKE SURE TO DO THIS BEFORE MIPMAPS!!!
			if (preMultiplyByAlpha)
				MultiplyByAlpha(level0);

			// Create mipmaps, keeping the pre-multiplied state if enabled.
			ComputeMipmaps(fixTransparentColors || colorKey.A > 0, preMultiplyByAlpha);
		}

		/// <summary>
		///     Applies the specified color key to the texture. Pixels with the specified color value will have their alpha set to 0.
		/// </summary>
		/// <param name="data">The mip level data.</param>
		/// <param name="colorKey">The non-desired, transparent color to convert to 0 alpha.</param>
		protected static void ApplyColorKey(MipLevelData data, IntColor colorKey)
		{
			// Loop through each pixel and convert to transparent if there is a key match.
			for (int y = 0; y < data.Size.Y; y++)
			{
				for (int x = 0; x < data.Size.X; x++)
				{
					IntColor pixel = data[x, y];
					if (pixel == colorKey)
						data[x, y] = new IntColor(pixel.R, pixel.G, pixel.B, 0);
				}
			}
		}

		/// <summary>
		///     Gets the specified pixel, or IntColor.Zero if the pixel is outside the bitmap range
		/// </summary>
		/// <param name="data">The mip level data instance.</param>
		/// <param name="x">The pixel x location to fetch.</param>
		/// <param name="y">The pixel y location to fetch.</param>
		/// <returns>The specified pixel, or IntColor.Zero if the pixel is outside the bitmap range.</returns>
		private static IntColor GetPixel(MipLevelData data, int x, int y)
		{
			if (x >= 0 && x < data.Size.X &&
			    y >= 0 && y < data.Size.Y)
			{
				return data[x, y];
			}
			return IntColor.Zero;
		}

		/// <summary>
		///     Fixes RGB colors of any fully transparent pixel with a weighted average of its 8 neighbors.
		/// </summary>
		/// <param name="data">The mip level data.</param>
		protected static unsafe void FixTransparentColors(MipLevelData data)
		{
			// Loop through all pixels
			for (int y = 0; y < data.Size.Y; y++)
			{
				for (int x = 0; x < data.Size.X; x++)
				{
					// If necessary, fix the pixel.
					if (data[x, y].A == 0)
					{
						int weight = 0, r = 0, g = 0, b = 0;

						// Gather the surrounding 8 pixels.
						IntColor neighbor1 = GetPixel(data, x - 1, y - 1);
						weight += neighbor1.A; r += neighbor1.R * neighbor1.A; g += neighbor1.G * neighbor1.A; b += neighbor1.B * neighbor1.A;
						IntColor neighbor2 = GetPixel(data, x, y - 1);
						weight += neighbor2.A; r += neighbor2.R * neighbor2.A; g += neighbor2.G * neighbor2.A; b += neighbor2.B * neighbor2.A;
						IntColor neighbor3 = GetPixel(data, x + 1, y - 1);
						weight += neighbor3.A; r += neighbor3.R * neighbor3.A; g += neighbor3.G * neighbor3.A; b += neighbor3.B * neighbor3.A;
						IntColor neighbor4 = GetPixel(data, x - 1, y);
						weight += neighbor4.A; r += neighbor4.R * neighbor4.A; g += neighbor4.G * neighbor4.A; b += neighbor4.B * neighbor4.A;
						IntColor neighbor5 = GetPixel(data, x + 1, y);
						weight += neighbor5.A; r += neighbor5.R * neighbor5.A; g += neighbor5.G * neighbor5.A; b += neighbor5.B * neighbor5.A;
						IntColor neighbor6 = GetPixel(data, x - 1, y + 1);
						weight += neighbor6.A; r += neighbor6.R * neighbor6.A; g += neighbor6.G * neighbor6.A; b += neighbor6.B * neighbor6.A;
						IntColor neighbor7 = GetPixel(data, x, y + 1);
						weight += neighbor7.A; r += neighbor7.R * neighbor7.A; g += neighbor7.G * neighbor7.A; b += neighbor7.B * neighbor7.A;
						IntColor neighbor8 = GetPixel(data, x + 1, y + 1);
						weight += neighbor8.A; r += neighbor8.R * neighbor8.A; g += neighbor8.G * neighbor8.A; b += neighbor8.B * neighbor8.A;

						// Make average RGB value. Keep in mind this pixel MUST remain transparent!
						if (weight > 0)
						{
							r /= weight;
							g /= weight;
							b /= weight;
						}

						// Set pixel
						data[x, y] = new IntColor((byte)r, (byte)g, (byte)b, 0);
					}
				}
			}
		}

		/// <summary>
		///     Multiplies all RGB values by their alpha.
		/// </summary>
		/// <param name="data">The mip level data.</param>
		protected static unsafe void MultiplyByAlpha(MipLevelData data)
		{
			// Loop through each pixel and apply alpha
			for (int y = 0; y < data.Size.Y; y++)
			{
				for (int x = 0; x < data.Size.X; x++)
				{
					IntColor pixel = data[x, y];
					pixel.R = (byte)(pixel.R * pixel.A / 255);
					pixel.G = (byte)(pixel.G * pixel.A / 255);
					pixel.B = (byte)(pixel.B * pixel.A / 255);
					data[x, y] = pixel;
				}
			}
		}

		/// <summary>
		///     Generates the mipmap levels for a texture if mipmapping is enabled.
		/// </summary>
		/// <param name="fixTransparentColors">If true, colors of transparent pixels are averaged from surrounding 8 pixels.</param>
		/// <param name="preMultipliedByAlpha">True if the base texture is pre-multiplied by alpha, so it will be maintained later on.</param>
		protected void ComputeMipmaps(bool fixTransparentColors, bool preMultipliedByAlpha)
		{
			// Generate each mip level
			for (int mipLevel = 1; mipLevel < MipLevels; mipLevel++)
			{
				// Process the mipmap
				MipLevelData sourceData = GetInitializationData(mipLevel - 1);
				MipLevelData destData = GetInitializationData(mipLevel);
				ComputeMipmap(sourceData, destData, preMultipliedByAlpha);

				// Operation flags?
				if (fixTransparentColors && !preMultipliedByAlpha)
					FixTransparentColors(destData);
			}
		}

		/// <summary>
		///     Generates a smaller mipmap from a larger one. The destination may have a different size.
		/// </summary>
		/// <param name="sourceData">Source mip level data.</param>
		/// <param name="destData">Destination mip level data.</param>
		/// <param name="preMultipliedByAlpha">True if the source texture is pre-multiplied by alpha, so that it will be maintained later on.</param>
		protected static unsafe void ComputeMipmap(MipLevelData sourceData, MipLevelData destData, bool preMultipliedByAlpha)
		{
			// Do average of 4 pixels.
			for (int y = 0; y < destData.Size.Y; y++)
			{
				for (int x = 0; x < destData.Size.X; x++)
				{
					// Calculate source sample locations
					int xSample1 = x * 2;
					int xSample2 = Mathx.Min(xSample1 + 1, sourceData.Size.X - 1);
					int ySample1 = y * 2;
					int ySample2 = Mathx.Min(ySample1 + 1, sourceData.Size.Y - 1);

					// Fetch four in-bounds texels from source data mip level
					IntColor tex1 = sourceData[xSample1, ySample1];
					IntColor tex2 = sourceData[xSample1, ySample2];
					IntColor tex3 = sourceData[xSample2, ySample1];
					IntColor tex4 = sourceData[xSample2, ySample2];

					int alpha = tex1.A + tex2.A + tex3.A + tex4.A;
					if (alpha > 0 && !preMultipliedByAlpha)
					{
						// Weighted average, with alphas being weights
						int averageAlpha = alpha / 4;
						int averageR = (tex1.R * tex1.A + tex2.R * tex2.A + tex3.R * tex3.A + tex4.R * tex4.A) / alpha;
						int averageG = (tex1.G * tex1.A + tex2.G * tex2.A + tex3.G * tex3.A + tex4.G * tex4.A) / alpha;
						int averageB = (tex1.B * tex1.A + tex2.B * tex2.A + tex3.B * tex3.A + tex4.B * tex4.A) / alpha;

						// Save texel to destination data mip level
						destData[x, y] = new IntColor((byte)averageR, (byte)averageG, (byte)averageB, (byte)averageAlpha);
					}
					else
					{
						// Plain average of RGB and alpha
						int averageR = (tex1.R + tex2.R + tex3.R + tex4.R) / 4;
						int averageG = (tex1.G + tex2.G + tex3.G + tex4.G) / 4;
						int averageB = (tex1.B + tex2.B + tex3.B + tex4.B) / 4;

						// Save texel to destination data mip level
						destData[x, y] = new IntColor((byte)averageR, (byte)averageG, (byte)averageB, (byte)(alpha / 4));
					}
				}
			}
		}

		/// <summary>
		///     Gets the editor form factor of the texture.
		/// </summary>
		/// <param name="ef">Editor factory.</param>
		/// <param name="member">Edited member.</param>
		/// <param name="curPath">Current path.</param>
		/// <param name="flags">Editor flags.</param>
		/// <returns>The editor form factor.</returns>
		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			return ef.GetEditorFormFactor(typeof(Texture), member, this, curPath, flags, false, true);
		}

		/// <summary>
		///     Draws the editor gui of the texture, including its size and a preview.
		/// </summary>
		/// <param name="gui">The quick gui.</param>
		/// <param name="ef">Editor factory.</param>
		/// <param name="member">Edited member.</param>
		/// <param name="curPath">Current path.</param>
		/// <param name="flags">Editor flags.</param>
		/// <returns>The edited value.</returns>
		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			using (gui.InlineLabelLayout("Size"))
			{
				gui.Label(string.Format("{0} x {1}", ActualSize.X, ActualSize.Y), QuickWidgetModifiers.TextAlignLeft);
			}

			if (ef.AllowPopouts && gui.Root is GuiRoot)
			{
				// Open a preview window on click
				if (gui.ImageButton("PREVIEW", this))
				{
					WindowBox previewWindow = new WindowBox();
					previewWindow.Width = 200f;
					previewWindow.Height = 200f;
					previewWindow.Location = gui.Root.UIMouseLocation;
					AbsolutePath filePath = CreateParams.FilePath;
					previewWindow.TitleText = !ReferenceEquals(filePath, null) ? (string)(Path)filePath : "Texture";

					Halfling.Gui.Image image = new Halfling.Gui.Image((ISprite)this);
					image.AnchorRect = AnchorPresets.Fill;
					image.Sprite.ScaleMode = SpriteScaleMode.FitMaintainAspect;
					previewWindow.AddChild(image);

					((GuiRoot)gui.Root).AddChild(previewWindow);
					previewWindow.CloseButton.Clicked += (sender, e) =>
					{
						((GuiRoot)gui.Root).RootWidget.Children.Remove(previewWindow);
					};
				}
			}
			else
				gui.Image(this);

			return ef.OnEditorGui(gui, typeof(Texture), member, this, curPath, flags, false, true);
		}

		/// <summary>
		///     Base options creation and loading structure.
		/// </summary>
		public partial class CreationParameters
		{
			/// <summary>
			///     Creates load options.
			/// </summary>
			/// <param name="filePath">File path.</param>
			/// <param name="colorKey">Color key.</param>
			/// <param name="fixTransparentColors">True fixes transparent colors.</param>
			/// <param name="preMultiplyByAlpha">True to premultiply by alpha.</param>
			public CreationParameters(AbsolutePath filePath, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha)
			{
				FilePath = filePath;
				ColorKey = colorKey;
				FixTransparentColors = fixTransparentColors;
				PreMultiplyByAlpha = preMultiplyByAlpha;
			}

			/// <summary>
			///     Determines equality between this and another CreationParameters.
			/// </summary>
			/// <param name="other">The other CreationParameters.</param>
			/// <returns>True if both CreationParameters are equal; otherwise false.</returns>
			public bool Equals(CreationParameters other)
			{
				if (other == null)
					return false;
				if (ReferenceEquals(this, other))
					return true;
				return Equals(FilePath, other.FilePath) && ColorKey.Equals(other.ColorKey) && FixTransparentColors == other.FixTransparentColors && PreMultiplyByAlpha == other.PreMultiplyByAlpha;
			}

			/// <summary>
			///     Determines equality between this and another object.
			/// </summary>
			/// <param name="obj">The object to test against.</param>
			/// <returns>True if same, false if not.</returns>
			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				if (obj.GetType() != GetType())
					return false;
				return Equals((CreationParameters)obj);
			}

			/// <summary>
			///     Gets the hash code of the load options.
			/// </summary>
			/// <returns>Hash code.</returns>
			public override int GetHashCode()
			{
				unchecked
				{
					int hashCode = (FilePath != null ? FilePath.GetHashCode() : 0);
					hashCode = (hashCode * 397) ^ ColorKey.GetHashCode();
					hashCode = (hashCode * 397) ^ FixTransparentColors.GetHashCode();
					hashCode = (hashCode * 397) ^ PreMultiplyByAlpha.GetHashCode();
					return hashCode;
				}
			}

			/// <summary>
			///     Determines equality between two CreationParameters.
			/// </summary>
			/// <param name="cp1">First CreationParameters.</param>
			/// <param name="cp2">Second CreationParameters.</param>
			/// <returns>True if both CreationParameters are equal; otherwise false.</returns>
			public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
			{
				return Equals(cp1, cp2);
			}

			/// <summary>
			///     Determines inequality between two CreationParameters.
			/// </summary>
			/// <param name="cp1">First CreationParameters.</param>
			/// <param name="cp2">Second CreationParameters.</param>
			/// <returns>True if both CreationParameters are unequal; otherwise false.</returns>
			public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
			{
				return !Equals(cp1, cp2);
			}
		}

		/// <summary>
		///     Gets the upside-down texture pixel data for a specified mip level. Thankfully, the data is stored
		///     internally as a continuous chunk of memory, instead of own pitch for each scanline, which will
		///     make for simpler code later on...
		/// </summary>
		protected partial struct MipLevelData
		{
			/// <summary>
			///     Gets or sets a pixel at a certain location. Make sure that the available memory can be accessed.
			/// </summary>
			/// <param name="x">X location of the pixel.</param>
			/// <param name="y">Y location of the pixel.</param>
			/// <returns>The requested pixel.</returns>
			public unsafe IntColor this[int x, int y]
			{
				get
				{
					return ((IntColor*)(Pointer + y * StrideBytes))[x];
				}
				set
				{
					((IntColor*)(Pointer + y * StrideBytes))[x] = value;
				}
			}

			/// <summary>
			///     Creates the structure.
			/// </summary>
			/// <param name="ptr">The internal pointer.</param>
			/// <param name="strideBytes">The data width of the data structure in bytes (not pixels).</param>
			/// <param name="size">The total width x height of the data structure.</param>
			public MipLevelData(IntPtr ptr, int strideBytes, IntVector2D size)
			{
				Pointer = ptr;
				StrideBytes = strideBytes;
				Size = size;
			}
		}
	}
}
