using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Performance
{
    /// <summary>
    /// Represents a 2D grid of values of data, which are stored inRAM as
    /// a one dimensional array of column-major ordered memory. The grid should consist
    /// of core .NET values that are not references.
    /// </summary>
    /// <typeparam name="T">The core value that is contained in the array.</typeparam>
    public unsafe partial class UnmanagedFast2DArray<T> : IDisposable, IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
        where T : unmanaged
    {
        #region Properties

        /// <summary>
        /// Gets the width of this grid.
        /// </summary>
        public int Width
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _width; }
        }

        /// <summary>
        /// Gets the height of this grid.
        /// </summary>
        public int Height
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _height; }
        }

        /// <summary>
        /// Gets or sets a value at the specified 2D coordinates.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>The modifiable value.</returns>
        public ref T this[IntVector2D cell]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ref this[cell.X, cell.Y]; }
        }

        /// <summary>
        /// Gets the internal streaking array of the data.
        /// </summary>
        public T* InternalArray
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _array; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new Fast2DArray with the specified width and height.
        /// </summary>
        /// <param name="width">The width of the array.</param>
        /// <param name="height">The height of the array.</param>
        public UnmanagedFast2DArray(int width, int height)
        {
            if (width < 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height < 0) throw new ArgumentOutOfRangeException(nameof(height));

            this._width = width;
            this._height = height;
            int lenBytes = checked(width * height * sizeof(T));
            this._array = (T*)Marshal.AllocHGlobal(lenBytes);
        }

        /// <summary>
        /// Makes a new Fast2DArray from the specified array.
        /// </summary>
        /// <param name="copyFrom">The array to make the Fast2DArray from.</param>
        /// <param name="swapMajorOrder">True to read the array column-major ordered. False uses row-major ordered instead.</param>
        public UnmanagedFast2DArray(T[,] copyFrom, bool swapMajorOrder)
        {
            if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

            if (swapMajorOrder)
            {
                this._width = copyFrom.GetLength(0);
                this._height = copyFrom.GetLength(1);

                int lenBytes = checked(this._width * this._height * sizeof(T));
                this._array = (T*)Marshal.AllocHGlobal(lenBytes);

                for(int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                        this[x, y] = copyFrom[x, y];
                }
            }
            else
            {
                this._width = copyFrom.GetLength(1);
                this._height = copyFrom.GetLength(0);

                int lenBytes = checked(this._width * this._height * sizeof(T));
                this._array = (T*)Marshal.AllocHGlobal(lenBytes);

                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                        this[x, y] = copyFrom[y, x];
                }
            }
        }

        /// <summary>
        /// Makes a new Fast2DArray from the specified UnmanagedFast2DArray.
        /// </summary>
        /// <param name="copyFrom">The Unmanaged2DFast array to copy data from.</param>
        public UnmanagedFast2DArray(UnmanagedFast2DArray<T> copyFrom)
        {
            if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

            this._width = copyFrom._width;
            this._height = copyFrom._height;
            int lenBytes = checked(this._width * this._height * sizeof(T));

            this._array = (T*)Marshal.AllocHGlobal(lenBytes);
            Unsafe.CopyBlock(this._array, copyFrom._array, (uint)lenBytes);
        }

        /// <summary>
        /// Deserializing constructor.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="pt">The progress tracker.</param>
        [GenericConstructor]
        protected UnmanagedFast2DArray(GenericSerialReader reader, ProgressTracker pt)
            : this(reader.Read<T[,]>(ReadFlags.None, pt), false)
        {

        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~UnmanagedFast2DArray()
        {
            Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears this grid of values by setting all values to a zero value.
        /// </summary>
        public void Clear()
        {
            int lenBytes = _width * _height * sizeof(T);
            Unsafe.InitBlock(_array, 0, (uint)lenBytes);
        }

        /// <summary>
        /// Gets a C# enumerator for the specified array.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    yield return this[x, y];
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the contents of the specified Fast 2D Array and stores it in this
        /// Fast2DArray. The width and height must match this instance.
        /// </summary>
        /// <param name="sourceArray">The array to copy.</param>
        public void CopyFrom(UnmanagedFast2DArray<T> sourceArray)
        {
            if (sourceArray == null) throw new ArgumentNullException(nameof(sourceArray));
            if (sourceArray._width != this._width || sourceArray._height != this._height)
                throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

            int lenBytes = _width * _height * sizeof(T);
            Unsafe.CopyBlock(_array, sourceArray._array, (uint)lenBytes);
        }

        /// <summary>
        /// Copies a RECTANGULAR region of memory from the source to the destination.
        /// </summary>
        /// <param name="sourceArray">The source array to copy from.</param>
        /// <param name="sourceX">The source upper-left coordinate.</param>
        /// <param name="sourceY">The source upper-left coordinate.</param>
        /// <param name="destX">The destination upper-left coordinate.</param>
        /// <param name="destY">The destination upper-left coordinate.</param>
        /// <param name="width">The width to copy.</param>
        /// <param name="height">The height to copy.</param>
        public void CopyFrom(UnmanagedFast2DArray<T> sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height)
        {
            if (sourceArray == null) throw new ArgumentNullException(nameof(sourceArray));

            if (sourceX == 0 && sourceY == 0 && destX == 0 && destY == 0 && width == this._width && width == sourceArray._width
                && height == this._height && height == sourceArray._height)
            {
                int lenBytes = width * height * sizeof(T);
                Unsafe.CopyBlock(_array, sourceArray._array, (uint)lenBytes);
            }
            else
            {
                //Bounds checking to make sure we are reading arrays in bounds.
                if (destX < 0 || destY < 0 || destX + width > this._width || destY + height > this._height)
                    throw new ArgumentException("Dest coordinates are out of bounds.");

                if (sourceX < 0 || sourceY < 0 || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height)
                    throw new ArgumentException("Source coordinates are out of bounds.");

                for (int y = 0; y < height; y++)
                {
                    int sourceOffset = (sourceY + y) * sourceArray._width + sourceX;
                    int destOffset = (destY + y) * this._width + destX;
                    int lenBytes = width * sizeof(T);
                    Unsafe.CopyBlock(_array + destOffset, sourceArray._array + sourceOffset, (uint)lenBytes);
                }
            }
        }

        /// <summary>
        /// Copies the contents of the specified array and stores it in this
        /// Fast2DArray. The width and height must match this instance.
        /// </summary>
        /// <param name="sourceArray">The array to copy.</param>
        /// <param name="swapMajorOrder">True to read the array column-major ordered. False uses row-major ordered instead.</param>
        public void CopyFrom(T[,] sourceArray, bool swapMajorOrder)
        {
            if (sourceArray == null) throw new ArgumentNullException(nameof(sourceArray));

            if (swapMajorOrder)
            {
                int width = sourceArray.GetLength(0);
                int height = sourceArray.GetLength(1);

                if (width != this._width || height != this._height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                        this[x, y] = sourceArray[x, y];
                }
            }
            else
            {
                int width = sourceArray.GetLength(1);
                int height = sourceArray.GetLength(0);

                if (width != this._width || height != this._height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                        this[x, y] = sourceArray[y, x];
                }
            }
        }

        /// <summary>
        /// Copies the contents of the specified array over a rectangular region.
        /// </summary>
        /// <param name="sourceArray">The source array.</param>
        /// <param name="sourceX">The upper-left source X.</param>
        /// <param name="sourceY">The upper-left source Y.</param>
        /// <param name="destX">The upper-dest source X.</param>
        /// <param name="destY">The upper-dest source Y.</param>
        /// <param name="width">The width to copy.</param>
        /// <param name="height">The height to copy.</param>
        /// <param name="swapMajorOrder">True to read the array column-major ordered. False uses row-major ordered instead.</param>
        public void CopyFrom(T[,] sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (sourceArray == null) throw new ArgumentNullException(nameof(sourceArray));

            //Bounds checking to make sure we are reading arrays in bounds.
            if (destX < 0 || destY < 0 || destX + width > this._width || destY + height > this._height)
                throw new ArgumentException("Dest coordinates are out of bounds.");

            if (swapMajorOrder)
            {
                int sourceWidth = sourceArray.GetLength(0);
                int sourceHeight = sourceArray.GetLength(1);

                if (sourceX < 0 || sourceY < 0 || sourceX + width > sourceWidth || sourceY + height > sourceHeight)
                    throw new ArgumentException("Source coordinates are out of bounds.");

                for (int dy = 0; dy < height; dy++)
                {
                    int y = dy + sourceY;
                    int dy2 = dy + destY;

                    for (int dx = 0; dx < width; dx++)
                    {
                        int x = dx + sourceX;
                        int dx2 = dx + destX;
                        this[dx2, dy2] = sourceArray[x, y];
                    }
                }
            }
            else
            {
                int sourceWidth = sourceArray.GetLength(1);
                int sourceHeight = sourceArray.GetLength(0);

                if (sourceX < 0 || sourceY < 0 || sourceX + width > sourceWidth || sourceY + height > sourceHeight)
                    throw new ArgumentException("Source coordinates are out of bounds.");

                for (int dy = 0; dy < height; dy++)
                {
                    int y = dy + sourceY;
                    int dy2 = dy + destY;

                    for (int dx = 0; dx < width; dx++)
                    {
                        int x = dx + sourceX;
                        int dx2 = dx + destX;
                        this[dx2, dy2] = sourceArray[y, x];
                    }
                }
            }
        }

        /// <summary>
        /// Copies the contents of this Fast2DArray over the specified array. The width
        /// and height of the Fast2DArray and specified array must match.
        /// </summary>
        /// <param name="destArray">The 2D .NET array to copy the contents of this array to</param>
        /// <param name="swapMajorOrder">True to swap the major ordering of this array. False to keep it the same.</param>
        public void CopyTo(T[,] destArray, bool swapMajorOrder)
        {
            if (destArray == null) throw new ArgumentNullException(nameof(destArray));

            if (swapMajorOrder)
            {
                int width = destArray.GetLength(0);
                int height = destArray.GetLength(1);

                if (this._width != width || this._height != height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                        destArray[x, y] = this[x, y];
                }
            }
            else
            {
                int width = destArray.GetLength(1);
                int height = destArray.GetLength(0);

                if (this._width != width || this._height != height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                        destArray[y, x] = this[x, y];
                }
            }
        }

        /// <summary>
        /// Copies a rectangular region of this array to a standard .NET array.
        /// </summary>
        public void CopyTo(T[,] destArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (destArray == null) throw new ArgumentNullException(nameof(destArray));

            if (sourceX < 0 || sourceY < 0 || sourceX + width > this._width || sourceY + height > this._height)
                throw new ArgumentException("Source coordinates are out of bounds.");

            if (swapMajorOrder)
            {
                int destWidth = destArray.GetLength(0);
                int destHeight = destArray.GetLength(1);

                if (destX < 0 || destY < 0 || destX + width > destWidth || destY + height > destHeight)
                    throw new ArgumentException("Dest coordinates are out of bounds.");

                for (int dy = 0; dy < height; dy++)
                {
                    int y = dy + sourceY;
                    int dy2 = dy + destY;

                    for (int dx = 0; dx < width; dx++)
                    {
                        int x = dx + sourceX;
                        int dx2 = dx + destX;
                        destArray[dx2, dy2] = this[x, y];
                    }
                }
            }
            else
            {
                int destWidth = destArray.GetLength(1);
                int destHeight = destArray.GetLength(0);

                if (destX < 0 || destY < 0 || destX + width > destWidth || destY + height > destHeight)
                    throw new ArgumentException("Dest coordinates are out of bounds.");

                for (int dy = 0; dy < height; dy++)
                {
                    int y = dy + sourceY;
                    int dy2 = dy + destY;

                    for (int dx = 0; dx < width; dx++)
                    {
                        int x = dx + sourceX;
                        int dx2 = dx + destX;
                        destArray[dy2, dx2] = this[x, y];
                    }
                }
            }
        }

        /// <summary>
        /// Gets a .NET 2D slow array from this Fast2DArray.
        /// </summary>
        /// <param name="swapMajorOrder">True if the returned array should be column-major ordered. False to use row-major ordered instead.</param>
        public T[,] ToSlowArray(bool swapMajorOrder)
        {
            if (swapMajorOrder)
            {
                var array = new T[this._width, this._height];
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        array[x, y] = this[x, y];
                }

                return array;
            }
            else
            {
                var array = new T[this._height, this._width];
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        array[y, x] = this[x, y];
                }

                return array;
            }
        }

        /// <summary>
        /// Makes a copy of this Fast2DArray.
        /// </summary>
        /// <returns>The copy.</returns>
        public UnmanagedFast2DArray<T> Clone()
        {
            return new UnmanagedFast2DArray<T>(this);
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Translates an X-Y coordinate pair in this 2D array to a flat streaked index.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns>The 1D flat index.</returns>
        public int XYToInternalIndex(int x, int y)
        {
            return y * _width + x;
        }

        /// <summary>
        /// Translates an flat internal streaked index to an XY coordinate pair.
        /// </summary>
        /// <param name="internalIndex">The flat streaked index.</param>
        /// <param name="x">The output X coordinate.</param>
        /// <param name="y">The output Y coordinate.</param>
        public void InternalIndexToXY(int internalIndex, out int x, out int y)
        {
            y = internalIndex / _width;
            x = internalIndex % _width;
        }

        /// <summary>
        /// Finds the location of the first occurrence of the value within this 2D array.
        /// </summary>
        /// <param name="value">The value to find.</param>
        /// <param name="x">The resulting X coordinate.</param>
        /// <param name="y">The resulting Y coordinate.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool XYOf(T value, out int x, out int y)
        {
            for (int _y = 0; _y < _height; _y++)
            {
                for (int _x = 0; _x < _width; _x++)
                {
                    if (EqualityComparer<T>.Default.Equals(this[_x, _y], value))
                    {
                        x = _x;
                        y = _y;
                        return true;
                    }
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        /// <summary>
        /// Finds the location of the last occurrence of the value within this 2D array.
        /// </summary>
        /// <param name="value">The value to find.</param>
        /// <param name="x">The resulting X coordinate.</param>
        /// <param name="y">The resulting Y coordinate.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool LastXYOf(T value, out int x, out int y)
        {
            for (int _y = _height - 1; _y >= 0; _y--)
            {
                for (int _x = _width - 1; _x >= 0; _x--)
                {
                    if (EqualityComparer<T>.Default.Equals(this[_x, _y], value))
                    {
                        x = _x;
                        y = _y;
                        return true;
                    }
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        /// <summary>
        /// Finds the first location of the value within this 2D array where the
        /// match function returns true.
        /// </summary>
        /// <param name="match">The predicate.</param>
        /// <param name="x">The resulting X coordinate.</param>
        /// <param name="y">The resulting Y coordinate.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool FindXY(Predicate<T> match, out int x, out int y)
        {
            if (match == null) throw new ArgumentNullException(nameof(match));

            for (int _y = 0; _y < _height; _y++)
            {
                for (int _x = 0; _x < _width; _x++)
                {
                    if (match(this[_x, _y]))
                    {
                        x = _x;
                        y = _y;
                        return true;
                    }
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        /// <summary>
        /// Finds the last location of the value within this 2D array where the
        /// match function returns true.
        /// </summary>
        /// <param name="match">The predicate.</param>
        /// <param name="x">The resulting X coordinate.</param>
        /// <param name="y">The resulting Y coordinate.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool FindLastXY(Predicate<T> match, out int x, out int y)
        {
            if (match == null) throw new ArgumentNullException(nameof(match));

            for (int _y = _height - 1; _y >= 0; _y--)
            {
                for (int _x = _width - 1; _x >= 0; _x--)
                {
                    if (match(this[_x, _y]))
                    {
                        x = _x;
                        y = _y;
                        return true;
                    }
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        /// <summary>
        /// A type of GetHashCode that will remain stable across different platforms
        /// and runs of the software.
        /// </summary>
        /// <param name="hasher">The hasher type.</param>
        /// <returns>The stable hash.</returns>
        public int GetPortableHash(PortableHasher hasher)
        {
            if (hasher == null)
                throw new ArgumentNullException(nameof(hasher));

            int hash = 17;
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                    hash = hash * 23 + hasher.GetPortableHash((object)this[x, y]);
            }

            return hash;
        }

        #endregion

        #region Serialization

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            writer.Write((object)ToSlowArray(false), WriteFlags.None, pt);
        }

        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker pt)
        {
            //Read the array into a .NET slow array first, then copy that to the fast array.
            var slowArray = new T[Height, Width];
            reader.ReadContent((object)slowArray, ReadFlags.None, pt);
            CopyFrom(slowArray, false);
        }

        #endregion
    }
}
