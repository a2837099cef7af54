using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling
{
    public class Fast2DArray<T> : 
        IEnumerable<T>, 
        ICloneable<Fast2DArray<T>>,
        IPortableHashable,
        IGenericSerializable
    {
        private readonly int _width;

        private readonly int _height;

        private readonly T[] _array;

        public int Width
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _width;
            }
        }

        public int Height
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _height;
            }
        }

        public T this[int x, int y]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                int index = (y * _width) + x;

                return _array[index];
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                int index = (y * _width) + x;

                _array[index] = value;
            }
        }

        public T[] InternalArray
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _array;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Fast2DArray{T}"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">width</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">height</exception>
        public Fast2DArray(int width, int height)
        {
            if (width < 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height < 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            long tmp = checked((long)width * (long)height);

            _width = width;
            _height = height;
            _array = new T[tmp];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Fast2DArray{T}"/> class.
        /// </summary>
        /// <param name="copyFrom">The 2D array from which to copy values from.</param>
        /// <param name="swapMajorOrder">if set to <c>true</c> the result is transposed, 
        /// with the width and height of the resulting array being swapped.</param>
        /// <exception cref="System.ArgumentNullException">copyFrom</exception>
        public Fast2DArray(T[,] copyFrom, bool swapMajorOrder)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException("copyFrom");
            }

            if (swapMajorOrder)
            {
                _width = copyFrom.GetLength(0);
                _height = copyFrom.GetLength(1);
                long tmp = checked((long)_width * (long)_height);

                _array = new T[tmp];

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        this[x, y] = copyFrom[x, y];
                    }
                }
            }
            else
            {
                _width = copyFrom.GetLength(1);
                _height = copyFrom.GetLength(0);
                long tmp = checked((long)_width * (long)_height);

                _array = new T[tmp];

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        this[x, y] = copyFrom[y, x];
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Fast2DArray{T}"/> class.
        /// </summary>
        /// <param name="copyFrom">The 2D array from which to copy values from.</param>
        /// <exception cref="System.ArgumentNullException">copyFrom</exception>
        public Fast2DArray(Fast2DArray<T> copyFrom)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException("copyFrom");
            }

            _width = copyFrom._width;
            _height = copyFrom._height;
            _array = new T[copyFrom._array.Length];
            copyFrom._array.CopyTo(_array, 0);
        }

        public Fast2DArray(GenericSerialReader reader, ProgressTracker pt)
           : this(reader.Read<T[,]>(ReadFlags.None, pt), false)
        {
        }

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

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Fast copies over the values from another array, where said array must be 
        /// the same width and height as this one.
        /// </summary>
        /// <param name="sourceArray">Source array to copy from, width and height must be equal to this one.</param>
        public void CopyFrom(Fast2DArray<T> sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (sourceArray._width != this._width || sourceArray._height != this._height)
            {
                throw new ArgumentException("The width and height of the specified array must be identical to this "
                   + "Fast2DArray.");
            }

            sourceArray._array.CopyTo(this._array, 0);
        }

        /// <summary>
        /// Copies a part of one 2D array to another 2D array.
        /// </summary>
        /// <param name="sourceArray">The 2D array to copy from.</param>
        /// <param name="sourceX">The horizontal offset to start copying from.</param>
        /// <param name="sourceY">The vertical offset to start copying from.</param>
        /// <param name="destX">The horizontal offset to start copying to.</param>
        /// <param name="destY">The vertical offset to start copying to.</param>
        /// <param name="width">The width of the rectangle of values to copy from source and to dest.</param>
        /// <param name="height">The height of the rectangle of values to copy from source and to dest.</param>
        public void CopyFrom(Fast2DArray<T> sourceArray, int sourceX, int sourceY, int destX, int destY, int width,
           int height)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (sourceX == 0 && sourceY == 0 && destX == 0 && destY == 0 && width == this._width && width == sourceArray._width && height == this._height && height == sourceArray._height)
            {
                sourceArray._array.CopyTo(this._array, 0);
            }

            if (destX < 0 || destY < 0 || destX + width > this._width || destY + height > this._height)
            {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }

            if (sourceX < 0 || sourceY < 0 || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height)
            {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            for (int i = 0; i < height; i++)
            {
                int sourceOriginalIndex = (sourceY + i) * sourceArray._width;
                int destOriginalIndex = (destY + i) * this._width;

                System.Array.Copy(sourceArray._array, sourceOriginalIndex, this._array, destOriginalIndex, width);
            }
        }

        /// <summary>
        /// Copies a part of one 2D array to another 2D array.
        /// </summary>
        /// <param name="sourceArray">The 2D array to copy from.</param>
        /// <param name="swapMajorOrder">if set to <c>true</c> the majour ordering of the 2D array is swapped.</param>
        public void CopyFrom(T[,] sourceArray, bool swapMajorOrder)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (swapMajorOrder)
            {
                int srcWidth = sourceArray.GetLength(0);
                int srcHeight = sourceArray.GetLength(1);

                if (srcWidth != this._width || srcHeight != this._height)
                {
                    throw new ArgumentException("The width and height of the specified array must be identical to this "
                       + "Fast2DArray.");
                }

                // Transpose
                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                    {
                        this[x, y] = sourceArray[x, y];
                    }
                }
            }
            else
            {
                int srcWidth = sourceArray.GetLength(1);
                int srcHeight = sourceArray.GetLength(0);

                if (srcWidth != this._width || srcHeight != this._height)
                {
                    throw new ArgumentException("The width and height of the specified array must be identical to this "
                       + "Fast2DArray.");
                }

                // Transpose
                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                    {
                        this[x, y] = sourceArray[y, x];
                    }
                }
            }
        }

        /// <summary>
        /// Copies a part of one 2D array to another 2D array.
        /// </summary>
        /// <param name="sourceArray">The 2D array to copy from.</param>
        /// <param name="sourceX">The horizontal offset to start copying from.</param>
        /// <param name="sourceY">The vertical offset to start copying from.</param>
        /// <param name="destX">The horizontal offset to start copying to.</param>
        /// <param name="destY">The vertical offset to start copying to.</param>
        /// <param name="width">The width of the rectangle of values to copy from source and to dest.</param>
        /// <param name="height">The height of the rectangle of values to copy from source and to dest.</param>
        /// <param name="swapMajorOrder">if set to <c>true</c> the majour ordering of the 2D array is swapped.</param>
        public void CopyFrom(T[,] sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (destX < 0 || destY < 0 || destX + width > this._width || destY + height > this._height)
            {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }

            if (swapMajorOrder)
            {
                int sourceWidth = sourceArray.GetLength(0);
                int sourceHeight = sourceArray.GetLength(1);

                if (sourceX < 0 || sourceY < 0
                   || sourceX + width > sourceWidth || sourceY + height > sourceHeight)
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                // Transpose
                for (int y = 0; y < height; y++)
                {
                    int srcY = y + sourceY;
                    int destY2 = y + destY;

                    for (int x = 0; x < width; x++)
                    {
                        int srcX = x + sourceX;
                        int destX2 = x + destX;

                        this[destX2, destY2] = sourceArray[srcX, srcY];
                    }
                }
            }
            else
            {
                int sourceWidth = sourceArray.GetLength(1);
                int sourceHeight = sourceArray.GetLength(0);

                if (sourceX < 0 || sourceY < 0
                   || sourceX + width > sourceWidth || sourceY + height > sourceHeight)
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                // Transpose
                for (int y = 0; y < height; y++)
                {
                    int srcY = y + sourceY;
                    int destY2 = y + destY;

                    for (int x = 0; x < width; x++)
                    {
                        int srcX = x + sourceX;
                        int destX2 = x + destX;

                        this[destX2, destY2] = sourceArray[srcY, srcX];
                    }
                }
            }
        }

        /// <summary>
        /// Copies this 2D array to another 2D array.
        /// </summary>
        /// <param name="destArray">The 2D array to copy to.</param>
        /// <param name="swapMajorOrder">if set to <c>true</c> the majour ordering of the 2D array is swapped.</param>
        public void CopyTo(T[,] destArray, bool swapMajorOrder)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException("destArray");
            }

            if (swapMajorOrder)
            {
                int destWidth = destArray.GetLength(0);
                int destHeight = destArray.GetLength(1);

                if (destWidth != this._width || destHeight != this._height)
                {
                    throw new ArgumentException("The width and height of the specified array must be identical to this "
                       + "Fast2DArray.");
                }

                // Transpose
                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                    {
                        destArray[x, y] = this[x, y];
                    }
                }
            }
            else
            {
                int destWidth = destArray.GetLength(1);
                int destHeight = destArray.GetLength(0);

                if (destWidth != this._width || destHeight != this._height)
                {
                    throw new ArgumentException("The width and height of the specified array must be identical to this "
                       + "Fast2DArray.");
                }

                // Transpose
                for (int y = 0; y < this._height; y++)
                {
                    for (int x = 0; x < this._width; x++)
                    {
                        destArray[y, x] = this[x, y];
                    }
                }
            }
        }

        /// <summary>
        /// Copies a part of one 2D array to another 2D array.
        /// </summary>
        /// <param name="destArray">The 2D array to copy to.</param>
        /// <param name="sourceX">The horizontal offset to start copying from.</param>
        /// <param name="sourceY">The vertical offset to start copying from.</param>
        /// <param name="destX">The horizontal offset to start copying to.</param>
        /// <param name="destY">The vertical offset to start copying to.</param>
        /// <param name="width">The width of the rectangle of values to copy from source and to dest.</param>
        /// <param name="height">The height of the rectangle of values to copy from source and to dest.</param>
        /// <param name="swapMajorOrder">if set to <c>true</c> the majour ordering of the 2D array is swapped.</param>
        public void CopyTo(T[,] destArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException("destArray");
            }

            if (sourceX < 0 || sourceY < 0 || sourceX + width > this._width || sourceY + height > this._height)
            {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            if (swapMajorOrder)
            {
                int destWidth = destArray.GetLength(0);
                int destHeight = destArray.GetLength(1);

                if (destX < 0 || destY < 0
                   || destX + width > destWidth || destY + height > destHeight)
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                // Transpose
                for (int y = 0; y < height; y++)
                {
                    int srcY = y + sourceY;
                    int destY2 = y + destY;

                    for (int x = 0; x < width; x++)
                    {
                        int srcX = x + sourceX;
                        int destX2 = x + destX;

                        destArray[destX2, destY2] = this[srcX, srcY];
                    }
                }
            }
            else
            {
                int destWidth = destArray.GetLength(1);
                int destHeight = destArray.GetLength(0);

                if (destX < 0 || destY < 0
                   || destX + width > destWidth || destY + height > destHeight)
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                // Transpose
                for (int y = 0; y < height; y++)
                {
                    int srcY = y + sourceY;
                    int destY2 = y + destY;

                    for (int x = 0; x < width; x++)
                    {
                        int srcX = x + sourceX;
                        int destX2 = x + destX;

                        destArray[destY2, destX2] = this[srcX, srcY];
                    }
                }
            }
        }

        /// <summary>
        /// Converts this Fast2DArray into a slow T[,] array.
        /// </summary>
        /// <param name="swapMajorOrder">if set to <c>true</c> the majour ordering of the 2D array is swapped.</param>
        public T[,] ToSlowArray(bool swapMajorOrder)
        {
            if (swapMajorOrder)
            {
                T[,] result = new T[_width, _height];

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        result[x, y] = this[x, y];
                    }
                }

                return result;
            }
            else
            {
                T[,] result = new T[_height, _width];

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        result[y, x] = this[x, y];
                    }
                }

                return result;
            }
        }

        #region ICloneable<Fast2DArray<T>> Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public Fast2DArray<T> Clone()
        {
            return new Fast2DArray<T>(this);
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        public int XYToInternalIndex(int x, int y)
        {
            return (y * _width) + x;
        }

        public void InternalIndexToXY(int internalIndex, out int x, out int y)
        {
            y = internalIndex / _width;
            x = internalIndex % _width;
        }

        public bool XYOf(T value, out int x, out int y)
        {
            int index = Array.IndexOf(_array, value);

            if (index >= 0)
            {
                InternalIndexToXY(index, out x, out y);
                return true;
            }

            x = -1;
            y = -1;
            return false;
        }

        public bool LastXYOf(T value, out int x, out int y)
        {
            int index = Array.LastIndexOf(_array, value);

            if (index >= 0)
            {
                InternalIndexToXY(index, out x, out y);
                return true;
            }

            x = -1;
            y = -1;
            return false;
        }

        public bool FindXY(Predicate<T> match, out int x, out int y)
        {
            int index = Array.FindIndex(_array, match);

            if (index >= 0)
            {
                InternalIndexToXY(index, out x, out y);
                return true;
            }

            x = -1;
            y = -1;
            return false;
        }

        public bool FindLastXY(Predicate<T> match, out int x, out int y)
        {
            int index = Array.FindLastIndex(_array, match);

            if (index >= 0)
            {
                InternalIndexToXY(index, out x, out y);
                return true;
            }

            x = -1;
            y = -1;
            return false;
        }

        #region IPortableHashable Members

        public int GetPortableHash(PortableHasher hasher)
        {
            if (hasher == null)
            {
                throw new ArgumentNullException("hasher");
            }

            return hasher.GetPortableHash(_array);
        }

        #endregion

        #region IGenericSerializable Members

        public void WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            writer.Write(ToSlowArray(false), WriteFlags.None, pt);
        }

        #endregion
    }
}
