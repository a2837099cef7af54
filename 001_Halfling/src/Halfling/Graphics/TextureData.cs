using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Halfling.Geometry;
using Halfling.Performance;
using Halfling.Pooling;
using TeximpNet;
using TeximpNet.Compression;

namespace Halfling.Graphics
{
    /// <summary>
    /// Handler of texture data in raw memory pointers.
    /// Provides the generic memory storage, without Halfling's window or gpu-specific types.
    /// </summary>
    public partial class TextureData : IDisposable, ICloneable
    {
        //==========Public members==========//
        public TextureFormat Format
        {
            get
            {
                if (_mipLevels == null)
                    throw new ObjectDisposedException("TextureData");

                return p_format;
            }
            private set
            {
                p_format = value;
            }
        }

        /// <summary>
        /// The pixel size of an individual frame, for all mipmap levels.
        /// </summary>
        public IntVector2D PixelSize
        {
            get
            {
                if (_mipLevels == null)
                    throw new ObjectDisposedException("TextureData");

                return _mipLevels[0].PixelSize;
            }
        }

        /// <summary>
        /// The total number of mipmap levels (including the base level-0).
        /// </summary>
        public int MipLevels => _mipLevels.Length;

        /// <summary>
        /// Gets or sets the color of an individual pixel.
        /// Only valid for uncompressed textures.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If x, y, or mipLevel are out of range.</exception>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public IntColor this[int x, int y, int mipLevel = 0]
        {
            get
            {
                if (_mipLevels == null)
                    throw new ObjectDisposedException("TextureData");
                if (mipLevel < 0 || mipLevel >= MipLevels)
                    throw new ArgumentOutOfRangeException("mipLevel");
                if (Format != TextureFormat.B8G8R8A8)
                    throw new InvalidOperationException("Cannot retrieve pixel color from a compressed TextureData object.");

                ref var mipLvl = ref _mipLevels[mipLevel];
                if (x < 0 || x >= mipLvl.PixelSize.X)
                    throw new ArgumentOutOfRangeException("x");
                if (y < 0 || y >= mipLvl.PixelSize.Y)
                    throw new ArgumentOutOfRangeException("y");

                unsafe
                {
                    var pixel = (IntColor*)(mipLvl.Data + (y * mipLvl.ByteStride));
                    return pixel[x];
                }
            }
            set
            {
                if (_mipLevels == null)
                    throw new ObjectDisposedException("TextureData");
                if (mipLevel < 0 || mipLevel >= MipLevels)
                    throw new ArgumentOutOfRangeException("mipLevel");
                if (Format != TextureFormat.B8G8R8A8)
                    throw new InvalidOperationException("Cannot set pixel color of a compressed TextureData object.");

                ref var mipLvl = ref _mipLevels[mipLevel];
                if (x < 0 || x >= mipLvl.PixelSize.X)
                    throw new ArgumentOutOfRangeException("x");
                if (y < 0 || y >= mipLvl.PixelSize.Y)
                    throw new ArgumentOutOfRangeException("y");

                unsafe
                {
                    var pixel = (IntColor*)(mipLvl.Data + (y * mipLvl.ByteStride));
                    pixel[x] = value;
                }
            }
        }

        /// <summary>
        /// Initializes texture data with uninitialized mipmap levels.
        /// </summary>
        /// <param name="pixelWidth">The pixel width of level-0.</param>
        /// <param name="pixelHeight">The pixel height of level-0.</param>
        /// <param name="mipLevels">
        /// The given number mipmap levels. Use 0 for maximum number 
        /// that would make the pixel-size of the last level greater than or equal to 1px.
        /// </param>
        /// <param name="format">The initial texture data format.</param>
        /// <exception cref="ArgumentOutOfRangeException">If pixelWidth, pixelHeight, or mipLevels are out of range.</exception>
        /// <exception cref="InvalidEnumArgumentException">If format is not a valid TextureFormat.</exception>
        public TextureData(int pixelWidth, int pixelHeight, int mipLevels = 1, TextureFormat format = TextureFormat.B8G8R8A8)
            : this(new IntVector2D(pixelWidth, pixelHeight), mipLevels, format)
        {
        }

        /// <summary>
        /// Initializes texture data with uninitialized mipmap levels.
        /// </summary>
        /// <param name="pixelSize">The pixel size of level-0.</param>
        /// <param name="mipLevels">
        /// The given number mipmap levels. Use 0 for maximum number 
        /// that would make the pixel-size of the last level greater than or equal to 1px.
        /// </param>
        /// <param name="format">The initial texture data format.</param>
        /// <exception cref="ArgumentOutOfRangeException">If pixelWidth, pixelHeight, or mipLevels are out of range.</exception>
        /// <exception cref="InvalidEnumArgumentException">If format is not a valid TextureFormat.</exception>
        public TextureData(IntVector2D pixelSize, int mipLevels = 1, TextureFormat format = TextureFormat.B8G8R8A8)
        {
            if (pixelSize.X <= 0 || pixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException("pixelSize");
            if (mipLevels < 0)
                throw new ArgumentOutOfRangeException("mipLevels");
            if (!Enum.IsDefined(typeof(TextureFormat), format))
                throw new InvalidEnumArgumentException("format", (int)format, typeof(TextureFormat));

            int maxMipLevels = CalculateMaxMipmapLevels(pixelSize);
            if (mipLevels > maxMipLevels)
                throw new ArgumentOutOfRangeException("mipLevels", "mipLevels is greater than the maximum number of mipmap levels for the given pixel size.");
            if (mipLevels == 0)
                mipLevels = maxMipLevels;

            Format = format;
            _mipLevels = new MipLevel[mipLevels];

            for (int i = 0; i < mipLevels; i++)
            {
                ref var mipLvl = ref _mipLevels[i];
                mipLvl.PixelSize = CalculateMipmapLevelSize(pixelSize, i);
                CalculateMipmapLevelStorageMetrics(mipLvl.PixelSize, format, out mipLvl.ByteSize, out mipLvl.ByteStride);
                MemoryTools.AllocAligned(mipLvl.ByteSize, AlignedMemoryPointer.Alignment16, out mipLvl.Data, out mipLvl.Dealloc);
            }
        }

        /// <summary>
        /// Initializes texture data pre-filled with a zero value (transparent black).
        /// </summary>
        /// <param name="pixelSize">The pixel size of level-0.</param>
        /// <param name="mipLevels">
        /// The given number mipmap levels. Use 0 for maximum number 
        /// that would make the pixel-size of the last level greater than or equal to 1px.
        /// </param>
        /// <param name="format">The initial texture data format.</param>
        /// <exception cref="ArgumentOutOfRangeException">If pixelWidth, pixelHeight, or mipLevels are out of range.</exception>
        /// <exception cref="InvalidEnumArgumentException">If format is not a valid TextureFormat.</exception>
        public static TextureData CreateEmpty(IntVector2D pixelSize, int mipLevels = 1, TextureFormat format = TextureFormat.B8G8R8A8)
        {
            var data = new TextureData(pixelSize, mipLevels, format);
            for (int i = 0; i < data._mipLevels.Length; i++)
            {
                unsafe
                {
                    Unsafe.InitBlock(
                        (void*)data._mipLevels[i].Data,
                        0,
                        (uint)data._mipLevels[i].ByteSize);
                }
            }
            return data;
        }

        /// <summary>
        /// Initializes texture data from the given image stream.
        /// This assumes the stream is an uncompressed image file format such as BMP or PNG.
        /// </summary>
        /// <param name="stream">The input stream.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public static unsafe TextureData LoadFrom(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            using (var surface = Surface.LoadFromStream(stream))
            {
                if (surface == null)
                    throw new InvalidOperationException("Error loading FreeImage surface from stream.");

                //Convert to standard 32bpp BGRA
                if (surface.BitsPerPixel != 32)
                {
                    if (surface.ConvertTo(ImageConversion.To32Bits) == false)
                        throw new InvalidOperationException("Could not convert FreeImage surface to 32bpp.");
                }

                var data = new TextureData(
                    new IntVector2D(surface.Width, surface.Height),
                    1);
                data.CopyFromSurface(surface, 0);

                //Flip image vertically, since FreeImage assumes bottom-left corner as origin
                ref var mipLvl = ref data._mipLevels[0];
                for (int y = 0; y < mipLvl.PixelSize.Y; y++)
                {
                    void* dstRow = (void*)(mipLvl.Data + (y * mipLvl.ByteStride));
                    void* srcRow = (void*)(surface.DataPtr + (((surface.Height - y) - 1) * surface.Pitch));
                    Unsafe.CopyBlock(dstRow, srcRow, (uint)(mipLvl.PixelSize.X * sizeof(IntColor)));
                }
                return data;
            }
        }

        /// <summary>
        /// Initializes texture data from the given image stream.
        /// This assumes the stream is an uncompressed image file format such as BMP or PNG.
        /// Immediately post-processes the loaded data.
        /// </summary>
        /// <param name="stream">The input stream.</param>
        /// <param name="postProcessParams">Post processing parameters to immediately apply to this data.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public static TextureData LoadFrom(Stream stream, PostProcessParams postProcessParams)
        {
            var data = LoadFrom(stream);
            data.ApplyPostprocessParams(postProcessParams);
            return data;
        }

        /// <summary>
        /// Initializes texture data from the given image filepath.
        /// This assumes the file is an uncompressed image format such as BMP or PNG.
        /// </summary>
        /// <param name="filepath">The input image filepath.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public static TextureData LoadFrom(string filepath)
        {
            using (var str = File.OpenRead(filepath))
            {
                return LoadFrom(str);
            }
        }

        /// <summary>
        /// Initializes texture data from the given image filepath.
        /// This assumes the file is an uncompressed image format such as BMP or PNG.
        /// Immediately post-processes the loaded data.
        /// </summary>
        /// <param name="filepath">The input image filepath.</param>
        /// <param name="postProcessParams">Post processing parameters to immediately apply to this data.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public static TextureData LoadFrom(string filepath, PostProcessParams postProcessParams)
        {
            TextureData data;
            using (var str = File.OpenRead(filepath))
            {
                data = LoadFrom(str);
            }
            data.ApplyPostprocessParams(postProcessParams);
            return data;
        }

        /// <summary>
        /// Loads raw RGBA32-bit data that was previously saved using <see cref="WriteToRaw"/>.
        /// The raw data is loaded directly into a TextureData buffer.
        /// </summary>
        /// <param name="reader">BinaryReader to load from.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static unsafe TextureData ReadFromRaw(BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            var pixelSize = reader.ReadIntVector2D();
            int mipLevels = reader.ReadUInt16();
            var format = (TextureFormat)reader.ReadByte();
            var data = new TextureData(pixelSize, mipLevels, format);
            for (int i = 0; i < mipLevels; i++)
            {
                ref var mipLvl = ref data._mipLevels[i];
                if ((int)reader.Read((byte*)mipLvl.Data, mipLvl.ByteSize) < mipLvl.ByteSize)
                    throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// Loads raw RGBA32-bit data that was previously saved using <see cref="WriteToRaw"/>.
        /// The raw data is loaded directly into a Texture buffer.
        /// </summary>
        /// <param name="stream">Stream to load from.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static TextureData ReadFromRaw(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                return ReadFromRaw(reader);
            }
        }

        ~TextureData()
        {
            Dispose();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (_mipLevels != null)
            {
                for (int i = 0; i < _mipLevels.Length; i++)
                {
                    MemoryTools.DeallocAligned(_mipLevels[i].Dealloc);
                }
                _mipLevels = null;
                GC.SuppressFinalize(this);
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Makes a pixel-by-pixel copy of this TextureData.
        /// </summary>
        public unsafe TextureData Clone()
        {
            var newData = new TextureData(PixelSize, MipLevels, Format);
            for (int i = 0; i < _mipLevels.Length; i++)
            {
                ref var srcMipLvl = ref _mipLevels[i];
                ref var dstMipLvl = ref newData._mipLevels[i];

                Unsafe.CopyBlock(
                    (void*)dstMipLvl.Data,
                    (void*)srcMipLvl.Data,
                    (uint)srcMipLvl.ByteSize);
            }
            return newData;
        }

        /// <summary>
        /// Gets the data for a given mipmap level.
        /// </summary>
        public void GetMipLevelData(int mipLevel, out IntPtr data, out IntVector2D pixelSize, out int byteSize, out int byteStride)
        {
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (mipLevel < 0 || mipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException("mipLevel");

            var mipLvl = _mipLevels[mipLevel];
            data = mipLvl.Data;
            pixelSize = mipLvl.PixelSize;
            byteSize = mipLvl.ByteSize;
            byteStride = mipLvl.ByteStride;
        }

        /// <summary>
        /// Clears all surfaces and their mipmaps to a single color.
        /// </summary>
        public void Clear(IntColor color)
        {
            for (int i = 0; i < _mipLevels.Length; i++)
            {
                var mipLvlSize = _mipLevels[i].PixelSize;
                for (int y = 0; y < mipLvlSize.Y; y++)
                {
                    for (int x = 0; x < mipLvlSize.X; x++)
                    {
                        _mipLevels[i][x, y] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Copies from this TextureData to another, beginning at the given destination coordinates and level-0.
        /// Lengths are measured from the origin of the given source data.
        /// </summary>
        /// <param name="toData">A second textureData to copy to.</param>
        /// <param name="toLoc">A destination coordinate to start copying to.</param>
        /// <param name="fromMipLevel">The mipmap level to copy from.</param>
        /// <param name="toMipLevel">The mipmap level to copy to.</param>
        /// <exception cref="ArgumentNullException">If toData is null.</exception>
        /// <exception cref="ArgumentException">If the resulting area is outside of the destination texture's bounds.</exception>
        public void CopyTo(TextureData toData, IntVector2D toLoc, int fromMipLevel = 0, int toMipLevel = 0)
        {
            var fromRect = new IntRect(0, 0, _mipLevels[fromMipLevel].PixelSize.X, _mipLevels[fromMipLevel].PixelSize.Y);
            CopyTo(fromRect, toData, toLoc, fromMipLevel, toMipLevel);
        }

        /// <summary>
        /// Copies from this TextureData to another, beginning at the given destination coordinates.
        /// </summary>
        /// <param name="fromRect">A rectangular are in the source data to copy from.</param>
        /// <param name="toData">A second textureData to copy to.</param>
        /// <param name="toLoc">A destination coordinate to start copying to.</param>
        /// <param name="fromMipLevel">The mipmap level to copy from.</param>
        /// <param name="toMipLevel">The mipmap level to copy to.</param>
        /// <exception cref="ArgumentNullException">If toData is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If the resulting rect to copy from is outside of the source texture's bounds.</exception>
        /// <exception cref="ArgumentException">If the resulting area is outside of the destination texture's bounds.</exception>
        public void CopyTo(IntRect fromRect, TextureData toData, IntVector2D toLoc, int fromMipLevel = 0, int toMipLevel = 0)
        {
            if (toData == null)
                throw new ArgumentNullException("toData");
            if (toData.Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot copy data to a compressed TextureData.");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot copy data from a compressed TextureData.");
            if (fromMipLevel < 0 || fromMipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException("fromMipLevel");

            GetMipLevelData(fromMipLevel, out var fromPtr, out var fromMipLvlSize, out var _, out var fromStride);
            if (fromRect.X < 0 || fromRect.Width < 0 || fromRect.Right > fromMipLvlSize.X ||
                fromRect.Y < 0 || fromRect.Height < 0 || fromRect.Bottom > fromMipLvlSize.Y)
            {
                throw new ArgumentException("The from rectangle must be entirely inside the Texture.");
            }

            toData.GetMipLevelData(toMipLevel, out var toPtr, out var toMipLvlSize, out var _, out var toStride);
            if (toLoc.X < 0 || toLoc.X + fromRect.Width > toMipLvlSize.X ||
                toLoc.Y < 0 || toLoc.Y + fromRect.Height > toMipLvlSize.Y)
            {
                throw new ArgumentException("The to rectangle must be entirely inside the texture data.");
            }

            CopyRect(fromPtr, fromStride, fromRect, toPtr, toStride, toLoc);
        }

        /// <summary>
        /// Saves this data to an image in the given stream.
        /// </summary>
        /// <param name="stream">The stream to save the file to.</param>
        /// <param name="fileFormat">The output filetype.</param>
        /// <param name="mipLevel">The mipmap level to copy from. Default is level-0.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidEnumArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public void SaveTo(Stream stream, FileFormat fileFormat, int mipLevel = 0)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (!Enum.IsDefined(typeof(FileFormat), fileFormat))
                throw new InvalidEnumArgumentException("fileFormat", (int)fileFormat, typeof(FileFormat));
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (mipLevel < 0 || mipLevel >= MipLevels)
                throw new ArgumentOutOfRangeException("mipLevel");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot save a compressed texture data to a stream.");

            ImageFormat imgFormat;
            switch (fileFormat)
            {
                case FileFormat.Bmp:
                    imgFormat = ImageFormat.BMP;
                    break;
                case FileFormat.Png:
                    imgFormat = ImageFormat.PNG;
                    break;
                case FileFormat.Jpeg:
                    imgFormat = ImageFormat.JPEG;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("fileFormat", fileFormat, null);
            }

            ref var mipLvl = ref _mipLevels[mipLevel];
            using (var surface = new Surface(ImageType.Bitmap, 32, mipLvl.PixelSize.X, mipLvl.PixelSize.Y))
            {
                CopyToSurface(surface, mipLevel);

                if (imgFormat == ImageFormat.JPEG)
                {
                    surface.ConvertTo(ImageConversion.To24Bits);
                }

                if (surface.SaveToStream(imgFormat, stream) == false)
                    throw new InvalidOperationException("Error saving FreeImage surface to stream.");
            }
        }

        /// <summary>
        /// Saves this data to an image at the given filepath.
        /// </summary>
        /// <param name="filepath">The filepath to save the file to.</param>
        /// <param name="fileFormat">The output filetype.</param>
        /// <param name="mipLevel">The mipmap level to copy from. Default is level-0.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidEnumArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public void SaveTo(string filepath, FileFormat fileFormat, int mipLevel = 0)
        {
            if (filepath == null)
                throw new ArgumentNullException("filepath");

            using (var stream = File.Create(filepath))
            {
                SaveTo(stream, fileFormat, mipLevel);
            }
        }

        /// <summary>
        /// Saves raw uncompressed data to a stream.
        /// This method does not use compression and outputs data that can be directly loaded into textures with <see cref="ReadFromRaw(BinaryReader)"/>.
        /// </summary>
        /// <param name="writer">BinaryWriter to save to.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public unsafe void WriteToRaw(BinaryWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");

            writer.Write(PixelSize);
            writer.Write((ushort)MipLevels);
            writer.Write((byte)Format);
            for (int i = 0; i < _mipLevels.Length; i++)
            {
                ref var mipLvl = ref _mipLevels[i];
                writer.Write((byte*)mipLvl.Data, mipLvl.ByteSize);
            }
        }

        /// <summary>
        /// Saves raw uncompressed data to a stream.
        /// This method does not use compression and outputs data that can be directly loaded into textures with <see cref="ReadFromRaw(Stream)"/>.
        /// </summary>
        /// <param name="stream">Stream to save to.</param>
        /// <exception cref="ArgumentNullException">If stream is null.</exception>
        public void WriteToRaw(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                WriteToRaw(writer);
            }
        }

        /// <summary>
        /// Modifies the size of the level-0 surface.
        /// You cannot modify surfaces that are already compressed or already have mipmaps.
        /// </summary>
        /// <param name="newWidth">The new pixel width.</param>
        /// <param name="newHeight">The new pixel height.</param>
        /// <param name="mode">The type of operation to perform.</param>
        /// <exception cref="ArgumentException">If the new pixel size is not positive in each dimension.</exception>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed or already has more than 1 mipmap level.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If mode is not a defined value.</exception>
        /// <exception cref="AllocationException">If resizing would require more memory, but allocation failed.</exception>
        public void Resize(int newWidth, int newHeight, ResizeMode mode)
        {
            Resize(new IntVector2D(newWidth, newHeight), mode);
        }

        /// <summary>
        /// Modifies the size of the level-0 surface.
        /// You cannot modify surfaces that are already compressed or already have mipmaps.
        /// </summary>
        /// <param name="newSize">The new pixel size.</param>
        /// <param name="mode">The type of operation to perform.</param>
        /// <exception cref="ArgumentException">If the new pixel size is not positive in each dimension.</exception>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed or already has more than 1 mipmap level.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If mode is not a defined value.</exception>
        /// <exception cref="AllocationException">If resizing would require more memory, but allocation failed.</exception>
        public unsafe void Resize(IntVector2D newSize, ResizeMode mode)
        {
            if (newSize.X <= 0 || newSize.Y <= 0)
                throw new ArgumentException("New size must be positive in each dimension.", "newSize");
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot modify a texture that is already compressed.");
            if (MipLevels > 1)
                throw new InvalidOperationException("Cannot resize texture when it already has more than 1 mipmap level.");
            if (newSize == PixelSize)
                return;

            switch (mode)
            {
                case ResizeMode.CanvasOnly:
                    resizeCanvasOnly();
                    break;
                case ResizeMode.Stretch:
                    resizeStretch();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode", mode, null);
            }

            void resizeCanvasOnly()
            {
                ref var mipLvl = ref _mipLevels[0];

                int newByteSize = newSize.X * newSize.Y * sizeof(IntColor);
                MemoryTools.AllocAligned(newByteSize, AlignedMemoryPointer.Alignment16, out var newPtr, out var newDealloc);

                if (newSize.X > mipLvl.PixelSize.X || newSize.Y > mipLvl.PixelSize.Y)
                {
                    //Initialize new pixels to zero
                    Unsafe.InitBlock((void*)newPtr, 0, (uint)newByteSize);
                }

                int newStride = newSize.X * sizeof(IntColor);
                int rowsToCopy = Mathx.Min(mipLvl.PixelSize.Y, newSize.Y);
                for (int row = 0; row < rowsToCopy; row++)
                {
                    var srcRow = newPtr + row * newStride;
                    var dstRow = mipLvl.Data + row * mipLvl.ByteStride;

                    Unsafe.CopyBlock((void*)srcRow, (void*)dstRow, (uint)Mathx.Min(newStride, mipLvl.ByteStride));
                }

                MemoryTools.DeallocAligned(mipLvl.Dealloc);

                mipLvl.Data = newPtr;
                mipLvl.Dealloc = newDealloc;
                mipLvl.PixelSize = newSize;
                mipLvl.ByteSize = newByteSize;
                mipLvl.ByteStride = newStride;
            }
            void resizeStretch()
            {
                ref var mipLvl = ref _mipLevels[0];
                using (var surface = new Surface(mipLvl.PixelSize.X, mipLvl.PixelSize.Y, true))
                {
                    CopyToSurface(surface, 0);
                    MemoryTools.DeallocAligned(mipLvl.Dealloc);

                    bool shrinking = newSize.X <= mipLvl.PixelSize.X && newSize.Y <= mipLvl.PixelSize.Y;
                    int newByteSize;
                    IntPtr newPtr;

                    surface.Resize(newSize.X, newSize.Y, shrinking ? ImageFilter.Lanczos3 : ImageFilter.Bilinear);
                    newByteSize = (newSize.X * newSize.Y) * 4;

                    MemoryTools.AllocAligned(newByteSize, AlignedMemoryPointer.Alignment16, out var newPtr2, out var newDealloc);
                    newPtr = newPtr2;

                    mipLvl.Data = newPtr;
                    mipLvl.Dealloc = newDealloc;
                    mipLvl.PixelSize = newSize;
                    mipLvl.ByteSize = newByteSize;
                    mipLvl.ByteStride = newSize.X * sizeof(IntColor);
                    CopyFromSurface(surface, 0);
                }
            }
        }

        /// <summary>
        /// Makes all mipmap levels' pixel size a power of 2 in width and height.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed.</exception>
        /// <exception cref="AllocationException">If resizing would require more memory, but allocation failed.</exception>
        public void MakePowerOf2()
        {
            var newSize = new IntVector2D(
                Mathx.Pow2Ceiling(PixelSize.X),
                Mathx.Pow2Ceiling(PixelSize.Y));
            Resize(newSize, ResizeMode.CanvasOnly);
        }

        /// <summary>
        /// Makes all mipmap levels' pixel size a multiple of 4 in width and height.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed.</exception>
        /// <exception cref="AllocationException">If resizing would require more memory, but allocation failed.</exception>
        public void MakeMultipleOf4()
        {
            var newSize = new IntVector2D(
                (PixelSize.X + 3) / 4 * 4,
                (PixelSize.Y + 3) / 4 * 4);
            Resize(newSize, ResizeMode.CanvasOnly);
        }

        /// <summary>
        /// Applies post-processing to thie texture data.
        /// This includes: color-keying, multiplying by alpha, making pixel size a multiple of 4,
        /// transparent color fixing, creating mipmaps, and block compression.
        /// </summary>
        /// <param name="p">Postprocess parameters including color-key, alpha multiplication, mipmap mode, and block compression to apply..</param>
        /// <exception cref="ObjectDisposedException">If this TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed.</exception>
        /// <exception cref="AllocationException">If resizing would require more memory, but allocation failed.</exception>
        public void ApplyPostprocessParams(PostProcessParams p)
        {
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot post-process a texture that is already compressed.");

            if (p.ColorKey != default(IntColor))
            {
                ApplyColorKey(p.ColorKey);
            }
            if (p.MultiplyByAlpha)
            {
                MultiplyByAlpha();
            }
            if (p.Compression.Format != CompressionFormat.None)
            {
                MakeMultipleOf4();
            }
            if (p.FixTransparentColors)
            {
                FixTransparentColors();
            }
            if (p.MipLevels != 1)
            {
                CreateMipmaps(p.MipLevels, !p.MultiplyByAlpha);
            }
            if (p.Compression.Format != CompressionFormat.None)
            {
                Compress(p.Compression);
            }
        }

        /// <summary>
        /// Applies a color key to the texture data.
        /// </summary>
        /// <param name="keyColor">The color to replace.</param>
        /// <param name="replaceColor">The color to replace with.</param>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed.</exception>
        public void ApplyColorKey(IntColor keyColor, IntColor replaceColor = default(IntColor))
        {
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot apply a color key a texture that is already compressed.");

            for (int mip = 0; mip < _mipLevels.Length; mip++)
            {
                ref var mipLvl = ref _mipLevels[mip];
                for (int y = 0; y < mipLvl.PixelSize.Y; y++)
                {
                    for (int x = 0; x < mipLvl.PixelSize.X; x++)
                    {
                        var pixel = mipLvl[x, y];
                        if (pixel == keyColor)
                        {
                            mipLvl[x, y] = replaceColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies all RGB components of all mipmap levels by their alpha value.
        /// Commonly used with PremultipliedAlpha blend mode.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed.</exception>
        public void MultiplyByAlpha()
        {
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot multiply-by-alpha a texture that is already compressed.");

            for (int mip = 0; mip < _mipLevels.Length; mip++)
            {
                ref var mipLvl = ref _mipLevels[mip];
                for (int y = 0; y < mipLvl.PixelSize.Y; y++)
                {
                    for (int x = 0; x < mipLvl.PixelSize.X; x++)
                    {
                        var color = mipLvl[x, y];
                        color.R = (byte)((color.R * color.A) / 255);
                        color.G = (byte)((color.G * color.A) / 255);
                        color.B = (byte)((color.B * color.A) / 255);
                        mipLvl[x, y] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Fixes invisible pixels (those having a zero-value alpha channel) by copying 
        /// the average surrounding pixel color.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed.</exception>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public void FixTransparentColors()
        {
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot fix transparent colors for a texture that is already compressed.");

            for (int mip = 0; mip < _mipLevels.Length; mip++)
            {
                ref var mipLvl = ref _mipLevels[mip];
                for (int y = 0; y < mipLvl.PixelSize.Y; y++)
                {
                    for (int x = 0; x < mipLvl.PixelSize.X; x++)
                    {
                        var c = mipLvl[x, y];
                        if (c.A == 0)
                        {
                            int totalAlpha = 0, totalR = 0, totalG = 0, totalB = 0;

                            var pixel = tryGetPixelAt(ref mipLvl, x - 1, y - 1);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;

                            pixel = tryGetPixelAt(ref mipLvl, x, y - 1);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;

                            pixel = tryGetPixelAt(ref mipLvl, x + 1, y - 1);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;


                            pixel = tryGetPixelAt(ref mipLvl, x - 1, y);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;

                            pixel = tryGetPixelAt(ref mipLvl, x + 1, y);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;


                            pixel = tryGetPixelAt(ref mipLvl, x - 1, y + 1);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;

                            pixel = tryGetPixelAt(ref mipLvl, x, y + 1);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;

                            pixel = tryGetPixelAt(ref mipLvl, x + 1, y + 1);
                            totalAlpha += pixel.A;
                            totalR += pixel.R * pixel.A;
                            totalG += pixel.G * pixel.A;
                            totalB += pixel.B * pixel.A;

                            if (totalAlpha > 0)
                            {
                                //We don't know residual alpha, so we know nothing about residual RGB, since it's not premultiplied
                                totalR /= totalAlpha;
                                totalG /= totalAlpha;
                                totalB /= totalAlpha;
                            }

                            mipLvl[x, y] = new IntColor(
                                (byte)totalR,
                                (byte)totalG,
                                (byte)totalB,
                                0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and resizes mipmap levels, either to a specified number or the maximum.
        /// </summary>
        /// <param name="totalLevels">
        /// The number of mipmap levels to create.
        /// Use 0 to create the maximum amount possible.
        /// </param>
        /// <param name="weightByAlpha">
        /// Determine whether pixel colors should be weighted by their alpha values.
        /// This should generally be true for premultiplied-alpha textures, and false for full-alpha textures.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">If the total mipmap levels exceeds the maximum.</exception>
        /// <exception cref="AllocationException">If resizing would require more memory, but allocation failed.</exception>
        public void CreateMipmaps(int totalLevels = 0, bool weightByAlpha = true)
        {
            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (totalLevels < 0)
                throw new ArgumentOutOfRangeException("totalLevels");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot create mipmaps for a texture that is already compressed.");

            int maxMipLevels = CalculateMaxMipmapLevels(PixelSize);
            if (totalLevels > maxMipLevels)
                throw new ArgumentOutOfRangeException("totalLevels");
            if (totalLevels == 0)
                totalLevels = maxMipLevels;

            //Initialize new mipmap levels
            if (totalLevels > _mipLevels.Length)
            {
                var newMipLevels = new MipLevel[totalLevels];
                Array.Copy(_mipLevels, newMipLevels, _mipLevels.Length);

                for (int mip = _mipLevels.Length; mip < newMipLevels.Length; mip++)
                {
                    ref var mipLvl = ref newMipLevels[mip];
                    var mipLvlSize = CalculateMipmapLevelSize(PixelSize, mip);

                    mipLvl.PixelSize = mipLvlSize;
                    CalculateMipmapLevelStorageMetrics(mipLvlSize, Format, out mipLvl.ByteSize, out mipLvl.ByteStride);
                    MemoryTools.AllocAligned(mipLvl.ByteSize, AlignedMemoryPointer.Alignment16, out mipLvl.Data, out mipLvl.Dealloc);
                }

                _mipLevels = newMipLevels;
            }
            else if (totalLevels < _mipLevels.Length)
            {
                //Free old surfaces
                var newMipLevels = new MipLevel[totalLevels];
                Array.Copy(_mipLevels, newMipLevels, newMipLevels.Length);
                for (int mip = newMipLevels.Length; mip < _mipLevels.Length; mip++)
                {
                    MemoryTools.DeallocAligned(_mipLevels[mip].Dealloc);
                }

                _mipLevels = newMipLevels;
            }

            //Fill mipmap levels
            for (int dst = 1; dst < _mipLevels.Length; dst++)
            {
                int src = dst - 1;
                createMipLevel(ref _mipLevels[src], ref _mipLevels[dst], weightByAlpha);
            }

            void createMipLevel(ref MipLevel srcLvl, ref MipLevel dstLvl, bool weightByColor)
            {
                for (int y = 0; y < dstLvl.PixelSize.Y; y++)
                {
                    for (int x = 0; x < dstLvl.PixelSize.X; x++)
                    {
                        //Get the four pixels starting at (2x, 2y) within the source
                        int pixelIndex1X = x * 2;
                        int pixelIndex2X = Mathx.Min(pixelIndex1X + 1, srcLvl.PixelSize.X - 1);
                        int pixelIndex1Y = y * 2;
                        int pixelIndex2Y = Mathx.Min(pixelIndex1Y + 1, srcLvl.PixelSize.Y - 1);

                        var p1 = srcLvl[pixelIndex1X, pixelIndex1Y];
                        var p2 = srcLvl[pixelIndex1X, pixelIndex2Y];
                        var p3 = srcLvl[pixelIndex2X, pixelIndex1Y];
                        var p4 = srcLvl[pixelIndex2X, pixelIndex2Y];

                        //We haven't yet performed gamma correction on the data
                        int resAlpha = (p1.A + p2.A + p3.A + p4.A);
                        if (resAlpha > 0 && weightByColor)
                        {
                            int resultAlpha = resAlpha / 4;
                            int resultR = (p1.R * p1.A + p2.R * p2.A + p3.R * p3.A + p4.R * p4.A) / resAlpha;
                            int resultG = (p1.G * p1.A + p2.G * p2.A + p3.G * p3.A + p4.G * p4.A) / resAlpha;
                            int resultB = (p1.B * p1.A + p2.B * p2.A + p3.B * p3.A + p4.B * p4.A) / resAlpha;

                            dstLvl[x, y] = new IntColor(
                                (byte)resultR,
                                (byte)resultG,
                                (byte)resultB,
                                (byte)resultAlpha);
                        }
                        else
                        {
                            int resultR = (p1.R + p2.R + p3.R + p4.R) / 4;
                            int resultG = (p1.G + p2.G + p3.G + p4.G) / 4;
                            int resultB = (p1.B + p2.B + p3.B + p4.B) / 4;
                            dstLvl[x, y] = new IntColor(
                                (byte)resultR,
                                (byte)resultG,
                                (byte)resultB,
                                (byte)(resAlpha / 4));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs block compression on all mipmap levels.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the TextureData is disposed.</exception>
        /// <exception cref="InvalidOperationException">If this texture data is already compressed.</exception>
        /// <exception cref="AllocationException">If resizing would require more memory, but allocation failed.</exception>
        public unsafe void Compress(Compression compression)
        {
            global::TeximpNet.Compression.CompressionFormat _getCompressionFormat()
            {
                switch (compression.Format)
                {
                    case CompressionFormat.NoAlpha:
                        return global::TeximpNet.Compression.CompressionFormat.DXT1;
                    case CompressionFormat.AlphaCutout:
                        return global::TeximpNet.Compression.CompressionFormat.DXT1a;
                    case CompressionFormat.FullAlpha:
                        return global::TeximpNet.Compression.CompressionFormat.DXT5;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            global::TeximpNet.Compression.CompressionQuality _getCompressionQuality()
            {
                switch (compression.Quality)
                {
                    case CompressionQuality.Fast:
                        return global::TeximpNet.Compression.CompressionQuality.Fastest;
                    case CompressionQuality.Normal:
                        return global::TeximpNet.Compression.CompressionQuality.Normal;
                    case CompressionQuality.Best:
                        return global::TeximpNet.Compression.CompressionQuality.Production;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            if (_mipLevels == null)
                throw new ObjectDisposedException("TextureData");
            if (Format != TextureFormat.B8G8R8A8)
                throw new InvalidOperationException("Cannot compress a texture that is already compressed.");

            switch (compression.Format)
            {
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

            using (var compressor = new Compressor())
            {
                compressor.Input.GenerateMipmaps = false;
                compressor.Output.OutputHeader = false;
                compressor.Compression.Format = _getCompressionFormat();
                compressor.Compression.Quality = _getCompressionQuality();

                for (int mip = 0; mip < _mipLevels.Length; mip++)
                {
                    ref var mipLvl = ref _mipLevels[mip];

                    compressor.Input.SetTextureLayout(global::TeximpNet.Compression.TextureType.Texture2D, mipLvl.PixelSize.X, mipLvl.PixelSize.Y, 1, 1);
                    compressor.Input.SetMipmapData(mipLvl.Data, true, new ImageInfo(mipLvl.PixelSize.X, mipLvl.PixelSize.Y, 1, 0, 0, mipLvl.ByteStride, mipLvl.ByteSize));

                    CompressedImageData compData;
                    using (var compressedMips = TempList<CompressedImageData>.Alloc())
                    {
                        compressor.Process(compressedMips);
                        compData = compressedMips[0];
                    }

                    if (compData.SizeInBytes != mipLvl.ByteSize)
                    {
                        MemoryTools.DeallocAligned(mipLvl.Dealloc);

                        MemoryTools.AllocAligned(compData.SizeInBytes, AlignedMemoryPointer.Alignment16, out mipLvl.Data, out mipLvl.Dealloc);
                        mipLvl.ByteSize = compData.SizeInBytes;
                    }
                    Unsafe.CopyBlock(
                        (void*)mipLvl.Data,
                        (void*)compData.DataPtr,
                        (uint)compData.SizeInBytes);

                    mipLvl.ByteStride = (((mipLvl.PixelSize.X + 3) / 4)) * (Format == TextureFormat.BC1 ? 8 : 16);
                    compData.Dispose();
                }
            }
        }

        /// <summary>
        /// Calculates the maximum possible number of mipmap levels, given level 0 pixel width and height.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If pixelSize contains 0 or negative values in either dimension.</exception>
        public static int CalculateMaxMipmapLevels(IntVector2D pixelSize)
        {
            if (pixelSize.X <= 0 || pixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException("pixelSize");
            return Mathx.Max((int)Mathx.Log2(pixelSize.X) + 1, (int)Mathx.Log2(pixelSize.Y) + 1);
        }

        /// <summary>
        /// Calculates a mipmap level's pixel size, given level 0 pixel width and height.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If level0PixelSize contains 0 or negative values in either dimension.
        /// If mipLevel is less than 0 or greater than or certain to exceed <see cref="CalculateMaxMipmapLevels"/>.
        /// </exception>
        public static IntVector2D CalculateMipmapLevelSize(IntVector2D level0PixelSize, int mipLevel)
        {
            if (level0PixelSize.X <= 0 || level0PixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException("level0PixelSize");
            if (mipLevel < 0 || mipLevel >= CalculateMaxMipmapLevels(level0PixelSize))
                throw new ArgumentOutOfRangeException("mipLevel");
            return new IntVector2D(
                Mathx.Max(1, level0PixelSize.X / (int)Mathx.Pow(2, mipLevel)),
                Mathx.Max(1, level0PixelSize.Y / (int)Mathx.Pow(2, mipLevel)));
        }

        /// <summary>
        /// Calculates the in-memory byte size and byte stride given a pixel size and texture format.
        /// </summary>
        /// <param name="pixelSize">The pixel size of the mipmap level.</param>
        /// <param name="format">The texture storage format of the mipmap level.</param>
        /// <param name="byteSize">Return the total byte storage of the mipmap level.</param>
        /// <param name="byteStride">Returns the indexable byte stride of what would be one scanline (row of pixels).</param>
        /// <exception cref="ArgumentOutOfRangeException">If pixelSize contains 0 or negative values in either dimension.</exception>
        /// <exception cref="InvalidEnumArgumentException">If format is not a valid texture format.</exception>
        public static void CalculateMipmapLevelStorageMetrics(IntVector2D pixelSize, TextureFormat format, out int byteSize, out int byteStride)
        {
            if (pixelSize.X <= 0 || pixelSize.Y <= 0)
                throw new ArgumentOutOfRangeException("pixelSize");
            if (!Enum.IsDefined(typeof(TextureFormat), format))
                throw new InvalidEnumArgumentException("format", (int)format, typeof(TextureFormat));

            switch (format)
            {
                case TextureFormat.B8G8R8A8:
                    byteStride = pixelSize.X * 4;
                    byteSize = pixelSize.Y * byteStride;
                    break;
                case TextureFormat.BC1:
                    byteStride = (((pixelSize.X + 3) / 4)) * 8;
                    byteSize = (((pixelSize.Y + 3) / 4)) * byteStride;
                    break;
                case TextureFormat.BC3:
                    byteStride = (((pixelSize.X + 3) / 4)) * 16;
                    byteSize = (((pixelSize.Y + 3) / 4)) * byteStride;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("format", format, null);
            }
        }

        /// <summary>
        /// Performs a straight memory copy of a region of pixels.
        /// This method is suitable for input/output from pool objects.
        /// </summary>
        /// <param name="fromPtr">The total data to copy from.</param>
        /// <param name="fromStride">The length of each indexable row in the source data.</param>
        /// <param name="fromRect">The rectangle to copy from.</param>
        /// <param name="toPtr">The total data to copy to.</param>
        /// <param name="toStride">The length of each indexable row in the destination data.</param>
        /// <param name="toLoc">The number pixel coordinates, which to start copying to.</param>
        /// <exception cref="ArgumentException">If fromRect is outside of the from-source bounds.</exception>
        public static unsafe void CopyRect(IntPtr fromPtr, int fromStride, IntRect fromRect, IntPtr toPtr, int toStride, IntVector2D toLoc)
        {
            if (fromStride == toStride && fromRect.X == 0 && fromRect.Width * sizeof(IntColor) == fromStride)
            {
                var src = fromPtr + (fromRect.Y * fromStride);
                var dst = toPtr + (toLoc.Y * toStride);
                uint numBytes = (uint)(fromStride * fromRect.Height);

                Unsafe.CopyBlock((void*)dst, (void*)src, numBytes);
                return;
            }

            var srcRow = (byte*)(fromPtr + fromRect.Y * fromStride + fromRect.X * sizeof(IntColor));
            var dstRow = (byte*)(toPtr + toLoc.Y * toStride + toLoc.X * sizeof(IntColor));
            uint bytesToWrite = (uint)(fromRect.Width * sizeof(IntColor));

            for (int row = 0; row < fromRect.Height; row++)
            {
                Unsafe.CopyBlock(dstRow, srcRow, bytesToWrite);
                srcRow += fromStride;
                dstRow += toStride;
            }
        }

        private unsafe void CopyFromSurface(Surface surface, int mipLevel)
        {
            ref var mipLvl = ref _mipLevels[mipLevel];
            for (int y = 0; y < mipLvl.PixelSize.Y; y++)
            {
                var dstRow = (byte*)(mipLvl.Data + y * mipLvl.ByteStride);
                var srcRow = (byte*)(surface.DataPtr + (((surface.Height - y) - 1) * surface.Pitch));
                Unsafe.CopyBlock(dstRow, srcRow, (uint)(mipLvl.PixelSize.X * sizeof(IntColor)));
            }
        }

        private unsafe void CopyToSurface(Surface surface, int mipLevel)
        {
            ref var mipLvl = ref _mipLevels[mipLevel];
            for (int y = 0; y < mipLvl.PixelSize.Y; y++)
            {
                var dstRow = (byte*)(surface.DataPtr + (((surface.Height - y) - 1) * surface.Pitch));
                var srcRow = (byte*)(mipLvl.Data + y * mipLvl.ByteStride);
                Unsafe.CopyBlock(dstRow, srcRow, (uint)(mipLvl.PixelSize.X * sizeof(IntColor)));
            }
        }

        private static IntColor tryGetPixelAt(ref MipLevel mipLvl, int x, int y)
        {
            return (x < 0 || x >= mipLvl.PixelSize.X || y < 0 || y >= mipLvl.PixelSize.Y) ?
                IntColor.Zero :
                mipLvl[x, y];
        }
    }
}
