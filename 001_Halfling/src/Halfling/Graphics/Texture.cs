using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick;
using Halfling.IO;
using Halfling.Performance;
using Halfling.Serialization;

namespace Halfling.Graphics
{
    /// <summary> The base class for a texture. A texture is, of course, a
    /// single texture mapped to geometry. The UV coordinates of each
    /// vertex represents an actual coordinate on the texture. </summary>
    [TrackMultipleReferences]
    public abstract partial class Texture : IDisposable, ICloneable, IMaterial, ISprite
    {
        #region Classes and Enums
        public partial class CreationParameters
        {
            public CreationParameters(AbsolutePath filePath, IntColor colorKey,
                                      bool fixTransparentColors, bool preMultiplyByAlpha)
            {
                FilePath = filePath;
                ColorKey = colorKey;
                FixTransparentColors = fixTransparentColors;
                PreMultiplyByAlpha = preMultiplyByAlpha;
            }

            public bool Equals(CreationParameters other)
            {
                if (other == null)
                    return false;

                if (ReferenceEquals(this, other))
                    return true;

                return Equals(FilePath, other.FilePath) && ColorKey.Equals(other.ColorKey)
                    && FixTransparentColors == other.FixTransparentColors
                    && PreMultiplyByAlpha == other.PreMultiplyByAlpha;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (ReferenceEquals(this, obj))
                    return true;

                if (obj.GetType() != GetType())
                    return false;

                return Equals((CreationParameters)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (FilePath?.GetHashCode() ?? 0);
                    hashCode = (hashCode * 397) ^ (ColorKey.GetHashCode());
                    hashCode = (hashCode * 397) ^ (FixTransparentColors.GetHashCode());
                    hashCode = (hashCode * 397) ^ (PreMultiplyByAlpha.GetHashCode());
                    return hashCode;
                }
            }

            public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
            {
                return Equals(cp1, cp2);
            }

            public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
            {
                return !Equals(cp1, cp2);
            }
        }

        protected partial struct MipLevelData
        {
            public unsafe IntColor this[int x, int y]
            {
                get => ((IntColor*)(Pointer + (y * StrideBytes)))[x];
                set => ((IntColor*)(Pointer + (y * StrideBytes)))[x] = value;
            }

            public MipLevelData(IntPtr ptr, int strideBytes, IntVector2D size)
            {
                Pointer = ptr;
                StrideBytes = strideBytes;
                Size = size;
            }
        }
        #endregion
        #region Public Interface
        /// <summary> Same as calling GetSourceUVRect(0). Returns the UV coordinates of the texture at the SourceSize resolution. </summary>
        public Rect SourceUVRect => new Rect(0, 0, SourceSize.X / (float)ActualSize.X, SourceSize.Y / (float)ActualSize.Y);

        protected Texture(CreationParameters createParams, PerformanceMode perfMode)
        {
            if (createParams == null) throw new ArgumentNullException(nameof(createParams));
            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode)) throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));

            CreateParams = createParams;
            PerformanceMode = perfMode;
        }

        /// <summary> Disposes this texture. </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary> Dispose the texture. If disposing == true, unbinds it from the texture slots of the current shader. </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                GraphicsManager gm = GetGraphicsManager();
                Shader shader = gm.Shader ?? gm.DefaultShader;
                foreach (ShaderConstant c in shader.Constants)
                {
                    if (c.Type == ShaderConstantType.Texture)
                        if (gm.GetTexture(c.ID) == this)
                            gm.SetTexture(c.ID, null);
                }
            }
        }

        /// <summary> May be useful for video memory-backed textures. Uploades texture data to video memory immediately. </summary>
        public virtual void UploadHint() { }

        /// <summary> Creates and returns a replica of this texture. </summary>
        public Texture Clone()
        {
            return Clone(PerformanceMode);
        }

        /// <summary> Creates and returns a replica of this texture. </summary>
        object ICloneable.Clone() => Clone();

        /// <summary> Copies the pixel data of this texture into a Bitmap. </summary>
        public Bitmap ToBitmap(bool useSourceSize)
        {
            var textureSize = useSourceSize ? SourceSize : ActualSize;
            Bitmap bmp;
            try
            {
                bmp = new Bitmap(textureSize.X, textureSize.Y, PixelFormat.Format32bppArgb);
            }
            catch
            {
                Logging.Logger.Log($"Attempted to create Bitmap of size: {textureSize}");
                throw;
            }
            CopyTo(0, new IntRect(IntVector2D.Zero, textureSize), bmp, IntVector2D.Zero);
            return bmp;
        }

        /// <summary> Copies the pixel data of this texture into a Fast2DArray. </summary>
        public Fast2DArray<IntColor> ToFast2DArray(bool useSourceSize)
        {
            var textureSize = useSourceSize ? SourceSize : ActualSize;
            Fast2DArray<IntColor> array = new Fast2DArray<IntColor>(textureSize.X, textureSize.Y);
            CopyTo(0, new IntRect(IntVector2D.Zero, textureSize), array, IntVector2D.Zero);
            return array;
        }

        /// <summary> Copies the whole texture into the bitmap. </summary>
        public void CopyTo(Bitmap toBmp, bool useSourceSize) => CopyTo(0, new IntRect(IntVector2D.Zero, useSourceSize ? SourceSize : ActualSize), toBmp, IntVector2D.Zero);

        /// <summary> Copies some pixel data from this texture to a bitmap. </summary>
        public void CopyTo(int fromMipLevel, IntRect fromRect, Bitmap toBmp, IntVector2D toLoc)
        {
            if (toBmp == null)
                throw new ArgumentNullException(nameof(toBmp));
            if (fromMipLevel < 0 || fromMipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException(nameof(fromMipLevel));

            CheckCopyRects(fromRect, GetActualMipLevelSize(fromMipLevel), "Texture", toLoc, (IntVector2D)toBmp.Size, "Bitmap");

            // ImageLockMode.WriteOnly is preferred but ReadWrite can be used on bitmaps previously modified without lock.
            // Slight performance hit, but doesn't make sense to force the user to always lock new bitmaps before this call.
            ImageLockMode lockMode = (toLoc == IntVector2D.Zero && fromRect.Size == (IntVector2D)toBmp.Size)
                ? ImageLockMode.WriteOnly : ImageLockMode.ReadWrite;
            using (BitmapLock bmpLock = toBmp.Lock(lockMode))
            {
                unsafe
                {
                    IntPtr fromPtr = GetUnsafeTempPointer(fromMipLevel, out int fromStrideBytes, true);
                    CopyRect(fromPtr, fromStrideBytes, fromRect, bmpLock.Pointer, bmpLock.Stride, toLoc);
                }
            }
        }

        /// <summary> Copies the whole texture into the array. </summary>
        public void CopyTo(Fast2DArray<IntColor> toArray, bool useSourceSize) => CopyTo(0, new IntRect(IntVector2D.Zero, useSourceSize ? SourceSize : ActualSize), toArray, IntVector2D.Zero);

        /// <summary> Copies the entirety of a Bitmap to the top-left of the first mip level. </summary>
        public void CopyFrom(Bitmap fromBmp) => CopyFrom(fromBmp, new IntRect(IntVector2D.Zero, fromBmp.Size), 0, IntVector2D.Zero);

        public void CopyFrom(Bitmap fromBmp, IntRect fromRect, int toMipLevel, IntVector2D toLoc)
        {
            if (fromBmp == null)
                throw new ArgumentNullException(nameof(fromBmp));
            if (toMipLevel < 0 || toMipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException(nameof(toMipLevel));

            CheckCopyRects(fromRect, (IntVector2D)fromBmp.Size, "Bitmap", toLoc, GetActualMipLevelSize(toMipLevel), "Texture");

            using (BitmapLock bmpLock = fromBmp.Lock(ImageLockMode.ReadOnly))
            {
                unsafe
                {
                    IntPtr toPtr = GetUnsafeTempPointer(toMipLevel, out int toStrideBytes, false);
                    CopyRect(bmpLock.Pointer, bmpLock.Stride, fromRect, toPtr, toStrideBytes, toLoc);
                }
            }
        }

        public void CopyFrom(Fast2DArray<IntColor> fromArray) => CopyFrom(fromArray, new IntRect(0, 0, fromArray.Width, fromArray.Height), 0, IntVector2D.Zero);

        /// <summary> Converts pixel UV coordinates to UV coordinates that map directly to the texture. </summary>
        /// <param name="pixelSourceRect"> The boundary of the texture that you would like translated into UV coordinates.</param>
        public Rect GetUVRect(Rect pixelSourceRect)
        {
            return new Rect(pixelSourceRect.X / ActualSize.X, pixelSourceRect.Y / ActualSize.Y, pixelSourceRect.Width / ActualSize.X, pixelSourceRect.Height / ActualSize.Y);
        }

        /// <summary> Converts UV coordinates to pixel coordinates that map directly to the texture. </summary>
        /// <param name="uvRect"> The boundary of the texture that you would like translated into pixel coordinates.</param>
        public Rect GetPixelSourceRect(Rect uvRect)
        {
            return new Rect(uvRect.X * ActualSize.X, uvRect.Y * ActualSize.Y, uvRect.Width * ActualSize.X, uvRect.Height * ActualSize.Y);
        }

        /// <summary> Gets the size of the texture's mip level. </summary>
        public IntVector2D GetActualMipLevelSize(int mipLevel)
        {
            if (mipLevel < 0 || mipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException(nameof(mipLevel));
            IntVector2D lvl0Size = ActualSize;
            return new IntVector2D(
                Mathx.Max(1, lvl0Size.X / (int)Mathx.Pow(2, mipLevel)),
                Mathx.Max(1, lvl0Size.Y / (int)Mathx.Pow(2, mipLevel)));
        }
        #endregion
        #region Material, Sprite, and Misc

        Shader IMaterial.Shader => null;
        ShaderConstantCollection IMaterial.ShaderConstants => null;
        Texture IMaterial.Texture => this;
        Color IMaterial.Color => Color.White;
        TargetBlendMode IMaterial.TargetBlendMode => TargetBlendMode.AlphaBlend;

        Color ISprite.VertexColor => Color.White;
        Vector2D ISprite.Size => SourceSize;
        Rect ISprite.UVRect => SourceUVRect;

        /// <summary> Gets the amount of mip levels for the given size, minimum of 1.
        /// tex2D(tex, uv) selects the best mipmap to sample based on how much
        /// a texel (i.e. a 1x1 square) is distorted and how many mipmaps there are. </summary>
        public static int GetMipLevelsForSize(IntVector2D size)
        {
            return Mathx.Max((int)Mathx.Log2(size.X) + 1, (int)Mathx.Log2(size.Y) + 1);
        }

        /// <summary> Gets the size of a mip level given the size of mip level 0. </summary>
        public static IntVector2D GetMipLevelSize(int mipLevel, IntVector2D level0Size)
        {
            if (mipLevel < 0 || mipLevel >= GetMipLevelsForSize(level0Size))
                throw new ArgumentOutOfRangeException(nameof(mipLevel));
            return new IntVector2D(
                Mathx.Max(1, level0Size.X / (int)Mathx.Pow(2, mipLevel)),
                Mathx.Max(1, level0Size.Y / (int)Mathx.Pow(2, mipLevel)));
        }
        #endregion
        #region Protected
        /// <summary> Copies a rect from source -> dest, assuming both source and dest are 32 bpp.
        /// Fastest route is taken if no repositioning of the rect is occurring in the new texture. </summary>
        protected static unsafe void CopyRect(IntPtr fromPtr, int fromStride, IntRect fromRect, IntPtr toPtr, int toStride, IntVector2D toLoc)
        {
            // Simplest case, no repositioning or partial copying is necessary.
            if (fromStride == toStride && fromRect.X == 0 && fromRect.Width * sizeof(IntColor) == fromStride)
            {
                IntPtr pFrom = fromPtr + (fromRect.Y * fromStride), pTo = toPtr + (toLoc.Y * toStride);
                uint byteCount = (uint)(fromStride * fromRect.Height);
                System.Runtime.CompilerServices.Unsafe.CopyBlock((void*)pTo, (void*)pFrom, byteCount);
                return;
            }

            // Other fast route, row-by-row copying necessary.
            IntPtr pFromRow = fromPtr + (fromRect.Y * fromStride) + (fromRect.X * sizeof(IntColor));
            IntPtr pToRow = toPtr + (toLoc.Y * toStride) + (toLoc.X * sizeof(IntColor));
            uint rowByteCount = (uint)(fromRect.Width * sizeof(IntColor));
            for (int y = 0; y < fromRect.Height; y++)
            {
                System.Runtime.CompilerServices.Unsafe.CopyBlock((void*)pToRow, (void*)pFromRow, rowByteCount);
                // Increment rows
                pFromRow += fromStride; pToRow += toStride;
            }
        }

        /// <summary> Copies all the pixel data from a Bitmap into the first mip level. </summary>
        protected void LoadBitmap(Bitmap bmp)
        {
            using (BitmapLock bmpLock = bmp.Lock(ImageLockMode.ReadOnly))
            {
                var copyMipData = GetInitializationData(0);
                CopyRect(bmpLock.Pointer, bmpLock.Stride, new IntRect(IntVector2D.Zero, bmp.Size),
                    copyMipData.Pointer, copyMipData.StrideBytes, IntVector2D.Zero);
            }
        }

        /// <summary> Call me after you've set data on the texture. This function will recompute/invalidate your EXISTING mipmaps. </summary>
        /// <param name="preMultiplyByAlpha"> Premultiplies RGB of the source texture by A. </param>
        protected void PostprocessData(IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha)
        {
            var copyMipData = GetInitializationData(0);
            // Apply color key to first mip-level, apply transparency fixes if needed.
            if (colorKey.A > 0)
            {
                ApplyColorKey(copyMipData, colorKey);
                if (!preMultiplyByAlpha)
                    FixTransparentColors(copyMipData);
            }
            else if (fixTransparentColors && !preMultiplyByAlpha)
                FixTransparentColors(copyMipData);

            if (preMultiplyByAlpha)
                MultiplyByAlpha(copyMipData);

            // Generate mipmaps.
            ComputeMipmaps(fixTransparentColors || colorKey.A > 0, preMultiplyByAlpha);
        }

        /// <summary> Applies a ColorKey to the texture MipLevelData. </summary>
        protected static void ApplyColorKey(MipLevelData data, IntColor colorKey)
        {
            for (int y = 0; y < data.Size.Y; y++)
                for (int x = 0; x < data.Size.X; x++)
                {
                    IntColor c = data[x, y];
                    if (c == colorKey)
                        data[x, y] = new IntColor(c.R, c.G, c.B, 0);
                }
        }

        /// <summary> Gets a pixel; returns 0 if out-of-bounds. </summary>
        private static IntColor GetPixel(MipLevelData data, int x, int y)
        {
            if (x >= 0 && x < data.Size.X && y >= 0 && y < data.Size.Y)
                return data[x, y];
            return IntColor.Zero;
        }

        /// <summary> Fixes the RGBs of pixels with zero alpha. Should always happen if you're
        /// not pre-multiplying by alpha. </summary>
        protected static void FixTransparentColors(MipLevelData data)
        {
            // Average nearby colors weighted by alpha.
            for (int y = 0; y < data.Size.Y; y++)
                for (int x = 0; x < data.Size.X; x++)
                {
                    if (data[x, y].A == 0)
                    {
                        int count = 0, r = 0, g = 0, b = 0;
                        IntColor cur = GetPixel(data, x - 1, y - 1);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        cur = GetPixel(data, x, y - 1);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        cur = GetPixel(data, x + 1, y - 1);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        cur = GetPixel(data, x - 1, y);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        cur = GetPixel(data, x + 1, y);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        cur = GetPixel(data, x - 1, y + 1);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        cur = GetPixel(data, x, y + 1);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        cur = GetPixel(data, x + 1, y + 1);
                        count += cur.A; r += cur.R * cur.A; g += cur.G * cur.A; b += cur.B * cur.A;
                        if (count > 0)
                        {
                            r /= count; g /= count; b /= count;
                        }
                        data[x, y] = new IntColor((byte)r, (byte)g, (byte)b, 0);
                    }
                }
        }

        /// <summary> Multiplies the RGB of pixels in a data by their alpha. Divides by 255. </summary>
        protected static void MultiplyByAlpha(MipLevelData data)
        {
            for (int y = 0; y < data.Size.Y; y++)
                for (int x = 0; x < data.Size.X; x++)
                {
                    IntColor origCol = data[x, y];
                    origCol.R = (byte)(origCol.R * origCol.A / 255);
                    origCol.G = (byte)(origCol.G * origCol.A / 255);
                    origCol.B = (byte)(origCol.B * origCol.A / 255);
                    data[x, y] = origCol;
                }
        }

        /// <summary> This function will recompute/invalidate your EXISTING mipmaps. Each mipmap
        /// is computed from the previous mipmap. This function also fixes transparent colors if needed. </summary>
        protected void ComputeMipmaps(bool fixTransparentColors, bool preMultipliedByAlpha)
        {
            // Generate mipmaps/invalidate user-generated mipmaps.
            for (int i = 1; i < MipLevels; i++)
            {
                MipLevelData sourceData = GetInitializationData(i - 1), destData = GetInitializationData(i);
                ComputeMipmap(sourceData, destData, preMultipliedByAlpha);
                // Do the fix again for the mipmap we just generated.
                if (fixTransparentColors && !preMultipliedByAlpha)
                    FixTransparentColors(destData);
            }
        }

        /// <summary> Computes a mipmap from source data points with a box filter. </summary>
        protected static void ComputeMipmap(MipLevelData sourceData, MipLevelData destData, bool preMultipliedByAlpha)
        {
            for (int dy = 0; dy < destData.Size.Y; dy++)
                for (int dx = 0; dx < destData.Size.X; dx++)
                {
                    int xr = dx * 2, xl = Mathx.Min(xr + 1, sourceData.Size.X - 1);
                    int yt = dy * 2, yb = Mathx.Min(yt + 1, sourceData.Size.Y - 1);
                    IntColor tl = sourceData[xr, yt], bl = sourceData[xr, yb];
                    IntColor tr = sourceData[xl, yt], br = sourceData[xl, yb];
                    int a = tl.A + bl.A + tr.A + br.A;
                    if (a > 0 && !preMultipliedByAlpha)
                    {
                        int wa = a / 4;
                        int wr = (tl.R * tl.A + bl.R * bl.A + tr.R * tr.A + br.R * br.A) / a;
                        int wg = (tl.G * tl.A + bl.G * bl.A + tr.G * tr.A + br.G * br.A) / a;
                        int wb = (tl.B * tl.A + bl.B * bl.A + tr.B * tr.A + br.B * br.A) / a;
                        destData[dx, dy] = new IntColor((byte)wr, (byte)wg, (byte)wb, (byte)wa);
                    }
                    else
                    {
                        destData[dx, dy] = new IntColor(
                            (byte)((tl.R + bl.R + tr.R + br.R) / 4),
                            (byte)((tl.G + bl.G + tr.G + br.G) / 4),
                            (byte)((tl.B + bl.B + tr.B + br.B) / 4), (byte)(a / 4));
                    }
                }
        }
        #endregion
    }
}
