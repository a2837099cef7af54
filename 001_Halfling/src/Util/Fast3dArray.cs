using System;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System.Runtime.CompilerServices;
using Halfling.PortableHashing;
using System.Collections;
using System.Collections.Generic;
using Halfling.Math;

namespace Halfling.Performance {
    /// <summary>
    /// Easier to use and faster version of using a three dimensional array as an array with a constant width, height and depth.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class Fast3DArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable {
        /// <summary>
        /// Gets the width of the 3d array.
        /// </summary>
        /// <value>The width.</value>
        public int Width {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get {
                return _width;
            }
        }

        /// <summary>
        /// Gets the height of the 3d array. 
        /// </summary>
        /// <value>The height.</value>
        public int Height {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get {
                return _height;
            }
        }

        public int Depth {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get {
                return _depth;
            }
        }

        /// <summary>
        /// Returns a reference to the item at the specified coordinate. Returned by ref for optimal setting and getting.
        ///	Most common major axis order.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public ref T this[int x, int y, int z] {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref _array[(z * _height + y) * _width + x];
        }

        public ref T this[IntVector3D cell] {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get => ref this[ cell.X, cell.Y, cell.Z ];
        }

        /// <summary>
        /// InternalArray. Note that this row major orders in depth->y->x.
        /// </summary>
        /// <value>The internal array.</value>
        public T[] InternalArray {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get {
                return _array;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Fast3DArray{T}"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="depth">The depth.</param>
        public Fast3DArray(int width, int height, int depth) {
            if (width < 0)
                throw new ArgumentOutOfRangeException(nameof(width));
            if (height < 0)
                throw new ArgumentOutOfRangeException(nameof(height));
            if (depth < 0)
                throw new ArgumentOutOfRangeException(nameof(depth));

            // Throw exception if size is too large. Size is too large if the length doesn't fit in an integer e.g. > Int32.MaxValue
            long size = checked((long)width * height * depth);
            _width = width;
            _height = height;
            _depth = depth;
            _array = new T[size];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Fast3DArray{T}"/> class that copies from an existing 3d array.
        /// </summary>
        /// <param name="copyFrom">The array to copy from.</param>
        public Fast3DArray(T[,,] copyFrom, bool swapMajorOrder) {
            if (copyFrom == null)
                throw new ArgumentNullException(nameof(copyFrom));

            if (swapMajorOrder) {
                _width = copyFrom.GetLength(0);
                _height = copyFrom.GetLength(1);
                _depth = copyFrom.GetLength(2);
                long size = checked((long)_width * _height * _depth);
                _array = new T[size];

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            this[x, y, z] = copyFrom[x, y, z];
                        }
                    }
                }
            }
            else {
                _width = copyFrom.GetLength(2);
                _height = copyFrom.GetLength(1);
                _depth = copyFrom.GetLength(0);
                long size = checked((long)_width * _height * _depth);
                _array = new T[size];

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            this[x, y, z] = copyFrom[z, y, x];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Fast3DArray{T}"/> class that copies from an existing 3d array.
        /// </summary>
        /// <param name="copyFrom">The array to copy from.</param>
        public Fast3DArray(Fast3DArray<T> copyFrom) {
            if (copyFrom == null)
                throw new ArgumentNullException(nameof(copyFrom));

            this._width = copyFrom._width;
            this._height = copyFrom._height;
            this._depth = copyFrom._depth;
            this._array = new T[copyFrom._array.Length];
            copyFrom._array.CopyTo(_array, 0);
        }

        /// <summary>
        /// Used by serialization.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="pt"></param>
        [GenericConstructor]
        protected Fast3DArray( GenericSerialReader reader, ProgressTracker pt ) : this( reader.Read<T[,,]>( ReadFlags.None, pt ), false) { }

        /// <summary>
        /// Sets all elements to Default.
        /// </summary>
        public void Clear() {
            Array.Clear(_array, 0, _array.Length);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator() {
            for (int z = 0; z < _depth; ++z) {
                for (int y = 0; y < _height; ++y) {
                    for (int x = 0; x < _width; ++x) {
                        yield return this[x, y, z];
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the elements from the specified array. The dimension of the specified array must be the same as this array or an ArgumentException will be thrown.
        /// </summary>
        /// <param name="sourceArray">The source array.</param>
        public void CopyFrom(Fast3DArray<T> sourceArray) {
            if (sourceArray == null)
                throw new ArgumentNullException(nameof(sourceArray));
            if (sourceArray._width != _width || sourceArray._height != _height || sourceArray._depth != _depth)
                throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

            sourceArray._array.CopyTo(_array, 0);
        }

        /// <summary>
        /// Copies the specified source array to this array.
        /// </summary>
        /// <param name="sourceArray">The source array.</param>
        /// <param name="sourceX">The source x.</param>
        /// <param name="sourceY">The source y.</param>
        /// <param name="sourceZ">Source z.</param>
        /// <param name="destX">The dest x.</param>
        /// <param name="destY">The dest y.</param>
        /// <param name="destZ">Dest z.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="depth">Depth.</param>
        public void CopyFrom(Fast3DArray<T> sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth) {
            if (sourceArray == null)
                throw new ArgumentNullException(nameof(sourceArray));

            // If the array sizes are the same and the coords are 0, do an optimized Array.Copy.
            if (sourceX == 0 && sourceY == 0 && sourceZ == 0
                && destX == 0 && destY == 0 && destZ == 0
                && width == _width && width == sourceArray._width && height == _height && height == sourceArray._height && depth == _depth && depth == sourceArray._depth) {
                sourceArray._array.CopyTo(_array, 0);
                return;
            }

            if (destX < 0 || destY < 0 || destZ < 0
                || destX + width > _width || destY + height > _height || destZ + depth > _depth) {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }
            if (sourceX < 0 || sourceY < 0 || sourceZ < 0
                || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height || sourceZ + depth > sourceArray._depth) {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            for (int z = 0; z < depth; ++z) {
                int sourceIndexZ = (sourceZ + z) * sourceArray._height;
                int destIndexZ = (destZ + z) * _height;
                for (int y = 0; y < height; ++y) {
                    int sourceIndex = ((sourceIndexZ + (sourceY + y)) * sourceArray._width) + sourceX;
                    int destIndex = ((destIndexZ + (destY + y)) * _width) + destX;
                    Array.Copy(sourceArray._array, sourceIndex, _array, destIndex, width);
                }
            }
        }

        public void CopyFrom(T[,,] sourceArray, bool swapMajorOrder) {
            if (sourceArray == null)
                throw new ArgumentNullException(nameof(sourceArray));

            if (swapMajorOrder) {
                int width = sourceArray.GetLength(0);
                int height = sourceArray.GetLength(1);
                int depth = sourceArray.GetLength(2);
                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            this[x, y, z] = sourceArray[x, y, z];
                        }
                    }
                }
            }
            else {
                int width = sourceArray.GetLength(2);
                int height = sourceArray.GetLength(1);
                int depth = sourceArray.GetLength(0);
                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            this[x, y, z] = sourceArray[z, y, x];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the specified source array to this array.
        /// </summary>
        /// <param name="sourceArray">The source array.</param>
        /// <param name="sourceX">The source x.</param>
        /// <param name="sourceY">The source y.</param>
        /// <param name="sourceZ">Source z.</param>
        /// <param name="destX">The dest x.</param>
        /// <param name="destY">The dest y.</param>
        /// <param name="destZ">Dest z.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="depth">Depth of the array.</param>
        /// <param name="swapMajorOrder">If set to <c>true</c>, the major order will be swapped, so that sourceArray[depth, y, x] is switched with sourceArray[x, y, depth].</param>
        public void CopyFrom(T[,,] sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder) {
            if (sourceArray == null)
                throw new ArgumentNullException(nameof(sourceArray));

            if (destX < 0 || destY < 0 || destZ < 0
                || destX + width > _width || destY + height > _height || destZ + depth > _depth) {
                throw new ArgumentException("Dest coordinates are out of bounds.");
            }

            if (swapMajorOrder) {
                int xMaxLength = sourceArray.GetLength(0);
                int yMaxLength = sourceArray.GetLength(1);
                int zMaxLength = sourceArray.GetLength(2);

                if (sourceX < 0 || sourceY < 0 || sourceZ < 0
                || sourceX + width > xMaxLength || sourceY + height > yMaxLength || sourceZ + depth > zMaxLength) {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; ++z) {
                    int sourcez = z + sourceZ;
                    int destz = z + destZ;
                    for (int y = 0; y < height; ++y) {
                        int sourcey = y + sourceY;
                        int desty = y + destY;
                        for (int x = 0; x < width; ++x) {
                            int sourcex = x + sourceX;
                            int destx = x + destX;
                            this[destx, desty, destz] = sourceArray[sourcex, sourcey, sourcez];
                        }
                    }
                }
            }
            else {
                int zMaxLength = sourceArray.GetLength(0);
                int yMaxLength = sourceArray.GetLength(1);
                int xMaxLength = sourceArray.GetLength(2);

                if (sourceX < 0 || sourceY < 0 || sourceZ < 0
                || sourceX + width > xMaxLength || sourceY + height > yMaxLength || sourceZ + depth > zMaxLength) {
                    throw new ArgumentException("Source coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; ++z) {
                    int sourcez = z + sourceZ;
                    int destz = z + destZ;
                    for (int y = 0; y < height; ++y) {
                        int sourcey = y + sourceY;
                        int desty = y + destY;
                        for (int x = 0; x < width; ++x) {
                            int sourcex = x + sourceX;
                            int destx = x + destX;
                            this[destx, desty, destz] = sourceArray[sourcez, sourcey, sourcex];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies this array to specified destination array, using X, Y as width then height.
        /// </summary>
        /// <param name="destArray">The destination array.</param>
        public void CopyTo(T[,,] destArray, bool swapMajorOrder) {
            if (destArray == null)
                throw new ArgumentNullException(nameof(destArray));

            if (swapMajorOrder) {
                int width = destArray.GetLength(0);
                int height = destArray.GetLength(1);
                int depth = destArray.GetLength(2);
                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            destArray[x, y, z] = this[x, y, z];
                        }
                    }
                }
            }
            else {
                int width = destArray.GetLength(2);
                int height = destArray.GetLength(1);
                int depth = destArray.GetLength(0);
                if (width != _width || height != _height || depth != _depth)
                    throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            destArray[z, y, x] = this[x, y, z];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies this array to specified destination array, using X, Y as width then height.
        /// </summary>
        /// <param name="destArray">The destination array.</param>
        /// <param name="sourceX">The source x.</param>
        /// <param name="sourceY">The source y.</param>
        /// <param name="sourceZ"></param>
        /// <param name="destX">The dest x.</param>
        /// <param name="destY">The dest y.</param>
        /// <param name="destZ">Dest z.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="depth"></param>
        public void CopyTo(T[,,] destArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder) {
            if (destArray == null)
                throw new ArgumentNullException(nameof(destArray));

            if (sourceX < 0 || sourceY < 0 || sourceZ < 0
                || sourceX + width > _width || sourceY + height > _height || sourceZ + depth > _depth) {
                throw new ArgumentException("Source coordinates are out of bounds.");
            }

            if (swapMajorOrder) {
                int xMaxLength = destArray.GetLength(0);
                int yMaxLength = destArray.GetLength(1);
                int zMaxLength = destArray.GetLength(2);

                if (destX < 0 || destY < 0 || destZ < 0
                || destX + width > xMaxLength || destY + height > yMaxLength || destZ + depth > zMaxLength) {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; ++z) {
                    int sourcez = z + sourceZ;
                    int destz = z + destZ;
                    for (int y = 0; y < height; ++y) {
                        int sourcey = y + sourceY;
                        int desty = y + destY;
                        for (int x = 0; x < width; ++x) {
                            int sourcex = x + sourceX;
                            int destx = x + destX;
                            destArray[destx, desty, destz] = this[sourcex, sourcey, sourcez];
                        }
                    }
                }
            }
            else {
                int zMaxLength = destArray.GetLength(2);
                int yMaxLength = destArray.GetLength(1);
                int xMaxLength = destArray.GetLength(0);

                if (destX < 0 || destY < 0 || destZ < 0
                || destX + width > zMaxLength || destY + height > yMaxLength || destZ + depth > xMaxLength) {
                    throw new ArgumentException("Dest coordinates are out of bounds.");
                }

                for (int z = 0; z < depth; ++z) {
                    int sourcez = z + sourceZ;
                    int destz = z + destZ;
                    for (int y = 0; y < height; ++y) {
                        int sourcey = y + sourceY;
                        int desty = y + destY;
                        for (int x = 0; x < width; ++x) {
                            int sourcex = x + sourceX;
                            int destx = x + destX;
                            destArray[destz, desty, destx] = this[sourcex, sourcey, sourcez];
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns a 3D array (slow). It is recommended to use indexers where possible.
        ///	If the swap major order is enabled, the 3d array is [x,y,z] instead of [z,y,x]
        /// </summary>
        /// <returns></returns>
        public T[,,] ToSlowArray(bool swapMajorOrder) {
            if (swapMajorOrder) {
                T[,,] array = new T[Width, Height, Depth];

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            array[x, y, z] = this[x, y, z];
                        }
                    }
                }
                return array;
            }
            else {
                T[,,] array = new T[Depth, Height, Width];

                for (int z = 0; z < _depth; ++z) {
                    for (int y = 0; y < _height; ++y) {
                        for (int x = 0; x < _width; ++x) {
                            array[z, y, x] = this[x, y, z];
                        }
                    }
                }
                return array;
            }
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns></returns>
        public Fast3DArray<T> Clone() {
            return new Fast3DArray<T>(this);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        object ICloneable.Clone() {
            return Clone();
        }

        /// <summary>
        /// Returns corresponding index of this array's internal array. Good for passing to our other libraries,
        ///	with flatly stored arrays
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public int XYZToInternalIndex(int x, int y, int z) {
            return (z * _height + y) * _width + x;
        }

        /// <summary>
        /// Takes an internal index to our internal arrays and gets our X, Y, Z index out of it.
        /// </summary>
        /// <param name="internalIndex"></param>
        /// <returns></returns>
        public void InternalIndexToXYZ(int internalIndex, out int x, out int y, out int z) {
            x = internalIndex % _width;
            internalIndex /= _width;
            y = internalIndex % _height;
            z = internalIndex / _height;
        }

        /// <summary>
        /// Returns the index of the first occurrence of an object in an array (using the default equality comparer).
        ///	Wrapper for .NET Arrays.IndexOf.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool XYZOf(T value, out int x, out int y, out int z) {
            int index = Array.IndexOf<T>(_array, value);
            if (index >= 0) {
                InternalIndexToXYZ(index, out x, out y, out z);
                return true;
            }
            x = y = z = -1;
            return false;
        }

        /// <summary>
        /// Returns the index of the last occurrence of an object in an array (using the default equality comparer).
        ///	Wrapper for .NET Arrays.LastIndexOf.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool LastXYZOf(T value, out int x, out int y, out int z) {
            int index = Array.LastIndexOf(_array, value);
            if (index >= 0) {
                InternalIndexToXYZ(index, out x, out y, out z);
                return true;
            }
            x = y = z = -1;
            return false;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence within the entire System.Array.
        ///	Wrapper for .NET Arrays.FindIndex.
        /// </summary>
        /// <param name="match"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool FindXYZ(Predicate<T> match, out int x, out int y, out int z) {
            int index = Array.FindIndex(_array, match);
            if (index >= 0) {
                InternalIndexToXYZ(index, out x, out y, out z);
                return true;
            }
            x = y = z = -1;
            return false;
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the last occurrence within the entire System.Array.
        ///	Wrapper for .NET Arrays.FindLastIndex.
        /// </summary>
        /// <param name="match"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool FindLastXYZ(Predicate<T> match, out int x, out int y, out int z) {
            int index = Array.FindLastIndex(_array, match);
            if (index >= 0) {
                InternalIndexToXYZ(index, out x, out y, out z);
                return true;
            }
            x = y = z = -1;
            return false;
        }

        /// <summary>
        /// Gets the portable hash.
        /// </summary>
        /// <param name="hasher">The hasher.</param>
        /// <returns></returns>
        public int GetPortableHash(PortableHasher hasher) {
            if (hasher == null)
                throw new ArgumentNullException(nameof(hasher));

            return hasher.GetPortableHash(_array);
        }

        #region IGenericSerializable Members

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt) {
            writer.Write( ToSlowArray( false ), WriteFlags.None, pt );
        }

        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker) {
            T[,,] array = new T[_depth, _height, _width];
            reader.ReadContent( array, ReadFlags.None, progressTracker );
            CopyFrom( array, false );
        }
        #endregion
    }
}
