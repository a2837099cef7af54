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
    /// A two-dimensional array that efficiently implements clearing the array to its default values
    /// using an "internal clear count" rather than by explicitly zeroing any values.
    /// </summary>
    public class FastClear2DArray<T> : IEnumerable<T>, IEnumerable, ICloneable, IGenericSerializable,
        IGenericContentDeserializable
    {
        #region Element structure
        /// <summary>
        /// A structure to represent each element in the array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Element
        {
            /// <summary>
            /// The current clear-count of this value.
            /// If this value does not match the parent array's
            /// current clear count, then it is to be implicitly
            /// considered to be "default(T)", rather than this value.
            /// </summary>
            public uint ClearCount;

            /// <summary>
            /// This element's associated T value.
            /// </summary>
            public T Value;
        }

        #endregion

        #region Variables

        /// <summary>
        /// The internal one-dimensional array used to represent
        /// this two-dimensional array.
        /// </summary>
        [Portable]
        private Element[] _array;

        /// <summary>
        /// The width of this array.
        /// (x == 0 -to- x == (Width - 1) )
        /// </summary>
        [Portable]
        private readonly int _width;

        /// <summary>
        /// The height of this array.
        /// (y == 0 -to- y == (Height - 1) )
        /// </summary>
        [Portable]
        private readonly int _height;

        /// <summary>
        /// The current clear count. Any positions with a different number
        /// than this clear count should be considered equal to the
        /// default value of T.
        /// </summary>
        [Portable]
        private uint _curClearCount;
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the width of the dynamic array. 
        /// </summary>
        public int Width
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get
            {
                return _width;
            }
        }

        /// <summary>
        /// Returns the height of the dynamic array.
        /// </summary>
        public int Height
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get
            {
                return _height;
            }
        }

        /// <summary>
        /// Returns a value stored at a specific x,y position in the logical array.
        /// Note: The physical array is stored as [y,x] for optimal memory access
        ///       patterns when varying x, but keeping y the same.
        /// </summary>
        public T this[int x, int y]
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get
            {
                int internalIndex = XYToInternalIndex( x, y );
                ref Element element = ref _array[internalIndex];
                if ( element.ClearCount < _curClearCount )
                {
                    // The value was not created since the last clear.
                    // Just return the default value for now (don't create storage).
                    return default( T );
                }
                else
                {
                    return element.Value;
                }
            }

            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            set
            {
                int internalIndex = XYToInternalIndex( x, y );
                ref Element element = ref _array[internalIndex];
                element.Value = value;
                element.ClearCount = _curClearCount;
            }
        }

        /// <summary>
        /// Equivalent to setting this[cell.X, cell.Y].
        /// </summary>
        public T this[IntVector2D cell]
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get
            {
                return this[cell.X, cell.Y];
            }

            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            set
            {
                this[cell.X, cell.Y] = value;
            }
        }

        /// <summary>
        /// Returns the internal array used to implement this data structure.
        /// The element for position x,y is found at index XYToInternalIndex(x, y).
        /// </summary>
        public Element[] InternalArray
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get
            {
                return _array;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new 2D array of specified width/height.
        /// </summary>
        public FastClear2DArray(int width, int height)
        {
            if (width < 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height < 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            long maxSize = checked(((long)width) * ((long)height));

            _width = width;
            _height = height;
            _array = new Element[maxSize];
        }

        /// <summary>
        /// Copies all data from the specified slow 2-Dimensional array.
        /// </summary>
        public FastClear2DArray(T[,] copyFrom, bool swapMajorOrder)
        {
            if ( copyFrom == null )
            {
                throw new ArgumentNullException( "copyFrom" );
            }

            long maxSize;
          
            if ( swapMajorOrder )
            {
                _width = copyFrom.GetLength( 0 );
                _height = copyFrom.GetLength( 1 );

                maxSize = checked( ( (long) _width ) * ( (long) _height ) );

                _array = new Element[maxSize];

                for ( int y=0; y<_height; y++ )
                {
                    for ( int x=0; x<_width; x++ )
                    {
                        this[x, y] = copyFrom[x, y];
                    }
                }

            }
            else
            {
                _width = copyFrom.GetLength( 1 );
                _height = copyFrom.GetLength( 0 );

                maxSize = checked( ( (long) _width ) * ( (long) _height ) );

                _array = new Element[maxSize];

                for ( int y=0; y<_height; y++ )
                {
                    for ( int x=0; x<_width; x++ )
                    {
                        this[x, y] = copyFrom[y, x];
                    }
                }
            }
        }

        /// <summary>
        /// Copies all data from the specified 2-dimensional array.
        /// </summary>
        public FastClear2DArray(FastClear2DArray<T> copyFrom)
        {
            if ( copyFrom == null )
            {
                throw new ArgumentNullException( "copyFrom" );
            }

            _width = copyFrom._width;
            _height = copyFrom._height;

            _array = new Element[copyFrom._array.Length];
            copyFrom._array.CopyTo( _array, 0 );

            _curClearCount = copyFrom._curClearCount;
        }
        #endregion

        #region (de)Serialization (Generic)
        /// <summary>
        /// A constructor to support serialization.
        /// </summary>
        [GenericConstructor]
        protected FastClear2DArray(Serialization.Generic.GenericSerialReader reader, ProgressTracker pt)
            : this( reader.Read<T[,]>(ReadFlags.None, pt), false)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Clears this array to its original default value for type T.
        /// </summary>
        public void Clear()
        {
            if ( _curClearCount < UInt32.MaxValue )
            {
                ++_curClearCount;
            }
            else
            {
                Array.Clear( _array, 0, _array.Length );
                _curClearCount = 0;
            }
        }

        /// <summary>
        /// Returns an enumerable.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for ( int y=0; y<_height; ++y )
            {
                for ( int x=0; x<_width; ++x )
                {
                    yield return this[x, y];
                }
            }
        }

        /// <summary>
        /// Returns an enumerable.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies all data from the specified array. The widths and heights of both the source
        /// and destination objects must be equal.
        /// </summary>
        public void CopyFrom(FastClear2DArray<T> sourceArray)
        {
            if ( sourceArray == null )
            {
                throw new ArgumentNullException( "sourceArray" );
            }

            if ( ( sourceArray._width != _width ) ||
                 ( sourceArray._height != _height ) )
            {
                throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
            }

            sourceArray._array.CopyTo( _array, 0 );
            _curClearCount = sourceArray._curClearCount;
        }

        /// <summary>
        /// Copies the array portion identified by range sourceX,sourceY->(sourceX+range,sourceY+range)
        /// to the specified range identified by destX, destY->(destX+range, destY+range).
        /// 
        /// The specified range must fit within the bounds of this array object, and the specified source array.
        /// 
        /// Note that the method with the range parameters is implemented more-efficiently than if the values
        /// were copied over manually, via subregionArray[x,y] = value assignments.
        /// </summary>
        public void CopyFrom(
            FastClear2DArray<T> sourceArray,
            int sourceX,
            int sourceY,
            int destX,
            int destY,
            int width,
            int height)
        {
            if ( sourceArray == null )
            {
                throw new ArgumentNullException( "sourceArray" );
            }

            if ( sourceX == 0
                && sourceY == 0
                && destX == 0
                && destY == 0
                && width == _width
                && width == sourceArray._width
                && height == _height
                && height == sourceArray._height )
            {
                sourceArray._array.CopyTo( _array, 0 );
                _curClearCount = sourceArray._curClearCount;
                return;
            }

            if ( destX < 0 ||
                 destY < 0 ||
                 ( destX + width ) > _width ||
                 ( destY + height ) > _height )
            {
                throw new ArgumentException( "Dest coordinates are out of bounds." );
            }
            if ( sourceX < 0 ||
                 sourceY < 0 ||
                 ( sourceX + width ) > sourceArray._width ||
                 ( sourceY + height ) > sourceArray._height )
            {
                throw new ArgumentException( "Source coordinates are out of bounds." );
            }

            for ( int y=0; y<height; ++y )
            {
                for ( int x=0; x<width; ++x )
                {
                    this[x + destX, y + destY] = sourceArray[x + sourceX, y + sourceY];
                }
            }
        }

        /// <summary>
        /// Copies all data from the specified slow 2-Dimensional array.
        /// </summary>
        public void CopyFrom(T[,] sourceArray, bool swapMajorOrder)
        {
            if ( sourceArray == null )
            {
                throw new ArgumentNullException( "sourceArray" );
            }

            int width;
            int height;

            if ( swapMajorOrder )
            {
                width = sourceArray.GetLength( 0 );
                height = sourceArray.GetLength( 1 );

                if ( ( width != _width ) ||
                     ( height != _height ) )
                {
                    throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
                }

                for ( int y=0; y<_height; y++ )
                {
                    for ( int x=0; x<_width; x++ )
                    {
                        this[x, y] = sourceArray[x, y];
                    }
                }

            }
            else
            {
                width = sourceArray.GetLength( 1 );
                height = sourceArray.GetLength( 0 );

                if ( ( width != _width ) ||
                     ( height != _height ) )
                {
                    throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
                }

                for ( int y=0; y<_height; y++ )
                {
                    for ( int x=0; x<_width; x++ )
                    {
                        this[x, y] = sourceArray[y, x];
                    }
                }
            }
        }


        /// <summary>
        /// Copies the array portion identified by range sourceX,sourceY->(sourceX+range,sourceY+range)
        /// to the specified range identified by destX, destY->(destX+range, destY+range).
        /// 
        /// The specified range must fit within the bounds of this array object, and the specified source array.
        /// 
        /// Note that the method with the range parameters is implemented more-efficiently than if the values
        /// were copied over manually, via subregionArray[x,y] = value assignments.
        /// </summary>
        public void CopyFrom(
            T[,] sourceArray,
            int sourceX,
            int sourceY,
            int destX,
            int destY,
            int width,
            int height,
            bool swapMajorOrder)
        {
            if ( sourceArray == null )
            {
                throw new ArgumentNullException( "sourceArray" );
            }

            if ( destX < 0 ||
                 destY < 0 ||
                 ( destX + width ) > _width ||
                 ( destY + height ) > _height )
            {
                throw new ArgumentException( "Dest coordinates are out of bounds." );
            }

            int sourceWidth;
            int sourceHeight;

            if ( swapMajorOrder )
            {
                sourceWidth = sourceArray.GetLength( 0 );
                sourceHeight = sourceArray.GetLength( 1 );

                if ( sourceX < 0 ||
                     sourceY < 0 ||
                     ( sourceX + width ) > sourceWidth ||
                     ( sourceY + height ) > sourceHeight )
                {
                    throw new ArgumentException( "Source coordinates are out of bounds." );
                }

                for ( int y=0; y<height; ++y )
                {
                    int curY = y + sourceY;
                    int curDestY = y + destY;
                    for ( int x=0; x<width; ++x )
                    {
                        int curX = x + sourceX;
                        int curDestX = x + destX;
                        this[curDestX, curDestY] = sourceArray[curX, curY];
                    }
                }
            }
            else
            {
                sourceWidth = sourceArray.GetLength( 1 );
                sourceHeight = sourceArray.GetLength( 0 );

                if ( sourceX < 0 ||
                     sourceY < 0 ||
                     ( sourceX + width ) > sourceWidth ||
                     ( sourceY + height ) > sourceHeight )
                {
                    throw new ArgumentException( "Source coordinates are out of bounds." );
                }

                for ( int y=0; y<height; ++y )
                {
                    int curY = y + sourceY;
                    int curDestY = y + destY;
                    for ( int x=0; x<width; ++x )
                    {
                        int curX = x + sourceX;
                        int curDestX = x + destX;
                        this[curDestX, curDestY] = sourceArray[curY, curX];
                    }
                }
            }
        }

        /// <summary>
        /// Copies values in this FastArray2D into the specified slow two-dimensional array.
        /// </summary>
        public void CopyTo(T[,] destArray, bool swapMajorOrder)
        {
            if ( destArray == null )
            {
                throw new ArgumentNullException( "destArray" );
            }
            
            int width;
            int height;

            if ( swapMajorOrder )
            {
                width = destArray.GetLength( 0 );
                height = destArray.GetLength( 1 );

                if ( ( width != _width ) ||
                     ( height != _height ) )
                {
                    throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
                }

                for ( int y=0; y<_height; y++ )
                {
                    for ( int x=0; x<_width; x++ )
                    {
                        destArray[x, y] = this[x, y];
                    }
                }
            }
            else
            {
                width = destArray.GetLength( 1 );
                height = destArray.GetLength( 0 );

                if ( ( width != _width ) ||
                     ( height != _height ) )
                {
                    throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
                }

                for ( int y=0; y<_height; y++ )
                {
                    for ( int x=0; x<_width; x++ )
                    {
                        destArray[y, x] = this[x, y];
                    }
                }
            }
        }

        /// <summary>
        /// Copies the specified range of this array into the specified slow 2-Dimensional array.
        /// </summary>
        public void CopyTo(
            T[,] destArray,
            int sourceX,
            int sourceY,
            int destX,
            int destY,
            int width,
            int height,
            bool swapMajorOrder)
        {
            if ( destArray == null )
            {
                throw new ArgumentNullException( "destArray" );
            }

            if ( sourceX < 0 ||
                 sourceY < 0 ||
                 ( sourceX + width ) > _width ||
                 ( sourceY + height ) > _height )
            {
                throw new ArgumentException( "Source coordinates are out of bounds." );
            }

            int destWidth;
            int destHeight;

            if ( swapMajorOrder )
            {
                destWidth = destArray.GetLength( 0 );
                destHeight = destArray.GetLength( 1 );

                if ( destX < 0 ||
                     destY < 0 ||
                     ( destX + width ) > destWidth ||
                     ( destY + height ) > destHeight )
                {
                    throw new ArgumentException( "Dest coordinates are out of bounds." );
                }

                for ( int y=0; y<height; ++y )
                {
                    int curY = y + sourceY;
                    int curDestY = y + destY;
                    for ( int x=0; x<width; ++x )
                    {
                        int curX = x + sourceX;
                        int curDestX = x + destX;
                        destArray[curDestX, curDestY] = this[curX, curY];
                    }
                }
            }
            else
            {
                destWidth = destArray.GetLength( 1 );
                destHeight = destArray.GetLength( 0 );

                if ( destX < 0 ||
                     destY < 0 ||
                     ( destX + width ) > destWidth ||
                     ( destY + height ) > destHeight )
                {
                    throw new ArgumentException( "Dest coordinates are out of bounds." );
                }
                for ( int y=0; y<height; ++y )
                {
                    int curY = y + sourceY;
                    int curDestY = y + destY;
                    for ( int x=0; x<width; ++x )
                    {
                        int curX = x + sourceX;
                        int curDestX = x + destX;
                        destArray[curDestY, curDestX] = this[curX, curY];
                    }
                }
            }
        }

        /// <summary>
        /// Returns a version of this array that represents the data in the specified
        /// physical layout.
        /// 
        /// If swapMajorOrder is "false", then the physical layout of the array is
        /// made to be T[Height, Width], otherwise T[Width, Height].
        /// </summary>
        public T[,] ToSlowArray(bool swapMajorOrder)
        {
            if ( swapMajorOrder )
            {
                T[,] returnArray = new T[_width, _height];

                for ( int y=0; y<_height; ++y )
                {
                    for ( int x=0; x<_width; ++x )
                    {
                        returnArray[x, y] = this[x, y];
                    }
                }

                return returnArray;
            }
            else
            {
                T[,] returnArray = new T[_height, _width];

                for ( int y=0; y<_height; ++y )
                {
                    for ( int x=0; x<_width; ++x )
                    {
                        returnArray[y, x] = this[x, y];
                    }
                }

                return returnArray;
            }
        }

        /// <summary>
        /// Returns a copy of this array.
        /// </summary>
        public FastClear2DArray<T> Clone()
        {
            return new FastClear2DArray<T>( this );
        }

        /// <summary>
        /// Returns a copy of this array.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Given an X and Y position, returns the index in the physical array
        /// that the XY position references. This value can be used in InternalArray to
        /// retrieve the related element directly.
        /// The methods XYToInternalIndex() and InternalIndexToXY() are canonical,
        /// so InternalIndextToXY(XYToInternalIndex(2, 1)) will result
        /// in X==2, Y==1.
        /// </summary>
        public int XYToInternalIndex(int x, int y)
        {
            return ( y * _width ) + x;
        }

        /// <summary>
        /// Given an index into the internal array, converts it back to x
        /// and y coordinates. See notes about XYToInternalIndex() for InternalIndextToXY()'s
        /// relationship.
        /// </summary>
        public void InternalIndexToXY(int internalIndex, out int x, out int y)
        {
            y = internalIndex / _width;
            x = internalIndex % _width;
        }

        /// <summary>
        /// Returns "true" if the specified value exists in this 2D array otherwise
        /// returns "false" if the specified value does not exist in this 2D array.
        /// (The value's position can be determined by the output arguments x, and y)
        /// </summary>
        public bool XYOf(T value, out int x, out int y)
        {
            int _IndexOfValue()
            {
                for ( int i = 0; i < _array.Length; i++ )
                {
                    ref Element elem = ref _array[i];
                    if ( object.Equals( 
                        ( elem.ClearCount >= _curClearCount ) ? elem.Value : default( T ),
                        value ) )
                    {
                        return i;
                    }
                }

                return -1;
            }

            int indexOfValue = _IndexOfValue();

            if ( indexOfValue >= 0 )
            {
                InternalIndexToXY( indexOfValue, out x, out y );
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
        /// Returns "true" if the specified value exists in this 2D array otherwise
        /// returns "false" if the specified value does not exist in this 2D array.
        /// (The last element with a match will be returned to the output arguments x, and y)
        /// </summary>
        public bool LastXYOf(T value, out int x, out int y)
        {
            int _LastIndexOfValue()
            {
                for ( var i = _array.Length - 1; i >= 0; --i )
                {
                    ref Element elem = ref _array[i];
                    if (Object.Equals(
                        ( elem.ClearCount >= _curClearCount ) ? elem.Value : default( T ),
                        value ) )
                    {
                        return i;
                    }
                }

                return -1;
            }

            int lastIndexOfValue = _LastIndexOfValue();

            if ( lastIndexOfValue >= 0 )
            {
                InternalIndexToXY( lastIndexOfValue, out x, out y );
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
        /// Searches for an element that matches the conditions defined by the specified predicate,
        /// and returns the XY of the first element found (if found).
        /// </summary>
        public bool FindXY(Predicate<T> match, out int x, out int y)
        {
            int _IndexOfMatch()
            {
                for ( int i = 0; i < _array.Length; i++ )
                {
                    ref Element elem = ref _array[i];
                    if ( match(
                        ( elem.ClearCount >= _curClearCount ) ? elem.Value : default( T ) ) )
                    {
                        return i;
                    }
                }

                return -1;
            }

            int indexOfMatch = _IndexOfMatch();

            if ( indexOfMatch >= 0 )
            {
                InternalIndexToXY( indexOfMatch, out x, out y );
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
        /// Searches this array for an element that matches the conditions defined by the
        /// specified predicate, and returns the index of the last match found, if found.
        /// </summary>
        public bool FindLastXY(Predicate<T> match, out int x, out int y)
        {
            int _LastIndexOfMatch()
            {
                for ( int i = _array.Length - 1; i >= 0; --i )
                {
                    ref Element elem = ref _array[i];
                    if ( match(
                        ( elem.ClearCount >= _curClearCount ) ? elem.Value : default( T ) ) )
                    {
                        return i;
                    }
                }

                return -1;
            }

            int lastIndexOfMatch = _LastIndexOfMatch();

            if ( lastIndexOfMatch >= 0 )
            {
                InternalIndexToXY( lastIndexOfMatch, out x, out y );
                return true;
            }
            else
            {
                x = -1;
                y = -1;
                return false;
            }
        }
        #endregion

        #region Portable Behavior
        /// <summary>
        /// Returns the hash for this object independently for each
        /// platform/architecture (if possible).
        /// </summary>
        /// <param name="hasher">A PortableHaser implementation to use for generating
        /// platform-independent results.</param>
        public int GetPortableHash(PortableHasher hasher)
        {
            if ( hasher == null )
            {
                throw new ArgumentNullException( "hasher" );
            }

            int startHash = 17;

            for ( int row = 0; row < _height; row++ )
            {
                for ( int col = 0; col < _width; col++ )
                {
                    startHash = (startHash * 23 ) + hasher.GetPortableHash(this[col, row]);
                }
            }

            return startHash;
        }
        #endregion

        #region (de)Serialization (Generic)
        /// <summary>
        /// Writes any required fields into the specified serialization writer.
        /// </summary>
        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            writer.Write( ToSlowArray( false ), WriteFlags.None, pt );
        }

        /// <summary>
        /// Loads the content of this resource into memory.
        /// </summary>
        void IGenericContentDeserializable.ReadContentFrom(
            GenericSerialReader reader,
            ProgressTracker progressTracker)
        {
            T[,] readValue = new T[_height, _width];
            reader.ReadContent( readValue, ReadFlags.None, progressTracker );
            CopyFrom( readValue, false );
        }
        #endregion
    };
}
