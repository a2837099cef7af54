using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.PortableHashing;
using Halfling.Geometry;

namespace Halfling.Performance
{
    /// <summary>
    /// A 3-dimensional array stored in row-major format as a single-dimensional (flat) array.
    /// </summary>
    public partial class Fast3DArray<T> : IEnumerable<T>, IEnumerable, ICloneable, IGenericSerializable, IGenericContentDeserializable
    {
        /// <summary>
        /// The array's width.
        /// </summary>
        public int Width 
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get 
            { 
                return _width; 
            }
        }

        /// <summary>
        /// The array's height.
        /// </summary>
        public int Height 
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get 
            { 
                return _height; 
            }
        }

        /// <summary>
        /// The array's depth.
        /// </summary>
        public int Depth
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _depth;
            }
        }
        
        /// <summary>
        /// Gets or sets an item via 3D indices.
        /// </summary>
        /// <param name="x">The X-component.</param>
        /// <param name="y">The Y-component.</param>
        /// <param name="z">The Z-component.</param>
        /// <returns>The item at the specified location.</returns>
        public T this[int x, int y, int z]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                int index = ((z * _height + y) * _width + x);
                return _array[index];
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                int index = ((z * _height + y) * _width + x);
                _array[index] = value;
            }
        }

        /// <summary>
        /// Gets or sets an item via a 3D cell.
        /// </summary>
        /// <param name="cell">The cell to access.</param>
        /// <returns>The item at the specified location.</returns>
        public T this[IntVector3D cell]
        {
            get
            {
                return this[cell.X, cell.Y, cell.Z];
            }
            set
            {
                this[cell.X, cell.Y, cell.Z] = value;
            }
        }

        /// <summary>
        /// Gets a reference to the array's internal representation.
        /// </summary>
        public T[] InternalArray
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _array;
            }
        }

        /// <summary>
        /// Initializes this Fast3DArray with the specified dimensions.
        /// </summary>
        /// <param name="width">The width of the array. Must be at least 0 and cannot cause the size of the array to exceed Int.MaxVaue.</param>
        /// <param name="height">The height of the array. Must be at least 0 and cannot cause the size of the array to exceed Int.MaxVaue.</param>
        /// <param name="depth">The depth of the array. Must be at least 0 and cannot cause the size of the array to exceed Int.MaxVaue.</param>
        public Fast3DArray(int width, int height, int depth)
        {
            if (width < 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height < 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            if (depth < 0)
            {
                throw new ArgumentOutOfRangeException("depth");
            }

            // This cast is used to ensure we catch an overflow exception,
            // as opposed to simply silently wrapping around and allowing
            // a memory corruption. :)
            long size = checked((long)width * height * depth);

            _width = width;
            _height = height;
            _depth = depth;
            _array = new T[size];
        }

        /// <summary>
        /// Initializes this Fast3DArray with the specified dimensions and copies the contents and dimensions of the specified 3D array.
        /// </summary>
        /// <param name="copyFrom">The 3D array to copy the contents and dimensions from.</param>
        /// <param name="swapMajorOrder">If true, the major-ordering is swapped during the constuction.</param>
        public Fast3DArray(T[,,] copyFrom, bool swapMajorOrder)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException("copyFrom");
            }

            if (swapMajorOrder)
            {
                _width = copyFrom.GetLength(0);
                _height = copyFrom.GetLength(1);
                _depth = copyFrom.GetLength(2);
                long size = checked((long)_width * _height * _depth);
                _array = new T[size];

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            this[x, y, z] = copyFrom[x, y, z];
                        }
                    }
                }
            }
            else
            {

                _width = copyFrom.GetLength(2);
                _height = copyFrom.GetLength(1);
                _depth = copyFrom.GetLength(0);
                long size = checked((long)_width * _height * _depth);
                _array = new T[size];

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            this[x, y, z] = copyFrom[z, y, x];
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Initializes this Fast3DArray with the specified dimensions and contents of the specified Fast3DArray.
        /// </summary>
        /// <param name="copyFrom">The 3D array to copy the contents and dimensions from.</param>
        public Fast3DArray(Fast3DArray<T> copyFrom)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException("copyFrom");
            }

            _width = copyFrom._width;
            _height = copyFrom._height;
            _depth = copyFrom._depth;
            _array = new T[copyFrom._array.Length];
            copyFrom._array.CopyTo(_array, 0);
        }

        /// <summary>
        /// Deserializes this Fast3DArray from the given reader.
        /// </summary>
        /// <param name="reader">The reader to deserialize from.</param>
        [GenericConstructor]
        protected Fast3DArray(GenericSerialReader reader, ProgressTracker pt)
            :this(reader.Read<T[,,]>(ReadFlags.None, pt), false)
        {
            
        }
                
        /// <summary>
        /// Clears this array and sets all elements to their defaults (typically zero).
        /// </summary>
        public void Clear()
        {
            Array.Clear(_array, 0, _array.Length);
        }
                
        /// <summary>
        /// Gets an enumerator for this Fast3DArray.
        /// </summary>
        /// <returns>An enumerator for this Fast3DArray.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            for (int z = 0; z < _depth; z++)
            {
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                    {
                        yield return this[x, y, z];
                    }
                }
            }
        }

        /// <summary>
        /// Gets an enumerator (getter of type IEnumerable) for this Fast3DArray.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the specified source array into this array, overwriting all values.
        /// This method is fast.
        /// </summary>
        /// <param name="sourceArray">The array containing the data to copy.</param>
        public void CopyFrom(Fast3DArray<T> sourceArray)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (sourceArray._width != _width ||
                sourceArray._height != _height ||
                sourceArray._depth != _depth)
            {
                throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
            }

            sourceArray._array.CopyTo(_array, 0);
        }

        /// <summary>
        /// Copies values from the source array into this array, overwriting all values.
        /// You can use this function to copy only certain subportions of the array.
        /// </summary>
        /// <param name="sourceArray">The source array containing the data to copy.</param>
        /// <param name="sourceX">The X-coordinate within the source array to begin copying at.</param>
        /// <param name="sourceY">The Y-coordinate within the source array to begin copying at.</param>
        /// <param name="sourceZ">The Z-coordinate within the source array to begin copying at.</param>
        /// <param name="destX">The X-coordinate within this array to begin copying to.</param>
        /// <param name="destY">The Y-coordinate within this array to begin copying to.</param>
        /// <param name="destZ">The Z-coordinate within this array to begin copying to.</param>
        /// <param name="width">The width from within the source array to copy.</param>
        /// <param name="height">The length from within the source array to copy.</param>
        /// <param name="depth">The depth from within the source array to copy.</param>
        public void CopyFrom(Fast3DArray<T> sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (sourceX == 0 && sourceY == 0 && sourceZ == 0 &&
                destX == 0 && destY == 0 && destZ == 0 &&
                width == _width && width == sourceArray._width &&
                height == _height && height == sourceArray._height &&
                depth == _depth && depth == sourceArray._depth)
            {
                sourceArray._array.CopyTo(_array, 0);
            }

            if (destX < 0 || destY < 0 || destZ < 0 || destX + width > _width || destY + height > _height || destZ + depth > _depth)
            {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }

            if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height || sourceZ + depth > sourceArray._depth)
            {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            for (int z = 0; z < depth; z++)
            {
                int ySourceIndex = (sourceZ + z) * sourceArray._height;
                int yDestIndex = (destZ + z) * _height;

                for (int y = 0; y < height; y++)
                {
                    int xSourceIndex = (ySourceIndex + sourceY + y) * sourceArray._width + sourceX;
                    int xDestIndex = (yDestIndex + destY + y) * _width + destX;

                    Array.Copy(sourceArray._array, xSourceIndex, _array, xDestIndex, width);
                }
            }
        }

        /// <summary>
        /// Copies the specified source array into this array, overwriting all values.
        /// This method is fast only if the major ordering of your source array matches the major ordering of this Fast3DArray.
        /// </summary>
        /// <param name="sourceArray">The multidimensional array containing the data to copy.</param>
        /// /// <param name="swapMajorOrder">If true, the major-ordering will be swapped while writing.</param>
        public void CopyFrom(T[,,] sourceArray, bool swapMajorOrder)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (swapMajorOrder)
            {
                int width = sourceArray.GetLength(0);
                int height = sourceArray.GetLength(1);
                int depth = sourceArray.GetLength(2);

                if (width != _width || height != _height || depth != _depth)
                {
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
                }

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            this[x, y, z] = sourceArray[x, y, z];
                        }
                    }
                }
            }
            else
            {
                int width = sourceArray.GetLength(2);
                int height = sourceArray.GetLength(1);
                int depth = sourceArray.GetLength(0);

                if (width != _width || height != _height || depth != _depth)
                {
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
                }

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            this[x, y, z] = sourceArray[z, y, x];
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies values from the source array into this array, overwriting all values.
        /// You can use this function to copy only certain subportions of the array.
        /// </summary>
        /// <param name="sourceArray">The source array containing the data to copy.</param>
        /// <param name="sourceX">The X-coordinate within the source array to begin copying at.</param>
        /// <param name="sourceY">The Y-coordinate within the source array to begin copying at.</param>
        /// <param name="sourceZ">The Z-coordinate within the source array to begin copying at.</param>
        /// <param name="destX">The X-coordinate within this array to begin copying to.</param>
        /// <param name="destY">The Y-coordinate within this array to begin copying to.</param>
        /// <param name="destZ">The Z-coordinate within this array to begin copying to.</param>
        /// <param name="width">The width from within the source array to copy.</param>
        /// <param name="height">The length from within the source array to copy.</param>
        /// <param name="depth">The depth from within the source array to copy.</param>
        /// <param name="swapMajorOrder">If true, the major-ordering will be swapped during the copy.</param>
        public void CopyFrom(T[,,] sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder)
        {
            if (sourceArray == null)
            {
                throw new ArgumentNullException("sourceArray");
            }

            if (destX < 0 || destY < 0 || destZ < 0 || destX + width > _width || destY + height > _height || destZ + depth > _depth)
            {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }

            if (swapMajorOrder)
            {
                int sourceWidth = sourceArray.GetLength(0);
                int sourceHeight = sourceArray.GetLength(1);
                int sourceDepth = sourceArray.GetLength(2);

                if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > sourceWidth || sourceY + height > sourceHeight || sourceZ + depth > sourceDepth)
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; z++)
                {
                    int sourceZ_ = z + sourceZ;
                    int destZ_ = z + destZ;

                    for (int y = 0; y < height; y++)
                    {
                        int sourceY_ = y + sourceY;
                        int destY_ = y + destY;

                        for (int x = 0; x < width; x++)
                        {
                            int sourceX_ = x + sourceX;
                            int destX_ = x + destX;
                            this[destX_, destY_, destZ_] = sourceArray[sourceX_, sourceY_, sourceZ_];
                        }
                    }
                }
            }
            else
            {
                int sourceDepth = sourceArray.GetLength(2);
                int sourceHeight = sourceArray.GetLength(1);
                int sourceWidth = sourceArray.GetLength(0);

                if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > sourceDepth || sourceY + height > sourceHeight || sourceZ + depth > sourceWidth)
                {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; z++)
                {
                    int sourceZ_ = z + sourceZ;
                    int destZ_ = z + destZ;

                    for (int y = 0; y < height; y++)
                    {
                        int sourceY_ = y + sourceY;
                        int destY_ = y + destY;

                        for (int x = 0; x < width; x++)
                        {
                            int sourceX_ = x + sourceX;
                            int destX_ = x + destX;
                            this[destX_, destY_, destZ_] = sourceArray[sourceZ_, sourceY_, sourceX_];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the contents from this array to the destination array. 
        /// This method is fast only if the major ordering of the destination array matches the major ordering of this Fast3DArray.
        /// </summary>
        /// <param name="destArray">The destination array.</param>
        /// <param name="swapMajorOrder">If true, the major-ordering will be swapped while reading.</param>
        public void CopyTo(T[,,] destArray, bool swapMajorOrder)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException("destArray");
            }

            if (swapMajorOrder)
            {
                int width = destArray.GetLength(0);
                int height = destArray.GetLength(1);
                int depth = destArray.GetLength(2);

                if (width != _width || height != _height || depth != _depth)
                {
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
                }

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            destArray[x, y, z] = this[x, y, z];
                        }
                    }
                }
            }
            else
            {
                int width = destArray.GetLength(2);
                int height = destArray.GetLength(1);
                int depth = destArray.GetLength(0);

                if (width != _width || height != _height || depth != _depth)
                {
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
                }

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            destArray[z, y, x] = this[x, y, z];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the contents from this array to the destination array.
        /// You can use this function to copy only certain subportions of the array.
        /// </summary>
        /// <param name="destArray">The destination array.</param>
        /// <param name="sourceX">The X-coordinate within this array to begin copying at.</param>
        /// <param name="sourceY">The Y-coordinate within this array to begin copying at.</param>
        /// <param name="sourceZ">The Z-coordinate within this array to begin copying at.</param>
        /// <param name="destX">The X-coordinate within the destination array to begin copying to.</param>
        /// <param name="destY">The Y-coordinate within the destination array to begin copying to.</param>
        /// <param name="destZ">The Z-coordinate within the destination array to begin copying to.</param>
        /// <param name="width">The width from within this array to copy.</param>
        /// <param name="height">The length from within this array to copy.</param>
        /// <param name="depth">The depth from within this array to copy.</param>
        /// <param name="swapMajorOrder">If true, the major-ordering will be swapped during the copy.</param>
        public void CopyTo(T[,,] destArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder)
        {
            if (destArray == null)
            {
                throw new ArgumentNullException("destArray");
            }

            if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > _width || sourceY + height > _height || sourceZ + depth > _depth)
            {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            if (swapMajorOrder)
            {
                int destWidth = destArray.GetLength(0);
                int destHeight = destArray.GetLength(1);
                int destDepth = destArray.GetLength(2);

                if (destX < 0 || destY < 0 || destZ < 0 || destX + width > destWidth || destY + height > destHeight || destZ + depth > destDepth)
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; z++)
                {
                    int sourceZ_ = z + sourceZ;
                    int destZ_ = z + destZ;

                    for (int y = 0; y < height; y++)
                    {
                        int sourceY_ = y + sourceY;
                        int destY_ = y + destY;

                        for (int x = 0; x < width; x++)
                        {
                            int sourceX_ = x + sourceX;
                            int destX_ = x + destX;
                            destArray[destX_, destY_, destZ_] = this[sourceX_, sourceY_, sourceZ_];
                        }
                    }
                }
            }
            else
            {
                int destDepth = destArray.GetLength(2);
                int destHeight = destArray.GetLength(1);
                int destWidth = destArray.GetLength(0);

                if (destX < 0 || destY < 0 || destZ < 0 || destX + width > destDepth || destY + height > destHeight || destZ + depth > destWidth)
                {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; z++)
                {
                    int sourceZ_ = z + sourceZ;
                    int destZ_ = z + destZ;

                    for (int y = 0; y < height; y++)
                    {
                        int sourceY_ = y + sourceY;
                        int destY_ = y + destY;

                        for (int x = 0; x < width; x++)
                        {
                            int sourceX_ = x + sourceX;
                            int destX_ = x + destX;
                            destArray[destZ_, destY_, destX_] = this[sourceX_, sourceY_, sourceZ_];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts this Fast3DArray (typically of dimensions [depth * height * width]) into a slower multidimensional array of dimensions [width, height, depth].
        /// You can pass a value to specify whether or not the major order is swapped during the operation.
        /// </summary>
        /// <param name="swapMajorOrder">Indicates whether the major order is swapped during the operation.</param>
        /// <returns>A three-dimensional array created from the data in this array.</returns>
        public T[,,] ToSlowArray(bool swapMajorOrder)
        {
            if (swapMajorOrder)
            {
                T[,,] result = new T[_width, _height, _depth];

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            result[x, y, z] = this[x, y, z];
                        }
                    }
                }

                return result;
            }
            else
            {
                T[,,] result = new T[_depth, _height, _width];

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            result[z, y, x] = this[x, y, z];
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Clones this Fast3DArray.
        /// </summary>
        /// <returns>
        /// A deep copy of the current System.Array object.
        /// </returns>
        public Fast3DArray<T> Clone()
        {
            return new Fast3DArray<T>(this);
        }

        /// <summary>
        /// Clones the Fast3DArray.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Converts the specified X-Y-Z cell coordinate to the internal flat-array index.
        /// </summary>
        /// <param name="x">The X-coordinate to convert.</param>
        /// <param name="y">The Y-coordinate to convert.</param>
        /// <param name="z">The Z-coordinate to convert.</param>
        /// <returns>The flat-array index of the specified cell coordinate.</returns>
        public int XYZToInternalIndex(int x, int y, int z)
        {
            return (z * _height + y) * _width + x;
        }

        /// <summary>
        /// Converts the specified internal flat-array index into an X-Y-Z cell coordinate.
        /// </summary>
        /// <param name="internalIndex">The internal flat-array index to convert.</param>
        /// <param name="x">The X-coordinate of the specified flat-array index.</param>
        /// <param name="y">The Y-coordinate of the specified flat-array index.</param>
        /// <param name="z">The Z-coordinate of the specified flat-array index.</param>
        public void InternalIndexToXYZ(int internalIndex, out int x, out int y, out int z)
        {
            x = internalIndex % _width;
            internalIndex /= _width;
            y = internalIndex % _height;
            z = internalIndex / _height;
        }

        /// <summary>
        /// Finds the X-Y-Z cell of the specified object.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <param name="x">The X-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="y">The Y-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="z">The Z-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <returns>
        /// True if the item was found and false otherwise.
        /// </returns>
        public bool XYZOf(T value, out int x, out int y, out int z)
        {
            int indexFound = Array.IndexOf(_array, value);
            if (indexFound >= 0)
            {
                InternalIndexToXYZ(indexFound, out x, out y, out z);
                return true;
            }
            else
            {
                x = -1;
                y = -1;
                z = -1;
                return false;
            }
        }

        /// <summary>
        /// Finds the last X-Y-Z cell of the specified object.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <param name="x">The X-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="y">The Y-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="z">The Z-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <returns>
        /// True if the item was found and false otherwise.
        /// </returns>
        public bool LastXYZOf(T value, out int x, out int y, out int z)
        {
            int indexFound = Array.LastIndexOf(_array, value);
            if (indexFound >= 0)
            {
                InternalIndexToXYZ(indexFound, out x, out y, out z);
                return true;
            }
            else
            {
                x = -1;
                y = -1;
                z = -1;
                return false;
            }
        }

        /// <summary>
        /// Finds the X-Y-Z cell of the specified object using the specified callback to match the elements.
        /// </summary>
        /// <param name="match">The callback to use to match the elements.</param>
        /// <param name="x">The X-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="y">The Y-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="z">The Z-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <returns>
        /// True if the item was found and false otherwise.
        /// </returns>
        public bool FindXYZ(Predicate<T> match, out int x, out int y, out int z)
        {
            int indexFound = Array.FindIndex(_array, match);
            if (indexFound >= 0)
            {
                InternalIndexToXYZ(indexFound, out x, out y, out z);
                return true;
            }
            else
            {
                x = -1;
                y = -1;
                z = -1;
                return false;
            }
        }

        /// <summary>
        /// Finds the last X-Y-Z cell of the specified object using the specified callback to match the elements.
        /// </summary>
        /// <param name="match">The callback to use to match the elements.</param>
        /// <param name="x">The X-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="y">The Y-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <param name="z">The Z-coordinate where the item was found; otherwise -1 if the item was not found.</param>
        /// <returns>
        /// True if the item was found and false otherwise.
        /// </returns>
        public bool FindLastXYZ(Predicate<T> match, out int x, out int y, out int z)
        {
            int indexFound = Array.FindLastIndex(_array, match);
            if (indexFound >= 0)
            {
                InternalIndexToXYZ(indexFound, out x, out y, out z);
                return true;
            }
            else
            {
                x = -1;
                y = -1;
                z = -1;
                return false;
            }
        }

        /// <summary>
        /// Gets a portable hashcode of this Fast3DArray's contents.
        /// </summary>
        /// <param name="hasher">
        /// The PortableHasher to use to which calls HashInt32 per element in this array.
        /// </param>
        /// <returns>
        /// A CPU- and OS-independent hashcode of the elements in this array.
        /// </returns>
        public int GetPortableHash(PortableHasher hasher)
        {
            if (hasher == null)
            {
                throw new ArgumentNullException("hasher");
            }

            return hasher.GetPortableHash(_array);
        }

        /// <summary>
        /// Writes the content to the specified generic serial writer.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            writer.Write(ToSlowArray(false), WriteFlags.None, pt);
        }

        /// <summary>
        /// Reads the object contents from the specified serial reader.
        /// The object already exists.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            T[,,] temp = new T[_depth, _height, _width];
            reader.ReadContent(temp, ReadFlags.None, progressTracker);
            CopyFrom(temp, false);
        }
    }
}
