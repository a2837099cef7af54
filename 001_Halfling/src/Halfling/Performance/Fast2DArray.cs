using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Performance
{
    /// <summary>
    /// A better performing version of the 2D array than C#'s built in jagged arrays.
    /// Offers methods similar to jagged arrays.
    /// </summary>
    /// <typeparam name="T">The type of the array.</typeparam>
    public partial class Fast2DArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
    {
        /// <summary>
        /// The width of this array.
        /// </summary>
        public int Width { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _width; }
        /// <summary>
        /// The height of this array.
        /// </summary>
        public int Height { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _height; }

        /// <summary>
        /// The indexer override to access this array.
        /// </summary>
        /// <param name="x">The x position of the item to access.</param>
        /// <param name="y">The y position of the item to access.</param>
        /// <returns></returns>
        public ref T this[int x, int y]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                Debug.Assert(x >= 0 && x < _width);
                Debug.Assert(y >= 0 && y < _height);

                int index = y * _width + x;
                return ref _array[index];

            }
        }

        /// <summary>
        /// The indexer override to access this array.
        /// </summary>
        /// <param name="cell">The 2D vector containing the position of the item to access.</param>
        /// <returns></returns>
        public ref T this[IntVector2D cell]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return ref this[cell.X, cell.Y];
            }
        }

        /// <summary>
        /// Gets the internal array for this 2d array.
        /// Use arrays for this at your own peril; unless
        /// you are sure you know what you are doing, use the
        /// indexer override.
        /// </summary>
        public T[] InternalArray { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _array; }

        /// <summary>
        /// Constructor for this 2D array.
        /// </summary>
        /// <param name="width">The width of this array.</param>
        /// <param name="height">The height of this array.</param>
        public Fast2DArray(int width, int height)
        {
            if (width < 0) throw new ArgumentOutOfRangeException("width");
            if (height < 0) throw new ArgumentOutOfRangeException("height");

            long product = checked((long)width * (long)height);

            _width = width;
            _height = height;
            _array = new T[product];
        }

        /// <summary>
        /// Constructor for this 2D array.
        /// </summary>
        /// <param name="copyFrom">The jagged array to copy from.</param>
        /// <param name="swapMajorOrder">If true, will swap major XY order upon copy; otherwise,
        /// major order is internally recorded as (x + y * width)</param>
        public Fast2DArray(T[,] copyFrom, bool swapMajorOrder)
        {
            if (copyFrom == null) throw new ArgumentNullException("copyFrom");

            if (swapMajorOrder)
            {
                _width = copyFrom.GetLength(0);
                _height = copyFrom.GetLength(1);
                long product = checked((long)_width * (long)_height);

                _array = new T[product];

                //Write the contents of the other array into ours
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        this[x, y] = copyFrom[x, y];
                }
            }
            else
            {
                _width = copyFrom.GetLength(1);
                _height = copyFrom.GetLength(0);
                long product = checked((long)_width * (long)_height);

                _array = new T[product];

                //Write the contents of the other array into ours
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        this[x, y] = copyFrom[y, x];
                }
            }
        }

        /// <summary>
        /// Constructor for this 2D array.
        /// Performs a deep copy of data in the other array.
        /// </summary>
        /// <param name="copyFrom">The jagged array to copy from.</param>
        public Fast2DArray(Fast2DArray<T> copyFrom)
        {
            if (copyFrom == null) throw new ArgumentNullException("copyFrom");

            _width = copyFrom._width;
            _height = copyFrom._height;
            _array = new T[copyFrom._array.Length];
            copyFrom._array.CopyTo(_array, 0);

        }

        /// <summary>
        /// Construcor for generic serialization.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <param name="pt">The progress tracker.</param>
        [GenericConstructor]
        protected Fast2DArray(GenericSerialReader reader, ProgressTracker pt)
            : this(reader.Read<T[,]>(ReadFlags.None, pt), false)
        { }

        /// <summary>
        /// Releases references to elements in this Fast2DArray.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_array, 0, _array.Length);
        }

        /// <summary>
        /// Returns an enumerator for the items in this array.
        /// Begin x at 0 and proceed to width - 1, beginning a new row after each iteration.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            for(int y = 0; y < _height; y++)
            {
                for(int x = 0; x < _width; x++)
                    yield return this[x, y];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the contents of the given Fast2DArray into the internal array,
        /// using Array.Copy for speed boosts. Result is a deep copy.
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        public void CopyFrom(Fast2DArray<T> sourceArray)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");
            if (sourceArray._width != _width || sourceArray._height != _height)
                throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

            sourceArray._array.CopyTo(_array, 0);
        }

        /// <summary>
        /// Copies the contents of the given Fast2DArray into the internal array,
        /// using Array.Copy for speed boosts. Result is a deep copy.
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        /// <param name="sourceX">The source X coordinate.</param>
        /// <param name="sourceY">The source Y coordinate.</param>
        /// <param name="destX">The destination X coordinate.</param>
        /// <param name="destY">The destination Y coordinate.</param>
        /// <param name="width">The width of the copy area.</param>
        /// <param name="height">The height of the copy area.</param>
        public void CopyFrom(Fast2DArray<T> sourceArray, int sourceX, int sourceY, 
            int destX, int destY, int width, int height)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");

            if (sourceX == 0 && sourceY == 0 && destX == 0 && destY == 0 && 
                width == _width && width == sourceArray._width && height == _height && height == sourceArray._height)
            {
                sourceArray._array.CopyTo(_array, 0);
                return;
            }

            //Validate dest coords
            if (destX < 0 || destY < 0 || destX + width > _width || destY + height > _height)
                throw new ArgumentException("Dest coordinates are out of bounds.");
            //Validate source coords
            if (sourceX < 0 || sourceY < 0 || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height)
                throw new ArgumentException("Source coordinates are out of bounds.");


            for(int y = 0; y < height; y++)
            {
                int srcRow = (sourceY + y) * sourceArray._width;
                int destRow = (destY + y) * _width;

                //Copy the row
                Array.Copy(sourceArray._array, srcRow, _array, destRow, width);
            }
        }

        /// <summary>
        /// Copies the contents of the specified jagged array into the internal array.
        /// Result is a deep copy
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        public void CopyFrom(T[,] sourceArray, bool swapMajorOrder)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");

            if(swapMajorOrder)
            {
                int width = sourceArray.GetLength(0);
                int height = sourceArray.GetLength(1);

                if (width != _width || height != _height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                //Write the contents of the other array into ours
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++) 
                        this[x, y] = sourceArray[x, y];
                }
            }
            else
            {
                int width = sourceArray.GetLength(1);
                int height = sourceArray.GetLength(0);

                if (width != _width || height != _height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                //Write the contents of the other array into ours
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        this[x, y] = sourceArray[y, x];
                }
            }
        }

        /// <summary>
        /// Copies the contents of the given jagged 2D into the internal array.
        /// Result is a deep copy.
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        /// <param name="sourceX">The source X coordinate.</param>
        /// <param name="sourceY">The source Y coordinate.</param>
        /// <param name="destX">The destination X coordinate.</param>
        /// <param name="destY">The destination Y coordinate.</param>
        /// <param name="width">The width of the copy area.</param>
        /// <param name="height">The height of the copy area.</param>
        public void CopyFrom(T[,] sourceArray, int sourceX, int sourceY,
            int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");


            //Validate dest coords
            if (destX < 0 || destY < 0 || destX + width > _width || destY + height > _height)
                throw new ArgumentException("Dest coordinates are out of bounds.");

            if(swapMajorOrder)
            {
                int sourceWidth = sourceArray.GetLength(0);
                int sourceHeight = sourceArray.GetLength(1);

                //Validate source coords
                if (sourceX < 0 || sourceY < 0 || sourceX + width > sourceWidth || sourceY + height > sourceHeight)
                    throw new ArgumentException("Source coordinates are out of bounds.");

                for (int copyY = 0; copyY < height; copyY++)
                {
                    int srcRow = copyY + sourceY;
                    int destRow = copyY + destY;
                    for (int copyX = 0; copyX < width; copyX++)
                    {
                        int srcColumn = copyX + sourceX;
                        int destColumn = copyX + destX;
                        this[destColumn, destRow] = sourceArray[srcColumn, srcRow];
                    }
                }
            }
            else
            {
                int sourceWidth = sourceArray.GetLength(1);
                int sourceHeight = sourceArray.GetLength(0);
                //Validate source coords
                if (sourceX < 0 || sourceY < 0 || sourceX + width > sourceWidth || sourceY + height > sourceHeight)
                    throw new ArgumentException("Source coordinates are out of bounds.");

                for (int copyY = 0; copyY < height; copyY++)
                {
                    int srcRow = copyY + sourceY;
                    int destRow = copyY + destY;
                    for (int copyX = 0; copyX < width; copyX++)
                    {
                        int srcColumn = copyX + sourceX;
                        int destColumn = copyX + destX;
                        this[destColumn, destRow] = sourceArray[srcRow, srcColumn];
                    }
                }
            }
        }

        /// <summary>
        /// Copies to the specified jagged array.
        /// </summary>
        /// <param name="destArray">The destination array.</param>
        public void CopyTo(T[,] destArray, bool swapMajorOrder)
        {
            if (destArray == null) throw new ArgumentNullException("destArray");

            if (swapMajorOrder)
            {

                int width = destArray.GetLength(0);
                int height = destArray.GetLength(1);

                if (width != _width || height != _height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                //Write our contents into the other array
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        destArray[x, y] = this[x, y];
                }
            }
            else
            {

                int width = destArray.GetLength(1);
                int height = destArray.GetLength(0);

                if (width != _width || height != _height)
                    throw new ArgumentException("The width and height of the specified array must be identical to this Fast2DArray.");

                //Write our contents into the other array
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        destArray[y, x] = this[x, y];
                }
            }
        }

        /// <summary>
        /// Copies a region of this array into the given jagged 2D array.
        /// </summary>
        /// <param name="destArray">The array to copy to.</param>
        /// <param name="sourceX">The source X coordinate.</param>
        /// <param name="sourceY">The source Y coordinate.</param>
        /// <param name="destX">The destination X coordinate.</param>
        /// <param name="destY">The destination Y coordinate.</param>
        /// <param name="width">The width of the copy area.</param>
        /// <param name="height">The height of the copy area.</param>
        public void CopyTo(T[,] destArray, int sourceX, int sourceY,
            int destX, int destY, int width, int height, bool swapMajorOrder)
        {
            if (destArray == null) throw new ArgumentNullException("destArray");

            //Validate source coords
            if (sourceX < 0 || sourceY < 0 || sourceX + width > _width || sourceY + height > _height)
                throw new ArgumentException("Source coordinates are out of bounds.");

            if (swapMajorOrder)
            {
                int destWidth = destArray.GetLength(0);
                int destHeight = destArray.GetLength(1);

                //Validate dest coords
                if (destX < 0 || destY < 0 || destX + width > destWidth || destY + height > destHeight)
                    throw new ArgumentException("Dest coordinates are out of bounds.");

                for (int copyY = 0; copyY < height; copyY++)
                {
                    int srcRow = copyY + sourceY;
                    int destRow = copyY + destY;
                    for (int copyX = 0; copyX < width; copyX++)
                    {
                        int srcColumn = copyX + sourceX;
                        int destColumn = copyX + destX;
                        destArray[destColumn, destRow] = this[srcColumn, srcRow];
                    }
                }
            }
            else
            {
                int destWidth = destArray.GetLength(1);
                int destHeight = destArray.GetLength(0);

                //Validate dest coords
                if (destX < 0 || destY < 0 || destX + width > destWidth || destY + height > destHeight)
                    throw new ArgumentException("Dest coordinates are out of bounds.");

                for (int copyY = 0; copyY < height; copyY++)
                {
                    int srcRow = copyY + sourceY;
                    int destRow = copyY + destY;
                    for (int copyX = 0; copyX < width; copyX++)
                    {
                        int srcColumn = copyX + sourceX;
                        int destColumn = copyX + destX;
                        destArray[destRow, destColumn] = this[srcColumn, srcRow];
                    }
                }
            }
        }


        /// <summary>
        /// Converts to a jagged 2D array. Beware that the results of C#'s multidimensional arrays
        /// are very badly organized in memory and unsafe to index into directly!
        /// </summary>
        /// <returns>A jagged 2D array with the same contents as this Fast2DArray.</returns>
        public T[,] ToSlowArray(bool swapMajorOrder)
        {
            if(swapMajorOrder)
            {
                var array = new T[_width, _height];

                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        array[x, y] = this[x, y];
                }

                return array;
            }
            else
            {
                var array = new T[_height, _width];

                for(int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        array[y, x] = this[x, y];
                }

                return array;
            }
        }

        /// <summary>
        /// Clones this array. Performs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this array.</returns>
        public Fast2DArray<T> Clone()
        {
            return new Fast2DArray<T>(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Converts the given XY position to an internal index that can be used
        /// with InternalArray.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <returns>The internal index for these coordinates that can be used with the internal array.</returns>
        public int XYToInternalIndex(int x, int y)
        {
            return y * _width + x;
        }

        /// <summary>
        /// Converts the given internal index into XY coordinates.
        /// </summary>
        /// <param name="internalIndex">An index used internally by InternalArray.</param>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        public void InternalIndexToXY(int internalIndex, out int x, out int y)
        {
            y = internalIndex / _width;
            x = internalIndex % _width;
        }

        /// <summary>
        /// Gets the first position of the given item in this array, uses the default equalitycomparer
        /// </summary>
        /// <param name="value">The value to lookup.</param>
        /// <returns>True if the value exists; otherwise false, and the XY position is -1, -1.</returns>
        public bool XYOf(T value, out int x, out int y)
        {
            int position = Array.IndexOf(_array, value);
            if(position >= 0)
            {
                InternalIndexToXY(position, out x, out y);
                return true;
            }
            x = -1;
            y = -1;
            return false;
        }

        /// <summary>
        /// Gets the last position of the given item in this array, uses the default equalitycomparer
        /// </summary>
        /// <param name="value">The value to lookup.</param>
        /// <returns>True if the value exists; otherwise false, and the XY position is -1, -1.</returns>
        public bool LastXYOf(T value, out int x, out int y)
        {
            int position = Array.LastIndexOf(_array, value);
            if (position >= 0)
            {
                InternalIndexToXY(position, out x, out y);
                return true;
            }
            x = -1;
            y = -1;
            return false;
        }

        /// <summary>
        /// Gets the position of the first item in this array for which the given predicate returns true, iterating
        /// from (0, 0) to (Width, Height).
        /// </summary>
        /// <param name="match">The predicate to match.</param>
        /// <returns>True if a matching item is found; otherwise false, and the XY position is -1, -1.</returns>
        public bool FindXY(Predicate<T> match, out int x, out int y)
        {
            int position = Array.FindIndex(_array, match);
            if(position >= 0)
            {
                InternalIndexToXY(position, out x, out y);
                return true;
            }
            else
            {
                x = -1;
                y = -1;
                return false;
            }
        }

        /// <summary>
        /// Gets the position of the last item in this array for which the given predicate returns true, iterating
        /// from (Width - 1, Height - 1) to (0, 0)
        /// </summary>
        /// <param name="match">The predicate to match.</param>
        /// <returns>True if a matching item is found; otherwise false, and the XY position is -1, -1.</returns>
        public bool FindLastXY(Predicate<T> match, out int x, out int y)
        {
            int position = Array.FindLastIndex(_array, match);
            if (position >= 0)
            {
                InternalIndexToXY(position, out x, out y);
                return true;
            }
            else
            {
                x = -1;
                y = -1;
                return false;
            }
        }

        /// <summary>
        /// Performs a portable hash of the contents of this array.
        /// </summary>
        /// <param name="hasher">The hasher to use.</param>
        /// <returns>The result of hashing this array's contents.</returns>
        public int GetPortableHash(PortableHasher hasher)
        {
            if (hasher == null) throw new ArgumentNullException("hasher");

            return hasher.GetPortableHash(_array);
        }

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            writer.Write(ToSlowArray(false), WriteFlags.None, pt);
        }

        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            //Read the array as WriteTo wrote it (height by width) and copy it into our internal array
            T[,] slowArray = reader.Read<T[,]>(ReadFlags.None, progressTracker);
            CopyFrom(slowArray, false);
        }
    }
}
