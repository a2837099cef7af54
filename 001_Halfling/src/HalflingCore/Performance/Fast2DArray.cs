/*
 * Stores a width-by-height grid in one flat array in row-major order, so cell (x, y) lives at
 * index y * width + x and both indexers hand out references straight into that array.
 * Constructors, CopyFrom, CopyTo and ToSlowArray convert between this layout and rectangular T[,]
 * arrays, whose axis order is picked by swapMajorOrder: true means the rectangular array is
 * indexed [x, y], false means [y, x]. The search methods scan the flat array and turn the found
 * index back into coordinates through InternalIndexToXY. Serialization writes the grid as a [y, x]
 * rectangular array, and both the serialization constructor and ReadContentFrom read it back in
 * that same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Performance
{
    public partial class Fast2DArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
    {
        /// <summary>
        /// Deserialization path: reads the rectangular array written by WriteTo and copies it with
        /// swapMajorOrder false, so dimension 0 becomes Height and dimension 1 becomes Width.
        /// </summary>
        [GenericConstructor]
        protected Fast2DArray(GenericSerialReader reader, ProgressTracker pt) :
            this(reader.Read<T[,]>(ReadFlags.None, pt), false) {}
        
        public int Width
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _width; }
        }

        public int Height
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _height; }
        }

        /// <summary>
        /// Returns a reference into the flat array, so callers can read or assign the cell in
        /// place. Only the flat index is bounds-checked by the runtime: with width 3, cell (2, 1)
        /// maps to 1 * 3 + 2 = 5, while x = 3, y = 0 gives index 3, which is cell (0, 1).
        /// </summary>
        public ref T this[int x, int y]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                int index = y * _width + x;
                return ref _array[index];
            }
        }
        
        /// <summary>
        /// Forwards to the (x, y) indexer, so the same layout and bounds rules apply.
        /// </summary>
        public ref T this[IntVector2D cell]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return ref this[cell.X, cell.Y];
            }
        }

        /// <summary>
        /// Exposes the live backing array, not a copy; writes through it change the grid, and index
        /// i corresponds to the cell given by InternalIndexToXY.
        /// </summary>
        public T[] InternalArray
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _array; }
        }
        
        /// <summary>
        /// Negative sizes are rejected; a zero width or height is allowed and yields an empty
        /// array.
        /// </summary>
        public Fast2DArray(int width, int height)
        {
            if (width < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(width));
            }

            if (height < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(height));
            }
            
            // The product is formed in long so that two int sizes cannot wrap around before the
            // length is chosen.
            long length = checked((long)width * height);
            _width = width;
            _height = height;
            _array = new T[length];
        }

        public Fast2DArray(T[,] copyFrom, bool swapMajorOrder)
        {
            if (copyFrom == null) { throw new ArgumentNullException(nameof(copyFrom)); }

            // With swapMajorOrder true, copyFrom is read as [x, y], so its first dimension is the
            // width; otherwise it is read as [y, x] and its first dimension is the height. For
            // example, a T[2, 3] becomes 2 wide and 3 high when swapped, and 3 wide and 2 high
            // when not.
            if (swapMajorOrder)
            {
                _width = copyFrom.GetLength(0);
                _height = copyFrom.GetLength(1);
                _array = new T[checked((long)_width * _height)];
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
                _array = new T[checked((long)_width * _height)];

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
        /// Copies the dimensions and the backing array with Array.Copy; for reference types the new
        /// grid holds the same object references as the source.
        /// </summary>
        public Fast2DArray(Fast2DArray<T> copyFrom)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException(nameof(copyFrom));
            }
            
            _width = copyFrom._width;
            _height = copyFrom._height;
            _array = new T[copyFrom._array.Length];
            Array.Copy(copyFrom._array, 0, _array, 0, _array.Length);
        }

        /// <summary>
        /// Resets every cell to default(T) without changing the dimensions.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_array, 0, _array.Length);
        }
        
        /// <summary>
        /// Yields cells row by row, y outer and x inner, which is the same order as the backing
        /// array. Values are yielded as copies, so assigning to the loop variable does not change
        /// the grid.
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
        /// Requires identical dimensions and then does a single bulk copy of the backing array.
        /// </summary>
        public void CopyFrom(Fast2DArray<T> sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            if (sourceArray._width != _width || sourceArray._height != _height)
            {
                throw new ArgumentException(
                    "The width and height of the specified array must be identical to this Fast2DArray.");
            }
            
            Array.Copy(sourceArray._array, 0, _array, 0, _array.Length);
        }
        
        /// <summary>
        /// Copies a width-by-height block from another grid into this one.
        /// </summary>
        public void CopyFrom(Fast2DArray<T> sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            // When the block starts at the origin in both grids and covers both of them fully, the
            // whole backing array is copied in one call and the bounds checks below are skipped.
            if (sourceX == 0 && sourceY == 0 && destX == 0 && destY == 0 && width == _width && width == sourceArray._width && height == _height && height == sourceArray._height)
            {
                Array.Copy(sourceArray._array, 0, _array, 0, _array.Length);
            }
            else
            {
                // Both rectangles must lie inside their grids; for example destX 2 with width 3 on
                // a 4-wide grid fails because 2 + 3 > 4.
                if (destX < 0 || destY < 0 || (destX + width > _width) || (destY + height > _height))
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                if (sourceX < 0 || sourceY < 0 || (sourceX + width > sourceArray._width) ||
                    (sourceY + height > sourceArray._height))
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                for (int y = 0; y < height; y++)
                {
                    int sourceY2 = (sourceY + y) * sourceArray._width;
                    int destY2 = (destY + y) * _width;
                    Array.Copy(sourceArray._array, sourceY2, _array, destY2, width);
                }
            }
        }
        
        /// <summary>
        /// Full copy from a rectangular array whose shape, read according to swapMajorOrder, must
        /// equal Width by Height; each cell is copied individually because the two layouts differ.
        /// </summary>
        public void CopyFrom(T[,] sourceArray, bool swapMajorOrder)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            if (swapMajorOrder)
            {
                int width = sourceArray.GetLength(0);
                int height = sourceArray.GetLength(1);
                if (width != _width || height != _height)
                {
                    throw new ArgumentException(
                        "The width and height of the specified array must be identical to this Fast2DArray.");
                }

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        this[x, y] = sourceArray[x, y];
                    }
                }
            }
            else
            {
                int width = sourceArray.GetLength(1);
                int height = sourceArray.GetLength(0);
                if (width != _width || height != _height)
                {
                    throw new ArgumentException(
                        "The width and height of the specified array must be identical to this Fast2DArray.");
                }
                
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        this[x, y] = sourceArray[y, x];
                    }
                }
            }
        }

        /// <summary>
        /// Block copy from a rectangular array. The destination block is checked before the source,
        /// and the source's width and height are taken from dimension 0 or 1 according to
        /// swapMajorOrder.
        /// </summary>
        public void CopyFrom(T[,] sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException(nameof(sourceArray));
            }

            if (destX < 0 || destY < 0 || (destX + width > _width) || (destY + height > _height))
            {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }

            // With swapMajorOrder true the source is indexed [x, y], otherwise [y, x]; the
            // destination is always addressed through this grid's (x, y) indexer.
            if (swapMajorOrder)
            {
                int srcWidth = sourceArray.GetLength(0);
                int srcHeight = sourceArray.GetLength(1);
                if (sourceX < 0 || sourceY < 0 || (sourceX + width > srcWidth) ||
                    (sourceY + height > srcHeight))
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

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
                int srcWidth = sourceArray.GetLength(1);
                int srcHeight = sourceArray.GetLength(0);
                
                if (sourceX < 0 || sourceY < 0 || (sourceX + width > srcWidth) ||
                    (sourceY + height > srcHeight))
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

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
        /// Mirror of the full CopyFrom: destArray must already have this grid's shape in the chosen
        /// axis order, and every cell is written.
        /// </summary>
        public void CopyTo(T[,] destArray, bool swapMajorOrder)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException(nameof(destArray));
            }

            if (swapMajorOrder)
            {
                int width = destArray.GetLength(0);
                int height = destArray.GetLength(1);
                if (width != _width || height != _height)
                {
                    throw new ArgumentException(
                        "The width and height of the specified array must be identical to this Fast2DArray.");
                }

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        destArray[x, y] = this[x, y];
                    }
                }
            }
            else
            {
                int width = destArray.GetLength(1);
                int height = destArray.GetLength(0);
                if (width != _width || height != _height)
                {
                    throw new ArgumentException(
                        "The width and height of the specified array must be identical to this Fast2DArray.");
                }

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        destArray[y, x] = this[x, y];
                    }
                }
            }
        }
        
        /// <summary>
        /// Block copy out of this grid: the source block is checked against Width and Height first,
        /// then the destination block against destArray's dimensions read in the chosen axis order.
        /// </summary>
        public void CopyTo(T[,] destArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException(nameof(destArray));
            }

            if (sourceX < 0 || sourceY < 0 || (sourceX + width > _width) ||
                (sourceY + height > _height))
            {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            if (swapMajorOrder)
            {
                int destWidth = destArray.GetLength(0);
                int destHeight = destArray.GetLength(1);
                if (destX < 0 || destY < 0 || (destX + width > destWidth) ||
                    (destY + height > destHeight))
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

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
                if (destX < 0 || destY < 0 || (destX + width > destWidth) ||
                    (destY + height > destHeight))
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }
                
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
        /// Allocates a new rectangular array shaped [Width, Height] when swapping and [Height,
        /// Width] otherwise, then fills it cell by cell.
        /// </summary>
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

        /// <summary>
        /// Returns an independent grid through the copy constructor; the ICloneable version below
        /// returns the same result typed as object.
        /// </summary>
        public Fast2DArray<T> Clone()
        {
            return new Fast2DArray<T>(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Same formula as the indexer, with no bounds check: with width 3, (2, 1) gives 5.
        /// </summary>
        public int XYToInternalIndex(int x, int y)
        {
            return y * _width + x;
        }

        /// <summary>
        /// Inverse of XYToInternalIndex by division and remainder: with width 3, index 5 gives y =
        /// 1 and x = 2. A width of 0 makes the integer division throw.
        /// </summary>
        public void InternalIndexToXY(int internalIndex, out int x, out int y)
        {
            y = internalIndex / _width;
            x = internalIndex % _width;
        }

        /// <summary>
        /// Searches the flat array with Array.IndexOf, so the match returned is the first in row
        /// order (smallest y, then smallest x). On no match it returns false and sets both outputs
        /// to -1.
        /// </summary>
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

        /// <summary>
        /// Like XYOf but scans from the end, so it finds the match with the largest y, then the
        /// largest x.
        /// </summary>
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
        
        /// <summary>
        /// Predicate version of XYOf, using Array.FindIndex over the same row order.
        /// </summary>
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
        
        /// <summary>
        /// Predicate version of LastXYOf, using Array.FindLastIndex.
        /// </summary>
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

        /// <summary>
        /// Hashes only the backing array; the width and height are not passed to the hasher.
        /// </summary>
        public int GetPortableHash(PortableHasher hasher)
        {
            if (hasher == null) { throw new ArgumentNullException(nameof(hasher)); }

            return hasher.GetPortableHash(_array);
        }

        /// <summary>
        /// Writes the grid as a [y, x] rectangular array, the form the serialization constructor
        /// expects.
        /// </summary>
        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            writer.Write(ToSlowArray(false), WriteFlags.None, pt);
        }

        /// <summary>
        /// The buffer is shaped from this instance's current Height and Width in [y, x] order,
        /// matching WriteTo, and is then copied in with the same order; the grid is not resized.
        /// </summary>
        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            T[,] temp = new T[_height, _width];
            reader.ReadContent(temp, ReadFlags.None, progressTracker);
            CopyFrom(temp, false);
        }
    }
}
