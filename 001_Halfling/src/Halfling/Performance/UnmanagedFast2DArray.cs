using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Halfling.Performance
{
    /// <summary>
    /// A 2D array of generic unmanaged elements. This array type is somewhat faster than built-in managed arrays (using T[,] instead of T[][]).<para />
    /// Note that this array only supports unmanaged types, and is not thread-safe.
    /// </summary>
    public partial class UnmanagedFast2DArray<T> : IDisposable, IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable where T : unmanaged
    {
        #region Public Fields

        // width and height in elements
        public int Width { [MethodImpl( MethodImplOptions.AggressiveInlining )] get => _width; }
        public int Height { [MethodImpl( MethodImplOptions.AggressiveInlining )] get => _height; }

        #endregion Public Fields

        #region Public Indexers

        // gets or returns a reference to an element
        public ref T this[IntVector2D cell] { [MethodImpl( MethodImplOptions.AggressiveInlining )] get => ref this[cell.X, cell.Y]; }
        public unsafe T* InternalArray { [MethodImpl( MethodImplOptions.AggressiveInlining )] get => _array; }
        #endregion Public Indexers

        #region Public Constructors

        /// <summary>
        /// Create a new Fast2DArray with the specified width and height in elements.
        /// </summary>
        public unsafe UnmanagedFast2DArray( int width, int height )
        {
            if ( width < 0 )
                throw new ArgumentOutOfRangeException( "width" );
            if ( height < 0 )
                throw new ArgumentOutOfRangeException( "height" );

            _width = width;
            _height = height;

            int size = checked( width * height * sizeof( T ) );

            // allocate unmanaged memory - make sure to free it later by calling dispose() or finalizing!
            _array = (T*) Marshal.AllocHGlobal( size );
        }

        /// <summary>
        /// Create a new Fast2DArray with the same height, width and elements as the specified array.
        /// swapMajorOrder determines if the constructed array should have its major order swapped. Arrays in C# use row-major order.
        /// </summary>
        public unsafe UnmanagedFast2DArray( T[,] copyFrom, bool swapMajorOrder )
        {
            if ( copyFrom == null )
                throw new ArgumentNullException( "copyFrom" );

            int size;
            if ( swapMajorOrder )
            {
                _width = copyFrom.GetLength( 0 );
                _height = copyFrom.GetLength( 1 );

                size = checked( _width * _height * sizeof( T ) );

                // allocate unmanaged memory - make sure to free it later by calling dispose() or finalizing!
                _array = (T*) Marshal.AllocHGlobal( size );

                // copy all items from the source, handling major order swaps
                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        this[x, y] = copyFrom[x, y];
                    }
                }
            }
            else
            {
                _width = copyFrom.GetLength( 1 );
                _height = copyFrom.GetLength( 0 );

                size = checked( _width * _height * sizeof( T ) );

                // allocate unmanaged memory - make sure to free it later by calling dispose() or finalizing!
                _array = (T*) Marshal.AllocHGlobal( size );

                // copy all items from the source
                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        this[x, y] = copyFrom[y, x];
                    }
                }
            }
        }

        /// <summary>
        /// Returns a deep copy of the specified Fast2DArray.
        /// </summary>
        public unsafe UnmanagedFast2DArray( UnmanagedFast2DArray<T> copyFrom )
        {
            if ( copyFrom == null )
                throw new ArgumentNullException( "copyFrom" );

            _width = copyFrom._width;
            _height = copyFrom._height;

            int size = checked( _width * _height * sizeof( T ) );

            // allocate unmanaged memory - make sure to free it later by calling dispose() or finalizing!
            _array = (T*) Marshal.AllocHGlobal( size );

            // copy all items from the source
            Unsafe.CopyBlock( _array, copyFrom._array, (uint) size );
        }

        [GenericConstructor]
        protected UnmanagedFast2DArray( GenericSerialReader reader, ProgressTracker pt )
            : this( reader.Read<T[,]>( ReadFlags.None, pt ), false )
        {
        }

        ~UnmanagedFast2DArray()
        {
            // make sure memory is freed
            Dispose();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Clear the array by setting all elements to zero or default/null.
        /// </summary>
        public unsafe void Clear()
        {
            int size = _width * _height * sizeof( T );
            Unsafe.InitBlock( _array, 0, (uint) size );
        }

        public IEnumerator<T> GetEnumerator()
        {
            for ( int y = 0; y < _height; ++y )
            {
                for ( int x = 0; x < _width; ++x )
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
        /// Sets every element in the array so that it is a deep copy of the specified array. The arrays dimensions
        /// must be the same. The sourceArray argument must not be null.
        /// </summary>
        public unsafe void CopyFrom( UnmanagedFast2DArray<T> sourceArray )
        {
            if ( sourceArray == null )
                throw new ArgumentNullException( "sourceArray" );

            if ( sourceArray._width != _width || sourceArray._height != _height )
                throw new ArgumentException( "The width and height of the specified array must be identical to this Fast2DArray." );

            int size = _width * _height * sizeof( T );
            Unsafe.CopyBlock( _array, sourceArray._array, (uint) size );
        }

        /// <summary>
        /// Writes a specific region from the specified array into a region within this array. dest array can be identical to the source array.
        /// </summary>
        public unsafe void CopyFrom( UnmanagedFast2DArray<T> sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height )
        {
            if ( sourceArray == null )
                throw new ArgumentNullException( "sourceArray" );

            // update whole array?
            if ( sourceX == 0 && sourceY == 0 && destX == 0 && destY == 0 && width == _width && width == sourceArray._width && height == _height && height == sourceArray._height )
            {
                int size = width * height * sizeof( T );
                Unsafe.CopyBlock( _array, sourceArray._array, (uint) size );
                return;
            }

            // out of bounds check
            if ( destX < 0 || destY < 0 || destX + width > _width || destY + height > _height )
                throw new ArgumentException( "Dest coordinates are out of bounds." );

            // out of bounds check
            if ( sourceX < 0 || sourceY < 0 || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height )
                throw new ArgumentException( "Source coordinates are out of bounds." );

            for ( int i = 0; i < height; ++i )
            {
                // copy bottom-up when copying downwards within the same array so source rows are read before being overwritten
                int y = ( sourceArray == this && destY > sourceY ) ? height - 1 - i : i;
                int curRow = ( sourceY + y ) * sourceArray._width + sourceX;
                int curRow2 = ( destY + y ) * _width + destX;
                int rowSize = width * sizeof( T );
                Buffer.MemoryCopy( sourceArray._array + curRow, _array + curRow2, rowSize, rowSize );
            }
        }

        /// <summary>
        /// Sets every element in this array from the specified array. The arrays dimensions must be the same.
        /// </summary>
        public void CopyFrom( T[,] sourceArray, bool swapMajorOrder )
        {
            if ( sourceArray == null )
                throw new ArgumentNullException( "sourceArray" );

            // .NET stores multidimensional array elements in row major order. For example, the first row is stored sequentially,
            // followed by all the items of the second row, followed by all the items of the third row, and so on. See:
            // https://stackoverflow.com/questions/31284619/net-multidimensional-array-major-order
            if ( swapMajorOrder )
            {
                int width = sourceArray.GetLength( 0 );
                int height = sourceArray.GetLength( 1 );

                // validate dimensions
                if ( width != _width || height != _height )
                    throw new ArgumentException( "The width and height of the specified array must be identical to this Fast2DArray." );

                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        this[x, y] = sourceArray[x, y];
                    }
                }
            }
            else
            {
                int width = sourceArray.GetLength( 1 );
                int height = sourceArray.GetLength( 0 );

                // validate dimensions
                if ( width != _width || height != _height )
                    throw new ArgumentException( "The width and height of the specified array must be identical to this Fast2DArray." );

                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        this[x, y] = sourceArray[y, x];
                    }
                }
            }

        }

        /// <summary>
        /// Writes a specific region from the specified array into a region within this array.
        /// </summary>
        public void CopyFrom( T[,] sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder )
        {
            if ( sourceArray == null )
                throw new ArgumentNullException( "sourceArray" );

            // out of bounds check
            if ( destX < 0 || destY < 0 || destX + width > _width || destY + height > _height )
                throw new ArgumentException( "Dest coordinates are out of bounds." );

            // swap major order? for example if you are writing to a texture managed by the GPU, you would specify true, because CPU and GPU textures store items using a different major order...
            if ( swapMajorOrder )
            {
                int srcWidth = sourceArray.GetLength( 0 );
                int srcHeight = sourceArray.GetLength( 1 );

                // out of bounds check
                if ( sourceX < 0 || sourceY < 0 || sourceX + width > srcWidth || sourceY + height > srcHeight )
                    throw new ArgumentException( "Source coordinates are out of bounds." );

                for ( int y2 = 0; y2 < height; ++y2 )
                {
                    int srcIndexY = y2 + sourceY;
                    int destIndexY = y2 + destY;

                    for ( int x2 = 0; x2 < width; ++x2 )
                    {
                        int srcIndexX = x2 + sourceX;
                        int destIndexX = x2 + destX;
                        this[destIndexX, destIndexY] = sourceArray[srcIndexX, srcIndexY];
                    }
                }
            }
            else
            {
                int srcWidth = sourceArray.GetLength( 1 );
                int srcHeight = sourceArray.GetLength( 0 );

                // out of bounds check
                if ( sourceX < 0 || sourceY < 0 || sourceX + width > srcWidth || sourceY + height > srcHeight )
                    throw new ArgumentException( "Source coordinates are out of bounds." );

                for ( int y2 = 0; y2 < height; ++y2 )
                {
                    int srcIndexY = y2 + sourceY;
                    int destIndexY = y2 + destY;

                    for ( int x2 = 0; x2 < width; ++x2 )
                    {
                        int srcIndexX = x2 + sourceX;
                        int destIndexX = x2 + destX;
                        this[destIndexX, destIndexY] = sourceArray[srcIndexY, srcIndexX];
                    }
                }
            }
        }

        /// <summary>
        /// Copies our array into the specified array, overwriting elements. The arrays must have identically sized dimensions.
        /// swapMajorOrder determines if the copy operation should transpose the destination array. In image manipulation, you
        /// should generally specify true.
        /// </summary>
        public void CopyTo( T[,] destArray, bool swapMajorOrder )
        {
            if ( destArray == null )
                throw new ArgumentNullException( "destArray" );

            if ( swapMajorOrder )
            {
                int width = destArray.GetLength( 0 );
                int height = destArray.GetLength( 1 );

                // validate dimensions
                if ( width != _width || height != _height )
                    throw new ArgumentException( "The width and height of the specified array must be identical to this Fast2DArray." );

                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        destArray[x, y] = this[x, y];
                    }
                }
            }
            else
            {
                int width = destArray.GetLength( 1 );
                int height = destArray.GetLength( 0 );

                // validate dimensions
                if ( width != _width || height != _height )
                    throw new ArgumentException( "The width and height of the specified array must be identical to this Fast2DArray." );

                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        destArray[y, x] = this[x, y];
                    }
                }
            }
        }

        /// <summary>
        /// Copies a specific region in this array and copies it into the specified array.
        /// swapMajorOrder determines if the copy operation should transpose the destination array. In image manipulation, you
        /// should generally specify true.
        /// </summary>
        public void CopyTo( T[,] destArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder )
        {
            if ( destArray == null )
                throw new ArgumentNullException( "destArray" );

            // out of bounds check
            if ( sourceX < 0 || sourceY < 0 || sourceX + width > _width || sourceY + height > _height )
                throw new ArgumentException( "Source coordinates are out of bounds." );

            // swap major order? for example if you are reading from a texture managed by the GPU, you would specify true, because CPU and GPU textures store items using a different major order...
            if ( swapMajorOrder )
            {
                int destWidth = destArray.GetLength( 0 );
                int destHeight = destArray.GetLength( 1 );

                // out of bounds check
                if ( destX < 0 || destY < 0 || destX + width > destWidth || destY + height > destHeight )
                    throw new ArgumentException( "Dest coordinates are out of bounds." );

                for ( int y2 = 0; y2 < height; ++y2 )
                {
                    int srcIndexY = y2 + sourceY;
                    int destIndexY = y2 + destY;

                    for ( int x2 = 0; x2 < width; ++x2 )
                    {
                        int srcIndexX = x2 + sourceX;
                        int destIndexX = x2 + destX;
                        destArray[destIndexX, destIndexY] = this[srcIndexX, srcIndexY];
                    }
                }
            }
            else
            {
                int destWidth = destArray.GetLength( 1 );
                int destHeight = destArray.GetLength( 0 );

                // out of bounds check
                if ( destX < 0 || destY < 0 || destX + width > destWidth || destY + height > destHeight )
                    throw new ArgumentException( "Dest coordinates are out of bounds." );

                for ( int y2 = 0; y2 < height; ++y2 )
                {
                    int srcIndexY = y2 + sourceY;
                    int destIndexY = y2 + destY;

                    for ( int x2 = 0; x2 < width; ++x2 )
                    {
                        int srcIndexX = x2 + sourceX;
                        int destIndexX = x2 + destX;
                        destArray[destIndexY, destIndexX] = this[srcIndexX, srcIndexY];
                    }
                }
            }
        }

        /// <summary>
        /// Returns a slow 2D array, which is a deep copy of this 2D array.
        /// </summary>
        public T[,] ToSlowArray( bool swapMajorOrder )
        {
            if ( swapMajorOrder )
            {
                var rval = new T[_width, _height];

                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        rval[x, y] = this[x, y];
                    }
                }

                return rval;
            }
            else
            {
                var rval = new T[_height, _width];

                for ( int y = 0; y < _height; ++y )
                {
                    for ( int x = 0; x < _width; ++x )
                    {
                        rval[y, x] = this[x, y];
                    }
                }

                return rval;
            }
        }

        /// <summary>
        /// Clone this FastArray.
        /// </summary>
        public UnmanagedFast2DArray<T> Clone()
        {
            return new UnmanagedFast2DArray<T>( this );
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public int XYToInternalIndex( int x, int y )
        {
            return ( y * _width + x );
        }

        /// <summary>
        /// Converts an index into our internally managed array to XY coordinates.
        /// </summary>
        public void InternalIndexToXY( int internalIndex, out int x, out int y )
        {
            y = internalIndex / _width;
            x = internalIndex % _width;
        }

        /// <summary>
        /// Returns the location of the value in the array that equalled this one.
        /// </summary>
        public bool XYOf( T value, out int x, out int y )
        {
            for ( y = 0; y < _height; ++y )
            {
                for ( x = 0; x < _width; ++x )
                {
                    if ( EqualityComparer<T>.Default.Equals( this[x, y], value ) )
                        return true;
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        public bool LastXYOf( T value, out int x, out int y )
        {
            for ( y = _height - 1; y >= 0; --y )
            {
                for ( x = _width - 1; x >= 0; --x )
                {
                    if ( EqualityComparer<T>.Default.Equals( this[x, y], value ) )
                        return true;
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        public bool FindXY( Predicate<T> match, out int x, out int y )
        {
            if ( match == null )
                throw new ArgumentNullException( "match" );

            for ( y = 0; y < _height; ++y )
            {
                for ( x = 0; x < _width; ++x )
                {
                    if ( match( this[x, y] ) )
                        return true;
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        public bool FindLastXY( Predicate<T> match, out int x, out int y )
        {
            if ( match == null )
                throw new ArgumentNullException( "match" );

            for ( y = _height - 1; y >= 0; --y )
            {
                for ( x = _width - 1; x >= 0; --x )
                {
                    if ( match( this[x, y] ) )
                        return true;
                }
            }

            x = -1;
            y = -1;
            return false;
        }

        public int GetPortableHash( PortableHasher hasher )
        {
            if ( hasher == null )
                throw new ArgumentNullException( "hasher" );

            int hashCode = 17;

            for ( int y = 0; y < _height; ++y )
            {
                for ( int x = 0; x < _width; ++x )
                {
                    unchecked
                    {
                        hashCode = ( hashCode * 23 ) + hasher.GetPortableHash( this[x, y] );
                    }
                }
            }

            return hashCode;
        }

        void IGenericSerializable.WriteTo( GenericSerialWriter writer, ProgressTracker pt )
        {
            writer.Write( ToSlowArray( false ), WriteFlags.None, pt );
        }

        void IGenericContentDeserializable.ReadContentFrom( GenericSerialReader reader, ProgressTracker progressTracker )
        {
            T[,] newArray = new T[_height, _width];
            reader.ReadContent( newArray, ReadFlags.None, progressTracker );
            CopyFrom( newArray, false );
        }

        #endregion Public Methods
    }
}
