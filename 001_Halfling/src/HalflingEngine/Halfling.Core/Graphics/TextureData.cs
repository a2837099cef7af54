using Halfling.Geometry;
using Halfling.Performance;
using Halfling.Pooling;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using TeximpNet;
using TeximpNet.Compression;

namespace Halfling.Graphics {
    ///<summary>Represents uncompressed graphics data on CPU, ready to be converted to a Texture.</summary>
    public partial class TextureData: IDisposable, ICloneable {
        ///<summary>Pixel data format.</summary>
        public TextureFormat Format {
            get {
                if (_mipLevels == null)
                    throw new ObjectDisposedException(nameof(TextureData));
                return p_format;
            }
            private set => p_format = value;
        }
        ///<summary>Size of pixel data.</summary>
        public IntVector2D PixelSize {
            get {
                if (_mipLevels == null)
                    throw new ObjectDisposedException(nameof(TextureData));
                return _mipLevels[0].PixelSize;
            }
        }
        ///<summary>Number of mipmap levels.</summary>
        public int MipLevels => _mipLevels.Length;

        ///<summary>Gets or sets the color of a pixel at the specified location. Throws ArgumentOutOfRangeException if out of bounds.</summary>
        public unsafe IntColor this[int x, int y, int mipLevel = 0] {
            get {
                if (_mipLevels == null)
                    throw new ObjectDisposedException(nameof(TextureData));
                if (mipLevel < 0 || mipLevel >= MipLevels)
                    throw new ArgumentOutOfRangeException(nameof(mipLevel));
                if (Format != TextureFormat.B8G8R8A8)
                    throw new InvalidOperationException("Cannot retrieve pixel color from a compressed TextureData object.");
                ref MipLevel mipLvl = ref _mipLevels[mipLevel];
                if (x < 0 || x >= mipLvl.PixelSize.X)
                    throw new ArgumentOutOfRangeException(nameof(x));
                if (y < 0 || y >= mipLvl.PixelSize.Y)
                    throw new ArgumentOutOfRangeException(nameof(y));
                var ptr = (IntColor*)(void*)(mipLvl.Data + y * mipLvl.ByteStride);
                return ptr[x];
            }
            set {
                if (_mipLevels == null)
                    throw new ObjectDisposedException(nameof(TextureData));
                if (mipLevel < 0 || mipLevel >= MipLevels)
                    throw new ArgumentOutOfRangeException(nameof(mipLevel));
                if (Format != TextureFormat.B8G8R8A8)
                    throw new InvalidOperationException("Cannot set pixel color of a compressed TextureData object.");
                ref MipLevel mipLvl = ref _mipLevels[mipLevel];
                if (x < 0 || x >= mipLvl.PixelSize.X)
                    throw new ArgumentOutOfRangeException(nameof(x));
                if (y < 0 || y >= mipLvl.PixelSize.Y)
                    throw new ArgumentOutOfRangeException(nameof(y));
                var ptr = (IntColor*)(void*)(mipLvl.Data + y * mipLvl.ByteStride);
                ptr[x] = value;
            }
        }

        /// <summary>Creates an instance of TextureData with the specified size (in pixels), mipmap levels and format.</summary>
        public TextureData(int pixelWidth, int pixelHeight, int mipLevels = 1, TextureFormat format = TextureFormat.B8G8R8A8)
            : this(new IntVector2D(pixelWidth, pixelHeight), mipLevels, format) { }
        /// <summary>Creates an instance of TextureData with the specified size (in pixels), mipmap levels and format.</summary>
        public TextureData(IntVector2D pixelSize, int mipLevels = 1, TextureFormat format = TextureFormat.B8G8R8A8) {
            if (pixelSize.X <= 0 || pixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelSize));
            if (mipLevels < 0)
                throw new ArgumentOutOfRangeException(nameof(mipLevels));
            if (!Enum.IsDefined(typeof(TextureFormat), format))
                throw new InvalidEnumArgumentException(nameof(format), (int)format, typeof(TextureFormat));

            var maxMipLevels = CalculateMaxMipmapLevels(pixelSize);
            if (mipLevels > maxMipLevels)
                throw new ArgumentOutOfRangeException(nameof(mipLevels), "mipLevels is greater than the maximum number of mipmap levels for the given pixel size.");
            if (mipLevels == 0)
                mipLevels = maxMipLevels;

            Format = format;

            _mipLevels = new MipLevel[mipLevels];
            for (int i = 0; i < mipLevels; ++i) {
                ref var mipLvl = ref _mipLevels[i];
                mipLvl.PixelSize = CalculateMipmapLevelSize(pixelSize, i);
                CalculateMipmapLevelStorageMetrics(mipLvl.PixelSize, format, out mipLvl.ByteSize, out mipLvl.ByteStride);
                MemoryTools.AllocAligned(mipLvl.ByteSize, 16, out mipLvl.Data, out mipLvl.Dealloc);
            }
        }
        ///<summary>Creates an empty TextureData of the specified size (in pixels), mipmap levels and format.</summary>
        public static unsafe TextureData CreateEmpty(IntVector2D pixelSize, int mipLevels = 1, TextureFormat format = TextureFormat.B8G8R8A8) {
            var textureData = new TextureData(pixelSize, mipLevels, format);
            for (int i = 0; i < textureData._mipLevels.Length; ++i)
                Unsafe.InitBlock((void*)textureData._mipLevels[i].Data, (byte)0, (uint)textureData._mipLevels[i].ByteSize);// memset(..., 0, ...)
            return textureData;
        }
        ///<summary>Loads TextureData from the specified stream.</summary>
        public static unsafe TextureData LoadFrom(Stream stream) {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            using (var surface = Surface.LoadFromStream(stream, ImageLoadFlags.Default)) {
                if (surface == null)
                    throw new InvalidOperationException("Error loading FreeImage surface from stream.");

                if (surface.BitsPerPixel != 32)
                    if (!surface.ConvertTo(ImageConversion.To32Bits))
                        throw new InvalidOperationException("Could not convert FreeImage surface to 32bpp.");
                var textureData = new TextureData(new IntVector2D(surface.Width, surface.Height), 1, TextureFormat.B8G8R8A8);
                textureData.CopyFromSurface(surface, 0);
                ref var mipLvl = ref textureData._mipLevels[0];
                // Need to flip the rows of the copied data because FreeImage's format is upside-down compared to our scheme where 0,0 is at top-left.
                for (int r = 0; r < mipLvl.PixelSize.Y; ++r) {
                    var dst = (void*)(mipLvl.Data + r * mipLvl.ByteStride);
                    var src = (void*)(surface.DataPtr + (surface.Height - r - 1) * surface.Pitch);
                    Unsafe.CopyBlock(dst, src, (uint)(mipLvl.PixelSize.X * 4));
                }
                return textureData;
            }
        }
        ///<summary>Loads TextureData from the specified stream.</summary>
        ///<remarks>If postProcessParams are specified and are not the default, more post-processing (CPU intensive) operations will be performed on the texture data before it is returned.</remarks>
        public static TextureData LoadFrom(Stream stream, PostProcessParams postProcessParams) {
            var textureData = LoadFrom(stream);
            textureData.ApplyPostprocessParams(postProcessParams);
            return textureData;
        }
        ///<summary>Loads TextureData from the specified file path.</summary>
        public static TextureData LoadFrom(string filepath) {
            using (var stream = File.OpenRead(filepath))
                return LoadFrom(stream);
        }
        ///<summary>Loads TextureData from the specified file path.</summary>
        ///<remarks>If postProcessParams are specified and are not the default, more post-processing (CPU intensive) operations will be performed on the texture data before it is returned.</remarks>
        public static TextureData LoadFrom(string filepath, PostProcessParams postProcessParams) {
            TextureData textureData;
            using (var stream = File.OpenRead(filepath))
                textureData = LoadFrom(stream);
            textureData.ApplyPostprocessParams(postProcessParams);
            return textureData;
        }

        ///<summary>Loads TextureData from a binary stream in raw format.</summary>
        public static unsafe TextureData ReadFromRaw(BinaryReader reader) {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            IntVector2D pixelSize = reader.ReadIntVector2D();
            int mipLevels = reader.ReadUInt16();
            TextureFormat format = (TextureFormat)reader.ReadByte();
            var textureData = new TextureData(pixelSize, mipLevels, format);
            for (int i = 0; i < mipLevels; ++i) {
                ref var mipLvl = ref textureData._mipLevels[i];
                if (reader.Read((byte*)(void*)mipLvl.Data, mipLvl.ByteSize) < mipLvl.ByteSize)
                    throw new EndOfStreamException();
            }
            return textureData;
        }
        ///<summary>Loads TextureData from a stream in raw format.</summary>
        public static TextureData ReadFromRaw(Stream stream) {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            using (var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true))
                return ReadFromRaw(reader);
        }

        ~TextureData() => Dispose();
        ///<summary>Releases all resources used by this TextureData.</summary>
        public void Dispose() {
            if (_mipLevels != null) {
                for (int i = 0; i < _mipLevels.Length; ++i)
                    MemoryTools.DeallocAligned(_mipLevels[i].Dealloc);
                _mipLevels = null;
                GC.SuppressFinalize(this);
            }
        }

        object ICloneable.Clone() => Clone();
        ///<summary>Returns an identical copy of this TextureData.</summary>
        public unsafe TextureData Clone() {
            var textureData = new TextureData(PixelSize, MipLevels, Format);
            for (int i = 0; i < _mipLevels.Length; ++i) {
                ref var mipLvl = ref _mipLevels[i];
                ref var dstMipLvl = ref textureData._mipLevels[i];
                Debug.Assert(mipLvl.PixelSize == dstMipLvl.PixelSize);
                Debug.Assert(mipLvl.ByteSize == dstMipLvl.ByteSize);
                Debug.Assert(mipLvl.ByteStride == dstMipLvl.ByteStride);
                Unsafe.CopyBlock((void*)dstMipLvl.Data, (void*)mipLvl.Data, (uint)mipLvl.ByteSize);
            }
            return textureData;
        }
        /// <summary>Retrieves detailed information about a mipmap level for this TextureData.</summary>
        public void GetMipLevelData(int mipLevel, out IntPtr data, out IntVector2D pixelSize, out int byteSize, out int byteStride) {
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (mipLevel < 0 || mipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException(nameof(mipLevel));

            ref var mipLvl = ref _mipLevels[mipLevel];
            data = mipLvl.Data;
            pixelSize = mipLvl.PixelSize;
            byteSize = mipLvl.ByteSize;
            byteStride = mipLvl.ByteStride;
        }
        /// <summary>Fills all pixels in this TextureData with the specified color.</summary>
        public void Clear(IntColor color) {
            for (int m = 0; m < _mipLevels.Length; ++m) {
                IntVector2D mipSize = _mipLevels[m].PixelSize;
                for (int y = 0; y < mipSize.Y; ++y)
                    for (int x = 0; x < mipSize.X; ++x)
                        _mipLevels[m][x, y] = color;
            }
        }
        /// <summary>Blits part of the contents of this TextureData to another TextureData.</summary>
        /// <remarks>Both TextureData must share the same format. Does not support copies from or to compressed TextureData. Both TextureData must contain the specified mit levels.</remarks>
        /// <param name="toData">The destination TextureData.</param>
        /// <param name="toLoc">The destination pixel.</param>
        /// <param name="fromMipLevel">Mipmap level from this TextureData to retrieve data from.</param>
        /// <param name="toMipLevel">Mipmap level from the destination TextureData.</param>
        public void CopyTo(TextureData toData, IntVector2D toLoc, int fromMipLevel = 0, int toMipLevel = 0) {
            IntRect fromRect = new IntRect(IntVector2D.Zero, _mipLevels[fromMipLevel].PixelSize);
            CopyTo(fromRect, toData, toLoc, fromMipLevel, toMipLevel);
        }
        /// <summary>Blits part of the contents of this TextureData to another TextureData.</summary>
        /// <remarks>Both TextureData must share the same format. Does not support copies from or to compressed TextureData. Both TextureData must contain the specified mit levels.</remarks>
        /// <param name="fromRect">The portion of pixels to read from in this TextureData.</param>
        /// <param name="toData">The destination TextureData.</param>
        /// <param name="toLoc">The destination pixel.</param>
        /// <param name="fromMipLevel">Mipmap level from this TextureData to retrieve data from.</param>
        /// <param name="toMipLevel">Mipmap level from the destination TextureData.</param>
        public void CopyTo(IntRect fromRect, TextureData toData, IntVector2D toLoc, int fromMipLevel = 0, int toMipLevel = 0) {
            if (toData == null)
                throw new ArgumentNullException(nameof(toData));
            if (toData.Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot copy data to a compressed TextureData.");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot copy data from a compressed TextureData.");
            if (fromMipLevel < 0 || fromMipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException(nameof(fromMipLevel));

            GetMipLevelData(fromMipLevel, out var fromPtr, out var fromPixSize, out _, out var fromStride);
            if (fromRect.X < 0 || fromRect.Width < 0 || fromRect.Right > fromPixSize.X || fromRect.Y < 0 || fromRect.Height < 0 || fromRect.Bottom > fromPixSize.Y)
                throw new ArgumentException("The from rectangle must be entirely inside the Texture.");
            toData.GetMipLevelData(toMipLevel, out var toPtr, out var toPixSize, out _, out var toStride);
            if (toLoc.X < 0 || toLoc.X + fromRect.Width > toPixSize.X || toLoc.Y < 0 || toLoc.Y + fromRect.Height > toPixSize.Y)
                throw new ArgumentException("The to rectangle must be entirely inside the texture data.");

            CopyRect(fromPtr, fromStride, fromRect, toPtr, toStride, toLoc);
        }
        /// <summary>Saves data from the specified mipmap level into a stream.</summary>
        public void SaveTo(Stream stream, FileFormat fileFormat, int mipLevel = 0) {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (!Enum.IsDefined(typeof(FileFormat), fileFormat))
                throw new InvalidEnumArgumentException(nameof(fileFormat), (int)fileFormat, typeof(FileFormat));
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (mipLevel < 0 || mipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException(nameof(mipLevel));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot save a compressed texture data to a stream.");

            ImageFormat imgFmt;
            switch (fileFormat) {
                case FileFormat.Bmp:
                    imgFmt = ImageFormat.BMP;
                    break;
                case FileFormat.Png:
                    imgFmt = ImageFormat.PNG;
                    break;
                case FileFormat.Jpeg:
                    imgFmt = ImageFormat.JPEG;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileFormat), fileFormat, null);
            }

            ref var mipLvl = ref _mipLevels[mipLevel];
            using (var surface = new Surface(ImageType.Bitmap, 32, mipLvl.PixelSize.X, mipLvl.PixelSize.Y)) {
                CopyToSurface(surface, mipLevel);
                if (imgFmt == ImageFormat.JPEG)
                    surface.ConvertTo(ImageConversion.To24Bits);
                if (!surface.SaveToStream(imgFmt, stream, ImageSaveFlags.Default))
                    throw new InvalidOperationException("Error saving FreeImage surface to stream.");
            }
        }
        /// <summary>Saves data from the specified mipmap level into a stream.</summary>
        public void SaveTo(string filepath, FileFormat fileFormat, int mipLevel = 0) {
            if (filepath == null)
                throw new ArgumentNullException(nameof(filepath));
            using (var stream = File.Create(filepath))
                SaveTo(stream, fileFormat, mipLevel);
        }
        /// <summary>Save this TextureData into a binary stream using an efficient raw format. This can be read back using ReadFromRaw.</summary>
        public unsafe void WriteToRaw(BinaryWriter writer) {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            writer.Write(PixelSize);
            writer.Write((ushort)MipLevels);
            writer.Write((byte)Format);
            for (int i = 0; i < _mipLevels.Length; ++i) {
                ref var mipLvl = ref _mipLevels[i];
                writer.Write((byte*)(void*)mipLvl.Data, mipLvl.ByteSize);
            }
        }
        /// <summary>Save this TextureData into a stream using an efficient raw format. This can be read back using ReadFromRaw.</summary>
        public void WriteToRaw(Stream stream) {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
                WriteToRaw(writer);
        }

        /// <summary>Resizes the image data to the specified size using the specified mode.</summary>
        /// <remarks>Does not support textures with more than 1 mipmap level or compressed textures.</remarks>
        public void Resize(int newWidth, int newHeight, ResizeMode mode) =>
            Resize(new IntVector2D(newWidth, newHeight), mode);
        /// <summary>Resizes the image data to the specified size using the specified mode.</summary>
        /// <remarks>Does not support textures with more than 1 mipmap level or compressed textures.</remarks>
        public unsafe void Resize(IntVector2D newSize, ResizeMode mode) {
            if (newSize.X <= 0 || newSize.Y <= 0)
                throw new ArgumentException("New size must be positive in each dimension.", nameof(newSize));
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot modify a texture that is already compressed.");
            if (MipLevels > 1)
                throw new InvalidOperationException("Cannot resize texture when it already has more than 1 mipmap level.");
            if (newSize == PixelSize)
                return;

            switch (mode) {
                case ResizeMode.CanvasOnly:
                    {
                        // Copy old data into new memory area, then dealloc old memory area.
                        ref var mipLvl = ref _mipLevels[0];
                        int newSizeInBytes = checked(newSize.X * newSize.Y * 4);
                        MemoryTools.AllocAligned(newSizeInBytes, 16, out var newData, out var newDealloc);
                        if (newSize.X > mipLvl.PixelSize.X || newSize.Y > mipLvl.PixelSize.Y)
                            Unsafe.InitBlock((void*)newData, 0, (uint)newSizeInBytes); // memset(ptr, 0, size)
                        int newStride = newSize.X * 4;
                        int copyRows = Mathx.Min(mipLvl.PixelSize.Y, newSize.Y);
                        for (int r = 0; r < copyRows; ++r) {
                            var destPtr = newData + r * newStride;
                            var fromPtr = mipLvl.Data + r * mipLvl.ByteStride;
                            Unsafe.CopyBlock((void*)destPtr, (void*)fromPtr, (uint)Mathx.Min(newStride, mipLvl.ByteStride)); // memcpy(dest, from, size)
                        }
                        MemoryTools.DeallocAligned(mipLvl.Dealloc);
                        mipLvl.Data = newData;
                        mipLvl.Dealloc = newDealloc;
                        mipLvl.PixelSize = newSize;
                        mipLvl.ByteSize = newSizeInBytes;
                        mipLvl.ByteStride = newStride;
                    }
                    break;
                case ResizeMode.Stretch:
                    {
                        ref var mipLvl = ref _mipLevels[0];
                        int newSizeInBytes = checked(newSize.X * newSize.Y * 4);
                        using (var surface = new Surface(mipLvl.PixelSize.X, mipLvl.PixelSize.Y, true)) {
                            CopyToSurface(surface, 0);
                            MemoryTools.DeallocAligned(mipLvl.Dealloc);
                            bool shrink = newSize.X <= mipLvl.PixelSize.X && newSize.Y <= mipLvl.PixelSize.Y;
                            surface.Resize(newSize.X, newSize.Y, shrink ? ImageFilter.Lanczos3 : ImageFilter.Bilinear);
                            MemoryTools.AllocAligned(newSizeInBytes, 16, out var newData, out var newDealloc);
                            mipLvl.Data = newData;
                            mipLvl.Dealloc = newDealloc;
                            mipLvl.PixelSize = newSize;
                            mipLvl.ByteSize = newSizeInBytes;
                            mipLvl.ByteStride = newSize.X * 4;
                            CopyFromSurface(surface, 0);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }
        /// <summary>Resizes the texture to the next power-of-two in each dimension.</summary>
        public void MakePowerOf2() {
            IntVector2D newSize = new IntVector2D((int)Mathx.Pow2Ceiling(PixelSize.X), (int)Mathx.Pow2Ceiling(PixelSize.Y));
            Resize(newSize, ResizeMode.CanvasOnly);
        }
        /// <summary>Resizes the texture to the next multiple of four in each dimension.</summary>
        public void MakeMultipleOf4() {
            IntVector2D newSize = new IntVector2D((PixelSize.X + 3) / 4 * 4, (PixelSize.Y + 3) / 4 * 4);
            Resize(newSize, ResizeMode.CanvasOnly);
        }
        /// <summary>Applies specified post processing parameters. You should only use this if you create TextureData directly and use it for creating a Texture.</summary>
        public void ApplyPostprocessParams(PostProcessParams p) {
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot post-process a texture that is already compressed.");
            if (p.ColorKey != default(IntColor))
                ApplyColorKey(p.ColorKey);
            if (p.MultiplyByAlpha)
                MultiplyByAlpha();
            if (p.Compression.Format != CompressionFormat.None)
                MakeMultipleOf4();
            if (p.FixTransparentColors)
                FixTransparentColors();
            if (p.MipLevels != 1)
                CreateMipmaps(p.MipLevels, !p.MultiplyByAlpha);
            if (p.Compression.Format != CompressionFormat.None)
                Compress(p.Compression);
        }
        /// <summary>Replaces all occurrences of a color with another color.</summary>
        public void ApplyColorKey(IntColor keyColor, IntColor replaceColor = default) {
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot apply a color key a texture that is already compressed.");

            for (int m = 0; m < _mipLevels.Length; ++m) {
                ref var mipLvl = ref _mipLevels[m];
                for (int r = 0; r < mipLvl.PixelSize.Y; ++r) {
                    for (int c = 0; c < mipLvl.PixelSize.X; ++c) {
                        var color = mipLvl[c, r];
                        if (color == keyColor)
                            mipLvl[c, r] = replaceColor;
                    }
                }
            }
        }
        /// <summary>Multiplies all color channels by the alpha channel.</summary>
        public void MultiplyByAlpha() {
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot multiply-by-alpha a texture that is already compressed.");

            for (int m = 0; m < _mipLevels.Length; ++m) {
                ref var mipLvl = ref _mipLevels[m];
                for (int r = 0; r < mipLvl.PixelSize.Y; ++r) {
                    for (int c = 0; c < mipLvl.PixelSize.X; ++c) {
                        IntColor color = mipLvl[c, r];
                        color.R = (byte)(color.R * color.A / 255);
                        color.G = (byte)(color.G * color.A / 255);
                        color.B = (byte)(color.B * color.A / 255);
                        mipLvl[c, r] = color;
                    }
                }
            }
        }
        /// <summary>Fixes the colors of transparent pixels by taking the average of 8 neighboring pixels and weighting them by their alpha values.</summary>
        public void FixTransparentColors() {
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot fix transparent colors for a texture that is already compressed.");

            // 0 1 2
            // 3 . 4
            // 5 6 7
            for (int m = 0; m < _mipLevels.Length; ++m) {
                ref var mipLvl = ref _mipLevels[m];
                for (int y = 0; y < mipLvl.PixelSize.Y; ++y) {
                    for (int x = 0; x < mipLvl.PixelSize.X; ++x) {
                        var color = mipLvl[x, y];
                        if (color.A == 0) {
                            int sumAlpha = 0;
                            int sumR = 0, sumG = 0, sumB = 0;
                            var n0 = ClipReadMipLvl(ref mipLvl, x - 1, y - 1); // 0
                            sumAlpha += n0.A;
                            sumR += n0.R * n0.A;
                            sumG += n0.G * n0.A;
                            sumB += n0.B * n0.A;
                            var n1 = ClipReadMipLvl(ref mipLvl, x, y - 1); // 1
                            sumAlpha += n1.A;
                            sumR += n1.R * n1.A;
                            sumG += n1.G * n1.A;
                            sumB += n1.B * n1.A;
                            var n2 = ClipReadMipLvl(ref mipLvl, x + 1, y - 1); // 2
                            sumAlpha += n2.A;
                            sumR += n2.R * n2.A;
                            sumG += n2.G * n2.A;
                            sumB += n2.B * n2.A;
                            var n3 = ClipReadMipLvl(ref mipLvl, x - 1, y); // 3
                            sumAlpha += n3.A;
                            sumR += n3.R * n3.A;
                            sumG += n3.G * n3.A;
                            sumB += n3.B * n3.A;
                            var n4 = ClipReadMipLvl(ref mipLvl, x + 1, y); // 4
                            sumAlpha += n4.A;
                            sumR += n4.R * n4.A;
                            sumG += n4.G * n4.A;
                            sumB += n4.B * n4.A;
                            var n5 = ClipReadMipLvl(ref mipLvl, x - 1, y + 1); // 5
                            sumAlpha += n5.A;
                            sumR += n5.R * n5.A;
                            sumG += n5.G * n5.A;
                            sumB += n5.B * n5.A;
                            var n6 = ClipReadMipLvl(ref mipLvl, x, y + 1); // 6
                            sumAlpha += n6.A;
                            sumR += n6.R * n6.A;
                            sumG += n6.G * n6.A;
                            sumB += n6.B * n6.A;
                            var n7 = ClipReadMipLvl(ref mipLvl, x + 1, y + 1); // 7
                            sumAlpha += n7.A;
                            sumR += n7.R * n7.A;
                            sumG += n7.G * n7.A;
                            sumB += n7.B * n7.A;
                            if (sumAlpha > 0) {
                                sumR /= sumAlpha;
                                sumG /= sumAlpha;
                                sumB /= sumAlpha;
                            }
                            color.A = 0;
                            color.R = (byte)sumR;
                            color.G = (byte)sumG;
                            color.B = (byte)sumB;
                            mipLvl[x, y] = color;
                        }
                    }
                }
            }
        }
        /// <summary>Creates mipmap levels for this texture data. Height and width must be a power of two, and must be a multiple of four if the TextureData is to be compressed.</summary>
        /// <param name="totalLevels">Total number of mipmap levels this TextureData should contain.</param>
        /// <param name="weightByAlpha">Determines whether the resampling of each mipmap level should weight the average by the alpha channel.</param>
        public void CreateMipmaps(int totalLevels = 0, bool weightByAlpha = true) {
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (totalLevels < 0) 
                throw new ArgumentOutOfRangeException(nameof(totalLevels));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot create mipmaps for a texture that is already compressed.");
            int maxMipmaps = CalculateMaxMipmapLevels(PixelSize);
            if (totalLevels > maxMipmaps)
                throw new ArgumentOutOfRangeException(nameof(totalLevels));
            if (totalLevels == 0)
                totalLevels = maxMipmaps;

            if (totalLevels > _mipLevels.Length) {
                var newMipLevels = new MipLevel[totalLevels];
                Array.Copy(_mipLevels, newMipLevels, _mipLevels.Length);
                for (int i = _mipLevels.Length; i < newMipLevels.Length; ++i) {
                    ref var mipLvl = ref newMipLevels[i];
                    mipLvl.PixelSize = CalculateMipmapLevelSize(PixelSize, i);
                    CalculateMipmapLevelStorageMetrics(mipLvl.PixelSize, Format, out mipLvl.ByteSize, out mipLvl.ByteStride);
                    MemoryTools.AllocAligned(mipLvl.ByteSize, 16, out mipLvl.Data, out mipLvl.Dealloc);
                }
                _mipLevels = newMipLevels;
            } else if (totalLevels < _mipLevels.Length) {
                var newMipLevels = new MipLevel[totalLevels];
                Array.Copy(_mipLevels, newMipLevels, newMipLevels.Length);
                for (int i = newMipLevels.Length; i < _mipLevels.Length; ++i)
                    MemoryTools.DeallocAligned(_mipLevels[i].Dealloc);
                _mipLevels = newMipLevels;
            }
            // Now resample each level.
            for (int l = 1; l < _mipLevels.Length; ++l)
                ResampleMipLevel(ref _mipLevels[l - 1], ref _mipLevels[l], weightByAlpha);
        }
        /// <summary>Compresses data into BCx blocks. Texture must have width and height that are multiples of four.</summary>
        public unsafe void Compress(Compression compression) {
            if (_mipLevels == null)
                throw new ObjectDisposedException(nameof(TextureData));
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot compress a texture that is already compressed.");
            switch (compression.Format) {
                case CompressionFormat.None:
                    return;
                case CompressionFormat.NoAlpha:
                case CompressionFormat.AlphaCutout:
                    Format = TextureFormat.BC1;
                    break;
                case CompressionFormat.FullAlpha:
                    Format = TextureFormat.BC3;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (PixelSize.X % 4 != 0 || PixelSize.Y % 4 != 0)
                throw new InvalidOperationException("Cannot compress a texture whose width or height is not a multiple of 4.");

            using (var compressor = new Compressor()) {
                compressor.Input.GenerateMipmaps = false;
                compressor.Output.OutputHeader = false;
                compressor.Compression.Format = TexFmt(compression.Format);
                compressor.Compression.Quality = TexQual(compression.Quality);
                for (int i = 0; i < _mipLevels.Length; ++i) {
                    ref var mipLvl = ref _mipLevels[i];
                    compressor.Input.SetTextureLayout(TeximpNet.Compression.TextureType.Texture2D, mipLvl.PixelSize.X, mipLvl.PixelSize.Y, 1, 1);
                    compressor.Input.SetMipmapData(mipLvl.Data, true, new ImageInfo(mipLvl.PixelSize.X, mipLvl.PixelSize.Y, 1, 0, 0, mipLvl.ByteStride, mipLvl.ByteSize));
                    CompressedImageData data;
                    using (var list = TempList<CompressedImageData>.Alloc()) {
                        compressor.Process(list);
                        Debug.Assert(list.Count == 1);
                        data = list[0];
                    }
                    if (data.SizeInBytes != mipLvl.ByteSize) {
                        MemoryTools.DeallocAligned(mipLvl.Dealloc);
                        MemoryTools.AllocAligned(data.SizeInBytes, 16, out mipLvl.Data, out mipLvl.Dealloc);
                        mipLvl.ByteSize = data.SizeInBytes;
                    }
                    Unsafe.CopyBlock((void*)mipLvl.Data, (void*)data.DataPtr, (uint)data.SizeInBytes);
                    mipLvl.ByteStride = (mipLvl.PixelSize.X + 3) / 4 * (Format == TextureFormat.BC1 ? 8 : 16);

                    data.Dispose();
                }
            }
        }
        /// <summary>Returns the maximum number of mipmap levels that contain at least one pixel.</summary>
        public static int CalculateMaxMipmapLevels(IntVector2D pixelSize) {
            if (pixelSize.X <= 0 || pixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelSize));
            return Mathx.Max((int)Mathx.Log2((float)pixelSize.X) + 1, (int)Mathx.Log2((float)pixelSize.Y) + 1);
        }
        /// <summary>Returns the pixel size of the specified mipmap level given level 0's pixel size.</summary>
        public static IntVector2D CalculateMipmapLevelSize(IntVector2D level0PixelSize, int mipLevel) {
            if (level0PixelSize.X <= 0 || level0PixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException(nameof(level0PixelSize));
            if (mipLevel < 0 || mipLevel >= CalculateMaxMipmapLevels(level0PixelSize))
                throw new ArgumentOutOfRangeException(nameof(mipLevel));
            return new IntVector2D(Mathx.Max(1, level0PixelSize.X / (int)Mathx.Pow(2, mipLevel)),
                                   Mathx.Max(1, level0PixelSize.Y / (int)Mathx.Pow(2, mipLevel)));
        }
        /// <summary>Returns the storage size (in bytes) and stride (number of bytes betwen two rows) for the specified mipmap level.</summary>
        /// <param name="pixelSize">Pixel size of the specific mipmap level.</param>
        public static void CalculateMipmapLevelStorageMetrics(IntVector2D pixelSize, TextureFormat format, out int byteSize, out int byteStride) {
            if (pixelSize.X <= 0 || pixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelSize));
            if (!Enum.IsDefined(typeof(TextureFormat), format))
                throw new InvalidEnumArgumentException(nameof(format), (int)format, typeof(TextureFormat));
            switch (format) {
                case TextureFormat.B8G8R8A8:
                    byteStride = checked(pixelSize.X * 4);
                    byteSize = checked(pixelSize.Y * byteStride);
                    break;
                case TextureFormat.BC1:
                    byteStride = checked(((long)pixelSize.X + 3) / 4 * 8 > int.MaxValue ? throw new OverflowException() : (int)(((long)pixelSize.X + 3) / 4 * 8));
                    byteSize = checked((int)(((long)pixelSize.Y + 3) / 4 * byteStride));
                    break;
                case TextureFormat.BC3:
                    byteStride = checked(((long)pixelSize.X + 3) / 4 * 16 > int.MaxValue ? throw new OverflowException() : (int)(((long)pixelSize.X + 3) / 4 * 16));
                    byteSize = checked((int)(((long)pixelSize.Y + 3) / 4 * byteStride));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }
        /// <summary>Copies pixel data from one rectangle to another.</summary>
        public static unsafe void CopyRect(IntPtr fromPtr, int fromStride, IntRect fromRect, IntPtr toPtr, int toStride, IntVector2D toLoc) {
            if (fromStride == toStride && fromRect.X == 0 && fromRect.Width * sizeof(IntColor) == fromStride) {
                IntPtr source = fromPtr + fromRect.Y * fromStride;
                IntPtr dest = toPtr + toLoc.Y * toStride;
                uint cbSize = (uint)(fromStride * fromRect.Height);
                Unsafe.CopyBlock((void*)dest, (void*)source, cbSize); // memcpy(..., ..., size)
            } else {
                IntPtr source = fromPtr + fromRect.Y * fromStride + fromRect.X * sizeof(IntColor);
                IntPtr dest = toPtr + toLoc.Y * toStride + toLoc.X * sizeof(IntColor);
                uint cbSize = (uint)(fromRect.Width * sizeof(IntColor));
                for (int y = 0; y < fromRect.Height; ++y) {
                    Unsafe.CopyBlock((void*)dest, (void*)source, cbSize); // memcpy(..., ..., size)
                    source += fromStride;
                    dest += toStride;
                }
            }
        }
        // Copies raw pixel data from a FreeImage surface into this TextureData at the specified mipmap level.
        unsafe void CopyFromSurface(Surface surface, int mipLevel) {
            ref var mipLvl = ref _mipLevels[mipLevel];
            Debug.Assert(mipLvl.PixelSize.X == surface.Width && mipLvl.PixelSize.Y == surface.Height);
            Debug.Assert(surface.Pitch >= surface.Width * sizeof(IntColor));
            // Need to flip the rows of the copied data because FreeImage's format is upside-down compared to our scheme where 0,0 is at top-left.
            for (int r = 0; r < mipLvl.PixelSize.Y; ++r) {
                var dst = (void*)(mipLvl.Data + r * mipLvl.ByteStride);
                var src = (void*)(surface.DataPtr + (surface.Height - r - 1) * surface.Pitch);
                Unsafe.CopyBlock(dst, src, (uint)mipLvl.PixelSize.X * 4);
            }
        }
        // Copies raw pixel data from this TextureData at the specified mipmap level to a FreeImage surface.
        unsafe void CopyToSurface(Surface surface, int mipLevel) {
            ref var mipLvl = ref _mipLevels[mipLevel];
            Debug.Assert(mipLvl.PixelSize.X == surface.Width && mipLvl.PixelSize.Y == surface.Height);
            Debug.Assert(surface.Pitch >= surface.Width * sizeof(IntColor));
            // Need to flip the rows of the copied data because FreeImage's format is upside-down compared to our scheme where 0,0 is at top-left.
            for (int r = 0; r < mipLvl.PixelSize.Y; ++r) {
                var dst = (void*)(surface.DataPtr + (surface.Height - r - 1) * surface.Pitch);
                var src = (void*)(mipLvl.Data + r * mipLvl.ByteStride);
                Unsafe.CopyBlock(dst, src, (uint)mipLvl.PixelSize.X * 4);
            }
        }
        // Returns a color from the specified mipmap level. Returns IntColor.Zero if out of bounds (clip).
        static IntColor ClipReadMipLvl(ref MipLevel mipLvl, int x, int y) {
            if (x < 0 || x >= mipLvl.PixelSize.X || y < 0 || y >= mipLvl.PixelSize.Y)
                return IntColor.Zero;
            return mipLvl[x, y];
        }
        // Resamples the contents of the source mipmap level into the smaller destination mipmap level.
        static void ResampleMipLevel(ref MipLevel srcLvl, ref MipLevel dstLvl, bool weightByAlpha) {
            for (int row = 0; row < dstLvl.PixelSize.Y; ++row) {
                for (int col = 0; col < dstLvl.PixelSize.X; ++col) {
                    // Calculate 2x2 pixel kernel.
                    int x0 = col * 2, x1 = Mathx.Min(x0 + 1, srcLvl.PixelSize.X - 1);
                    int y0 = row * 2, y1 = Mathx.Min(y0 + 1, srcLvl.PixelSize.Y - 1);
                    var c00 = srcLvl[x0, y0];
                    var c01 = srcLvl[x0, y1];
                    var c10 = srcLvl[x1, y0];
                    var c11 = srcLvl[x1, y1];
                    // Calculate weighted average of color channels based on alpha.
                    int sumAlpha = c00.A + c01.A + c10.A + c11.A;
                    if (sumAlpha > 0 && weightByAlpha) {
                        int a = sumAlpha / 4;
                        int r = (c00.R * c00.A + c01.R * c01.A + c10.R * c10.A + c11.R * c11.A) / sumAlpha;
                        int g = (c00.G * c00.A + c01.G * c01.A + c10.G * c10.A + c11.G * c11.A) / sumAlpha;
                        int b = (c00.B * c00.A + c01.B * c01.A + c10.B * c10.A + c11.B * c11.A) / sumAlpha;
                        dstLvl[col, row] = new IntColor((byte)r, (byte)g, (byte)b, (byte)a);
                    } else {
                        // Just take the average.
                        int r = (c00.R + c01.R + c10.R + c11.R) / 4;
                        int g = (c00.G + c01.G + c10.G + c11.G) / 4;
                        int b = (c00.B + c01.B + c10.B + c11.B) / 4;
                        dstLvl[col, row] = new IntColor((byte)r, (byte)g, (byte)b, (byte)(sumAlpha / 4));
                    }
                }
            }
        }

        // TeximpNet Compression.CompressionFormat translation methods.
        static TeximpNet.Compression.CompressionFormat TexFmt(CompressionFormat fmt) {
            switch (fmt) {
                case Graphics.CompressionFormat.NoAlpha:
                    return TeximpNet.Compression.CompressionFormat.DXT1;
                case Graphics.CompressionFormat.AlphaCutout:
                    return TeximpNet.Compression.CompressionFormat.DXT1a;
                case Graphics.CompressionFormat.FullAlpha:
                    return TeximpNet.Compression.CompressionFormat.DXT5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        static TeximpNet.Compression.CompressionQuality TexQual(CompressionQuality qual) {
            switch (qual) {
                case Graphics.CompressionQuality.Fast:
                    return TeximpNet.Compression.CompressionQuality.Fastest;
                case Graphics.CompressionQuality.Normal:
                    return TeximpNet.Compression.CompressionQuality.Normal;
                case Graphics.CompressionQuality.Best:
                    return TeximpNet.Compression.CompressionQuality.Production;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
