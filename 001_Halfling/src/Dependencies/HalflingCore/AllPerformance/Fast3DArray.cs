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
    /// A better performing version of the 3D array than C#'s built in jagged arrays.
    /// Provides similar interfaces to jagged arrays.
    /// </summary>
    /// <typeparam name="T">The type of the array.</typeparam>
    public partial class Fast3DArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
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
        /// The depth of this array.
        /// </summary>
        public int Depth { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _depth; }

        /// <summary>
        /// The indexer override to access this array.
        /// </summary>
        /// <param name="x">The x position of the cell to get or set.</param>
        /// <param name="y">The y position of the cell to get or set.</param>
        /// <param name="z">The z position of the cell to get or set.</param>
        /// <returns></returns>
        public ref T this[int x, int y, int z]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                Debug.Assert(x >= 0 && x < _width);
                Debug.Assert(y >= 0 && y < _height);
                Debug.Assert(z >= 0 && z < _depth);

                int index = (z * _height + y) * _width + x;
                return ref _array[index];

            }
        }

        /// <summary>
        /// The indexer override to access this array.
        /// </summary>
        /// <param name="cell">The cell position to get or set.</param>
        /// <returns></returns>
        public ref T this[IntVector3D cell]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return ref this[cell.X, cell.Y, cell.Z];
            }
        }

        /// <summary>
        /// Gets the internal array for this 3d array.
        /// Use arrays for this at your own peril; unless
        /// you are sure you know what you are doing, use the
        /// indexer override.
        /// </summary>
        public T[] InternalArray { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _array; }

        /// <summary>
        /// Constructor for this 3D array.
        /// </summary>
        /// <param name="width">The width of this array.</param>
        /// <param name="height">The height of this array.</param>
        /// <param name="depth">The depth of this array.</param>
        public Fast3DArray(int width, int height, int depth)
        {
            if (width < 0) throw new ArgumentOutOfRangeException("width");
            if (height < 0) throw new ArgumentOutOfRangeException("height");
            if (depth < 0) throw new ArgumentOutOfRangeException("depth");

            long product = checked((long)width * (long)height * (long)depth);

            _width = width;
            _height = height;
            _depth = depth;
            _array = new T[product];
        }

        /// <summary>
        /// Constructor for this 3D array.
        /// </summary>
        /// <param name="copyFrom">The jagged array to copy from.</param>
        public Fast3DArray(T[,,] copyFrom, bool swapMajorOrder)
        {
            if (copyFrom == null) throw new ArgumentNullException("copyFrom");

            if(swapMajorOrder)
            {
                _width = copyFrom.GetLength(0);
                _height = copyFrom.GetLength(1);
                _depth = copyFrom.GetLength(2);
                long product = checked((long)_width * (long)_height * (long)_depth);

                _array = new T[product];

                //Write the contents of the other array into ours
                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            this[x, y, z] = copyFrom[x, y, z];
                    }
                }
            }
            else
            {
                _width = copyFrom.GetLength(2);
                _height = copyFrom.GetLength(1);
                _depth = copyFrom.GetLength(0);
                long product = checked((long)_width * (long)_height * (long)_depth);

                _array = new T[product];

                //Write the contents of the other array into ours
                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            this[x, y, z] = copyFrom[z, y, x];
                    }
                }
            }
        }

        /// <summary>
        /// Constructor for this 3D array.
        /// Performs a deep copy of data in the other array.
        /// </summary>
        /// <param name="copyFrom">The fast array to copy from.</param>
        public Fast3DArray(Fast3DArray<T> copyFrom)
        {
            if (copyFrom == null) throw new ArgumentNullException("copyFrom");

            _width = copyFrom._width;
            _height = copyFrom._height;
            _depth = copyFrom._depth;

            _array = new T[copyFrom._array.Length];
            copyFrom._array.CopyTo(_array, 0);

        }

        /// <summary>
        /// Construcor for generic serialization.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <param name="pt">The progress tracker.</param>
        [GenericConstructor]
        protected Fast3DArray(GenericSerialReader reader, ProgressTracker pt)
            : this(reader.Read<T[,,]>(ReadFlags.None, pt), false)
        { }

        /// <summary>
        /// Releases references to all of the elements in this array.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_array, 0, _array.Length);
        }

        /// <summary>
        /// Iterates over each item in this array, starting at (0, 0, 0), going to (Width - 1, 0, 0),
        /// starting a new line and continuting to iterate at (0, 1, 0), etc. until (Width - 1, Height - 1, Depth - 1).
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            for (int z = 0; z < _depth; z++)
            {
                for (int y = 0; y < _height; y++)
                {
                    for (int x = 0; x < _width; x++)
                        yield return this[x, y, z];
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the contents of the given Fast3DArray into the internal array.
        /// Result is a deep copy.
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        public void CopyFrom(Fast3DArray<T> sourceArray)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");
            if (sourceArray._width != _width || sourceArray._height != _height || sourceArray._depth != _depth)
                throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

            sourceArray._array.CopyTo(_array, 0);
        }

        /// <summary>
        /// Copies the contents of the given Fast3DArray into the internal array,
        /// using Array.Copy for speed boosts. Result is a deep copy.
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        /// <param name="sourceX">The source X coordinate.</param>
        /// <param name="sourceY">The source Y coordinate.</param>
        /// <param name="sourceZ">The source Z coordinate.</param>
        /// <param name="destX">The destination X coordinate.</param>
        /// <param name="destY">The destination Y coordinate.</param>
        /// <param name="destZ">The destination Z coordinate.</param>
        /// <param name="width">The width of the copy area.</param>
        /// <param name="height">The height of the copy area.</param>
        /// <param name="depth">The depth of the copy area.</param>
        public void CopyFrom(Fast3DArray<T> sourceArray, int sourceX, int sourceY, int sourceZ,
            int destX, int destY, int destZ, int width, int height, int depth)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");

            if (sourceX == 0 && sourceY == 0 && sourceZ == 0 &&
                destX == 0 && destY == 0 && destZ == 0 &&
                width == _width && width == sourceArray._width && 
                height == _height && height == sourceArray._height &&
                depth == _depth && depth == sourceArray._depth)
            {
                sourceArray._array.CopyTo(_array, 0);
                return;
            }

            //Validate dest coords
            if (destX < 0 || destY < 0 || destZ < 0 || destX + width > _width || destY + height > _height || destZ + depth > _depth)
                throw new ArgumentException("Dest coordinates are out of bounds.");
            //Validate source coords
            if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || 
                sourceX + width > sourceArray._width || sourceY + height > sourceArray._height ||
                sourceZ + depth > sourceArray._depth)
                throw new ArgumentException("Source coordinates are out of bounds.");

            for(int z = 0; z < depth; z++)
            {
                int srcDepth = (sourceZ + z) * sourceArray._height;
                int destDepth = (destZ + z) * _height;

                for (int y = 0; y < height; y++)
                {
                    int srcRow = (srcDepth + (sourceY + y)) * sourceArray._width + sourceX;
                    int destRow = (destDepth + (destY + y)) * _width + destX;

                    //Copy the row
                    Array.Copy(sourceArray._array, srcRow, _array, destRow, width);
                }
            }
        }

        /// <summary>
        /// Copies the contents of the specified jagged array into the internal array.
        /// Result is a deep copy
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        public void CopyFrom(T[,,] sourceArray, bool swapMajorOrder)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");


            if (swapMajorOrder)
            {
                int width = sourceArray.GetLength(0);
                int height = sourceArray.GetLength(1);
                int depth = sourceArray.GetLength(2);

                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                //Write the contents of the other array into ours
                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            this[x, y, z] = sourceArray[x, y, z];
                    }
                }
            }
            else
            {
                int width = sourceArray.GetLength(2);
                int height = sourceArray.GetLength(1);
                int depth = sourceArray.GetLength(0);

                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                //Write the contents of the other array into ours
                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            this[x, y, z] = sourceArray[z, y, x];
                    }
                }
            }

            
        }

        /// <summary>
        /// Copies the contents of the given jagged 3D array into the internal array.
        /// Result is a deep copy.
        /// </summary>
        /// <param name="sourceArray">The array to copy from.</param>
        /// <param name="sourceX">The source X coordinate.</param>
        /// <param name="sourceY">The source Y coordinate.</param>
        /// <param name="sourceZ">The source Z coordinate.</param>
        /// <param name="destX">The destination X coordinate.</param>
        /// <param name="destY">The destination Y coordinate.</param>
        /// <param name="destZ">The destination Z coordinate.</param>
        /// <param name="width">The width of the copy area.</param>
        /// <param name="height">The height of the copy area.</param>
        /// <param name="depth">The depth of the copy area.</param>
        public void CopyFrom(T[,,] sourceArray, int sourceX, int sourceY, int sourceZ,
            int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");

            //Validate dest coords
            if (destX < 0 || destY < 0 || destZ < 0 || destX + width > _width || destY + height > _height || destZ + depth > _depth)
                throw new ArgumentException("Dest coordinates are out of bounds.");

            if(swapMajorOrder)
            {
                int sourceWidth = sourceArray.GetLength(0);
                int sourceHeight = sourceArray.GetLength(1);
                int sourceDepth = sourceArray.GetLength(2);

                //Validate source coords
                if (sourceX < 0 || sourceY < 0 || sourceZ < 0 ||
                    sourceX + width > sourceWidth || sourceY + height > sourceHeight ||
                    sourceZ + depth > sourceDepth)
                    throw new ArgumentException("Source coordinates are out of bounds.");

                for(int copyZ = 0; copyZ < depth; copyZ++)
                {
                    int srcDepth = copyZ + sourceZ;
                    int destDepth = copyZ + destZ;

                    for(int copyY = 0; copyY < height; copyY++)
                    {
                        int srcRow = copyY + sourceY;
                        int destRow = copyY + destY;

                        for(int copyX = 0; copyX < width; copyX++)
                        {
                            int srcColumn = copyX + sourceX;
                            int destColumn = copyX + destX;

                            this[destColumn, destRow, destDepth] = sourceArray[srcColumn, srcRow, srcDepth];
                        }
                    }
                }
            }
            else
            {
                int sourceWidth = sourceArray.GetLength(2);
                int sourceHeight = sourceArray.GetLength(1);
                int sourceDepth = sourceArray.GetLength(0);

                //Validate source coords
                if (sourceX < 0 || sourceY < 0  || sourceZ < 0 || 
                    sourceX + width > sourceWidth || sourceY + height > sourceHeight ||
                    sourceZ + depth > sourceDepth)
                    throw new ArgumentException("Source coordinates are out of bounds.");

                for (int copyZ = 0; copyZ < depth; copyZ++)
                {
                    int srcDepth = copyZ + sourceZ;
                    int destDepth = copyZ + destZ;

                    for (int copyY = 0; copyY < height; copyY++)
                    {
                        int srcRow = copyY + sourceY;
                        int destRow = copyY + destY;

                        for (int copyX = 0; copyX < width; copyX++)
                        {
                            int srcColumn = copyX + sourceX;
                            int destColumn = copyX + destX;

                            this[destColumn, destRow, destDepth] = sourceArray[srcDepth, srcRow, srcColumn];
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Copies to the specified jagged array.
        /// </summary>
        /// <param name="destArray">The destination jagged 3d array.</param>
        public void CopyTo(T[,,] destArray, bool swapMajorOrder)
        {
            if (destArray == null) throw new ArgumentNullException("destArray");

            if (swapMajorOrder)
            {
                int width = destArray.GetLength(0);
                int height = destArray.GetLength(1);
                int depth = destArray.GetLength(2);

                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                //Write our contents into the other array
                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            destArray[x, y, z] = this[x, y, z];
                    }
                }
            }
            else
            {
                int width = destArray.GetLength(2);
                int height = destArray.GetLength(1);
                int depth = destArray.GetLength(0);

                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                //Write our contents into the other array
                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            destArray[z, y, x] = this[x, y, z];
                    }
                }
            }

            
        }

        /// <summary>
        /// Copies a region of this array into the given jagged 3D array.
        /// </summary>
        /// <param name="destArray">The array to copy to.</param>
        /// <param name="sourceX">The source X coordinate.</param>
        /// <param name="sourceY">The source Y coordinate.</param>
        /// <param name="sourceZ">The source Z coordinate.</param>
        /// <param name="destX">The destination X coordinate.</param>
        /// <param name="destY">The destination Y coordinate.</param>
        /// <param name="destZ">The destination Z coordinate.</param>
        /// <param name="width">The width of the copy area.</param>
        /// <param name="height">The height of the copy area.</param>
        /// <param name="depth">The depth of the copy area.</param>
        public void CopyTo(T[,,] destArray, int sourceX, int sourceY, int sourceZ,
            int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder)
        {
            if (destArray == null) throw new ArgumentNullException("destArray");

            //Validate source coords
            if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > _width || sourceY + height > _height || sourceZ + depth > _depth)
                throw new ArgumentException("Source coordinates are out of bounds.");

            if(swapMajorOrder)
            {
                int destWidth = destArray.GetLength(0);
                int destHeight = destArray.GetLength(1);
                int destDepth = destArray.GetLength(2);

                //Validate dest coords
                if (destX < 0 || destY < 0 || destZ < 0 || 
                    destX + width > destWidth || destY + height > destHeight || destZ + depth > destDepth)
                    throw new ArgumentException("Dest coordinates are out of bounds.");

                for (int copyZ = 0; copyZ < depth; copyZ++)
                {
                    int srcDepth = copyZ + sourceZ;
                    int destLayer = copyZ + destZ;

                    for (int copyY = 0; copyY < height; copyY++)
                    {
                        int srcRow = copyY + sourceY;
                        int destRow = copyY + destY;

                        for (int copyX = 0; copyX < width; copyX++)
                        {
                            int srcColumn = copyX + sourceX;
                            int destColumn = copyX + destX;

                            destArray[destColumn, destRow, destLayer] = this[srcColumn, srcRow, srcDepth];
                        }
                    }
                }
            }
            else
            {
                int destWidth = destArray.GetLength(2);
                int destHeight = destArray.GetLength(1);
                int destDepth = destArray.GetLength(0);

                //Validate dest coords
                if (destX < 0 || destY < 0 || destZ < 0 ||
                    destX + width > destWidth || destY + height > destHeight || destZ + depth > destDepth)
                    throw new ArgumentException("Dest coordinates are out of bounds.");

                for (int copyZ = 0; copyZ < depth; copyZ++)
                {
                    int srcDepth = copyZ + sourceZ;
                    int destLayer = copyZ + destZ;

                    for (int copyY = 0; copyY < height; copyY++)
                    {
                        int srcRow = copyY + sourceY;
                        int destRow = copyY + destY;

                        for (int copyX = 0; copyX < width; copyX++)
                        {
                            int srcColumn = copyX + sourceX;
                            int destColumn = copyX + destX;

                            destArray[destLayer, destRow, destColumn] = this[srcColumn, srcRow, srcDepth];
                        }
                    }
                }
            }

            

        }


        /// <summary>
        /// Converts to a jagged 3D array. Beware that the results of C#'s multidimensional arrays
        /// are very badly organized in memory and unsafe to index into directly!
        /// </summary>
        /// <returns>A jagged 3D array with the same contents as this Fast3DArray.</returns>
        public T[,,] ToSlowArray(bool swapMajorOrder)
        {
            if(swapMajorOrder)
            {
                var array = new T[_width, _height, _depth];

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            array[x, y, z] = this[x, y, z];
                    }
                }

                return array;
            }
            else
            {
                var array = new T[_depth, _height, _width];

                for (int z = 0; z < _depth; z++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                            array[z, y, x] = this[x, y, z];
                    }
                }

                return array;
            }
        }

        /// <summary>
        /// Clones this array. Performs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this array.</returns>
        public Fast3DArray<T> Clone()
        {
            return new Fast3DArray<T>(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Converts the given XYZ position to an internal index that can be used
        /// with InternalArray.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="z">The z position.</param>
        /// <returns>The internal index for these coordinates that can be used with the internal array.</returns>
        public int XYZToInternalIndex(int x, int y, int z)
        {
            return (z * _height + y) * _width + x;
        }

        /// <summary>
        /// Converts the given internal index into XYZ coordinates.
        /// </summary>
        /// <param name="internalIndex">An index used internally by InternalArray.</param>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="z">The z position.</param>
        public void InternalIndexToXYZ(int internalIndex, out int x, out int y, out int z)
        {
            x = internalIndex % _width;
            internalIndex /= _width;
            y = internalIndex % _height;
            z = internalIndex / _height;
        }

        /// <summary>
        /// Gets the first position of the given item in this array, uses the default equalitycomparer
        /// </summary>
        /// <param name="value">The value to lookup.</param>
        /// <returns>True if the value exists; otherwise false, and the XYZ position is -1, -1, -1.</returns>
        public bool XYZOf(T value, out int x, out int y, out int z)
        {
            int position = Array.IndexOf(_array, value);
            if (position >= 0)
            {
                InternalIndexToXYZ(position, out x, out y, out z);
                
                return true;
            }
            x = -1;
            y = -1;
            z = -1;
            return false;
        }

        /// <summary>
        /// Gets the last position of the given item in this array, uses the default equalitycomparer
        /// </summary>
        /// <param name="value">The value to lookup.</param>
        /// <returns>True if the value exists; otherwise false, and the XYZ position is -1, -1, -1.</returns>
        public bool LastXYZOf(T value, out int x, out int y, out int z)
        {
            int position = Array.LastIndexOf(_array, value);
            if (position >= 0)
            {
                InternalIndexToXYZ(position, out x, out y, out z);
                return true;
            }
            x = -1;
            y = -1;
            z = -1;
            return false;
        }

        /// <summary>
        /// Gets the position of the first item in this array for which the given predicate returns true, iterating
        /// from (0, 0, 0) to (Width, Height, Depth).
        /// </summary>
        /// <param name="match">The predicate to match.</param>
        /// <returns>True if a matching item is found; otherwise false, and the XYZ position is -1, -1, -1.</returns>
        public bool FindXYZ(Predicate<T> match, out int x, out int y, out int z)
        {
            int position = Array.FindIndex(_array, match);
            if (position >= 0)
            {
                InternalIndexToXYZ(position, out x, out y, out z);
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
        /// Gets the position of the last item in this array for which the given predicate returns true, iterating
        /// from (Width - 1, Height - 1, Depth - 1) to (0, 0, 0)
        /// </summary>
        /// <param name="match">The predicate to match.</param>
        /// <returns>True if a matching item is found; otherwise false, and the XYZ position is -1, -1, -1.</returns>
        public bool FindLastXYZ(Predicate<T> match, out int x, out int y, out int z)
        {
            int position = Array.FindLastIndex(_array, match);
            if (position >= 0)
            {
                InternalIndexToXYZ(position, out x, out y, out z);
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
            T[,,] slowArray = reader.Read<T[,,]>(ReadFlags.None, progressTracker);

            //Copy the read contents into our internal array in the written order
            CopyFrom(slowArray, false);
        }
    }
}
