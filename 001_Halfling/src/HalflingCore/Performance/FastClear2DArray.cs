using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Performance
{
    /// <summary>
    /// An analog to a two-dimensional array that can be cleared in constant time.
    /// </summary>
	public partial class FastClear2DArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
	{
		#region Properties
		/// <summary>
		/// Gets the width of this FastClear2DArray.
		/// </summary>
		public int Width { [MethodImpl(MethodImplOptions.AggressiveInlining )] get { return _width; } }

		/// <summary>
		/// Gets the height of this FastClear2DArray.
		/// </summary>
		public int Height { [MethodImpl( MethodImplOptions.AggressiveInlining )] get { return _height; } }

		/// <summary>
		/// Gets or sets the item at a specified (x, y) location in this FastClear2DArray.
		/// Invalid coordinates cause undefined behavior.
		/// </summary>
		public T this[int x, int y]
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get
			{
				System.Diagnostics.Debug.Assert( x >= 0 && x < _width );
				System.Diagnostics.Debug.Assert( y >= 0 && y < _height );
				int internalIndex = XYToInternalIndex( x, y );
				ref var elem = ref _array[ internalIndex ];
				if( elem.ClearCount < _curClearCount )
				{
					return default( T );
				}
				return elem.Value;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set
			{
				System.Diagnostics.Debug.Assert( x >= 0 && x < _width );
				System.Diagnostics.Debug.Assert( y >= 0 && y < _height );
				int internalIndex = XYToInternalIndex( x, y );
				ref var elem = ref _array[ internalIndex ];
				elem.Value = value;
				elem.ClearCount = _curClearCount;
			}
		}

		/// <summary>
		/// Gets or sets the item at a specified IntVector2D location in this FastClear2DArray.
		/// Invalid coordinates cause undefined behavior.
		/// </summary>
		public T this[ IntVector2D cell ]
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return this[ cell.X, cell.Y ]; }
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set { this[ cell.X, cell.Y ] = value; }
		}

		// Unlike the other properties, this one is "internal" in the sense that it may not use the same major ordering as the methods.
		// Indexing is done as: internalIndex = ( y * width + x )
		// So that X is the minor axis.
		// Do not use this for things like computing XY positions. Use the InternalIndexToXY and XYToInternalIndex functions.
		// This is mostly meant to allow for really fast comparisons with other FastClear2DArray<T>s that
		// are also internal.
		/// <summary>
		/// Gets the internal array being used by this FC2DA.
		/// </summary>
		public Element[] InternalArray { [MethodImpl( MethodImplOptions.AggressiveInlining )] get { return _array; } }
		#endregion

		#region Constructor
		/// <summary>
		/// Constructs a new fast-clear 2d array with the specified width and height.
		/// </summary>
		public FastClear2DArray( int width, int height )
		{
			if( width < 0 ) throw new ArgumentOutOfRangeException( "width" );
			if( height < 0 ) throw new ArgumentOutOfRangeException( "height" );
			// we just need to make sure width * height doesn't overflow the int32...
			// just use a checked ctx
			long numItems = checked( (long)width * (long)height );
			this._width = width;
			this._height = height;
			this._array = new Element[ numItems ];
		}

		/// <summary>
		/// Constructs a new fast-clear 2d array with the same width, height,
		/// and internal array layout of the specified fast-clear 2d array.
		/// </summary>
		public FastClear2DArray( FastClear2DArray<T> copyFrom )
		{
			if( copyFrom == null ) throw new ArgumentNullException( "copyFrom" );
			this._width = copyFrom._width;
			this._height = copyFrom._height;
			this._array = new Element[ copyFrom._array.Length ];
			copyFrom._array.CopyTo( _array, 0 );
			this._curClearCount = copyFrom._curClearCount;
		}

		/// <summary>
		/// Constructs a new fast-clear 2d array, copying all data from the specified
		/// rectangular T[,] array. If swapMajorOrder is false, then the array is read from
		/// left-to-right, top-to-bottom, in terms of the underlying array indexing (so index [0,0] is the
		/// top-left-most element, [0,1] is the element that is one to the right of the top-left-most element, and so on).
		/// If swapMajorOrder is true, then the array is read top-to-bottom, left-to-right (so index [0,0] is the
		/// top-left-most element, [1,0] is the element that is one directly below the top-left-most element, and so on).
		/// </summary>
		public FastClear2DArray( T[,] copyFrom, bool swapMajorOrder )
		{
			if( copyFrom == null ) throw new ArgumentNullException( "copyFrom" );
			if( swapMajorOrder )
			{
				this._width = copyFrom.GetLength( 0 );
				this._height = copyFrom.GetLength( 1 );
				// we just need to make sure width * height doesn't overflow the int32...
				// just use a checked ctx
				long numItems = checked( (long)this._width * (long)this._height );
				this._array = new Element[ numItems ];
				for( int y = 0; y < _height; y++ )
				{
					for( int x = 0; x < _width; x++ )
					{
						this[ x, y ] = copyFrom[ x, y ];
					}
				}
			}
			else
			{
				this._width = copyFrom.GetLength( 1 );
				this._height = copyFrom.GetLength( 0 );
				// we just need to make sure width * height doesn't overflow the int32...
				// just use a checked ctx
				long numItems = checked( (long)this._width * (long)this._height );
				this._array = new Element[ numItems ];
				for( int y = 0; y < _height; y++ )
				{
					for( int x = 0; x < _width; x++ )
					{
						this[ x, y ] = copyFrom[ y, x ];
					}
				}
			}
		}

		/// <summary>
		/// Constructs a new FastClear2DArray for deserialization.
		/// </summary>
		[GenericConstructor]
		protected FastClear2DArray( GenericSerialReader reader, ProgressTracker pt )
			: this( reader.Read<T[,]>( ReadFlags.None, pt ), false )
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Clears this FastClear2DArray so that all values are equal to the default value of
		/// their type (for reference types this is generally null).
		/// TIME COMPLEXITY: Linear (O(n)), where n is the largest value of the regular Clear in one interval of uint.MaxValue calls.
		/// So if this FC2DA was never regularly cleared before the outstanding clear count reached max, then it runs in constant time,
		/// but if the outstanding clear count reached max, and the regular clear was called once before the max was reached, then it
		/// runs in O(n) time (n = array length).
		/// </summary>
		public void Clear()
		{
			if( _curClearCount < uint.MaxValue )
			{
				_curClearCount += 1;
			}
			else
			{
				Array.Clear( _array, 0, _array.Length );
				_curClearCount = 0;
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the elements of this FastClear2DArray.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			for( int y = 0; y < _height; y += 1 )
			{
				for( int x = 0; x < _width; x += 1 )
				{
					yield return this[ x, y ];
				}
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// CopyFrom doesn't actually copy garbage. The arrays will have the same clear count.
		/// <summary>
		/// Overwrites the current layout of this FastClear2DArray with the elements of
		/// the specified FastClear2DArray. The layout of the source array must be identical to
		/// this array (so its width and height must be matching). All data in this array will be
		/// overwritten by the copied data.
		/// </summary>
		public void CopyFrom( FastClear2DArray<T> sourceArray )
		{
			if( sourceArray == null ) throw new ArgumentNullException( "sourceArray" );
			if( sourceArray._width != this._width || sourceArray._height != this._height ) throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
			sourceArray._array.CopyTo( this._array, 0 );
			this._curClearCount = sourceArray._curClearCount;
		}

		// CopyFrom doesn't actually copy garbage. The arrays will have the same clear count.
		// But, if you copy items into a region in which there is non-garbage, they will be applied on top of
		// that area.
		/// <summary>
		/// Copies the selected region of the specified source array, and writes it to a
		/// region in this array. Note that this array is the dest, and the parameter is the source.
		/// </summary>
		public void CopyFrom( FastClear2DArray<T> sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height )
		{
			if( sourceArray == null ) throw new ArgumentNullException( "sourceArray" );
			// This is a special case that has an optimized version, so we can use the faster version
			// (backed by an array copy)
			if( sourceX == 0
				&& sourceY == 0
				&& destX == 0
				&& destY == 0
				&& width == this._width && width == sourceArray._width
				&& height == this._height && height == sourceArray._height
			)
			{
				sourceArray._array.CopyTo( this._array, 0 );
				this._curClearCount = sourceArray._curClearCount;
				return;
			}

			if( destX < 0 || destY < 0 || destX + width > _width || destY + height > _height ) throw new ArgumentException( "Dest coordinates are out of bounds." );
			if( sourceX < 0 || sourceY < 0 || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height ) throw new ArgumentException( "Source coordinates are out of bounds." );

			for( int y = 0; y < height; y += 1 )
			{
				for( int x = 0; x < width; x += 1 )
				{
					this[ x + destX, y + destY ] = sourceArray[ x + sourceX, y + sourceY ];
				}
			}
		}

		/// <summary>
		/// Copies the contents of a rectangular T[,] into this FastClear2DArray.
		/// If this FastClear2DArray and the specified array have a mismatching width or
		/// height, an exception will be thrown.
		/// </summary>
		public void CopyFrom( T[,] sourceArray, bool swapMajorOrder )
		{
			if( sourceArray == null ) throw new ArgumentNullException( "sourceArray" );
			if( swapMajorOrder )
			{
				int widthOfSource = sourceArray.GetLength( 0 );
				int heightOfSource = sourceArray.GetLength( 1 );
				if( widthOfSource != this._width || heightOfSource != this._height ) throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
				for( int y = 0; y < _height; y += 1 )
				{
					for( int x = 0; x < _width; x += 1 )
					{
						this[ x, y ] = sourceArray[ x, y ];
					}
				}
			}
			else
			{
				int widthOfSource = sourceArray.GetLength( 1 );
				int heightOfSource = sourceArray.GetLength( 0 );
				if( widthOfSource != this._width || heightOfSource != this._height ) throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
				for( int y = 0; y < _height; y += 1 )
				{
					for( int x = 0; x < _width; x += 1 )
					{
						this[ x, y ] = sourceArray[ y, x ];
					}
				}
			}
		}

		/// <summary>
		/// Copies the selected region of the specified source array, and writes it to a
		/// region in this array. Note that this array is the dest, and the parameter is the source.
		/// </summary>
		public void CopyFrom( T[,] sourceArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder )
		{
			if( sourceArray == null ) throw new ArgumentNullException( "sourceArray" );
			if( destX < 0 || destY < 0 || destX + width > _width || destY + height > _height ) throw new ArgumentException( "Dest coordinates are out of bounds." );
			if( swapMajorOrder )
			{
				int widthOfSource = sourceArray.GetLength( 0 );
				int heightOfSource = sourceArray.GetLength( 1 );
				if( sourceX < 0 || sourceY < 0 || sourceX + width > widthOfSource || sourceY + height > heightOfSource ) throw new ArgumentException( "Source coordinates are out of bounds." );

				for( int relY = 0; relY < height; relY += 1 )
				{
					int readY = relY + sourceY;
					int writeY = relY + destY;
					for( int relX = 0; relX < width; relX += 1 )
					{
						int readX = relX + sourceX;
						int writeX = relX + destX;
						this[ writeX, writeY ] = sourceArray[ readX, readY ];
					}
				}
			}
			else
			{
				int widthOfSource = sourceArray.GetLength( 1 );
				int heightOfSource = sourceArray.GetLength( 0 );
				if( sourceX < 0 || sourceY < 0 || sourceX + width > widthOfSource || sourceY + height > heightOfSource ) throw new ArgumentException( "Source coordinates are out of bounds." );

				for( int relY = 0; relY < height; relY += 1 )
				{
					int readY = relY + sourceY;
					int writeY = relY + destY;
					for( int relX = 0; relX < width; relX += 1 )
					{
						int readX = relX + sourceX;
						int writeX = relX + destX;
						this[ writeX, writeY ] = sourceArray[ readY, readX ];
					}
				}
			}
		}

		/// <summary>
		/// Copies the data from this FastClear2DArray into a specified array.
		/// If this array and the specified array are not identical in width and height,
		/// then an exception will be thrown.
		/// </summary>
		public void CopyTo( T[,] destArray, bool swapMajorOrder )
		{
			if( destArray == null ) throw new ArgumentNullException( "destArray" );
			if( swapMajorOrder )
			{
				int widthOfDest = destArray.GetLength( 0 );
				int heightOfDest = destArray.GetLength( 1 );
				if( widthOfDest != this._width || heightOfDest != this._height ) throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
				for( int y = 0; y < _height; y += 1 )
				{
					for( int x = 0; x < _width; x += 1 )
					{
						destArray[ x, y ] = this[ x, y ];
					}
				}
			}
			else
			{
				int widthOfDest = destArray.GetLength( 1 );
				int heightOfDest = destArray.GetLength( 0 );
				if( widthOfDest != this._width || heightOfDest != this._height ) throw new ArgumentException( "The width and height of the specified array must be identical to this FastClear2DArray." );
				for( int y = 0; y < _height; y += 1 )
				{
					for( int x = 0; x < _width; x += 1 )
					{
						destArray[ y, x ] = this[ x, y ];
					}
				}
			}
		}

		/// <summary>
		/// Copies the selected region of this array, and writes it to a
		/// region in the specified destArray. Note that this array is the source, and the
		/// parameter is the dest.
		/// </summary>
		public void CopyTo( T[,] destArray, int sourceX, int sourceY, int destX, int destY, int width, int height, bool swapMajorOrder )
		{
			if( destArray == null ) throw new ArgumentNullException( "destArray" );
			if( sourceX < 0 || sourceY < 0 || sourceX + width > _width || sourceY + height > _height ) throw new ArgumentException( "Source coordinates are out of bounds." );
			if( swapMajorOrder )
			{
				int widthOfDest = destArray.GetLength( 0 );
				int heightOfDest = destArray.GetLength( 1 );
				if( destX < 0 || destY < 0 || destX + width > widthOfDest || destY + height > heightOfDest ) throw new ArgumentException( "Dest coordinates are out of bounds." );

				for( int relY = 0; relY < height; relY += 1 )
				{
					int readY = relY + sourceY;
					int writeY = relY + destY;
					for( int relX = 0; relX < width; relX += 1 )
					{
						int readX = relX + sourceX;
						int writeX = relX + destX;
						destArray[ writeX, writeY ] = this[ readX, readY ];
					}
				}
			}
			else
			{
				int widthOfDest = destArray.GetLength( 1 );
				int heightOfDest = destArray.GetLength( 0 );
				if( destX < 0 || destY < 0 || destX + width > widthOfDest || destY + height > heightOfDest ) throw new ArgumentException( "Dest coordinates are out of bounds." );

				for( int relY = 0; relY < height; relY += 1 )
				{
					int readY = relY + sourceY;
					int writeY = relY + destY;
					for( int relX = 0; relX < width; relX += 1 )
					{
						int readX = relX + sourceX;
						int writeX = relX + destX;
						destArray[ writeY, writeX ] = this[ readX, readY ];
					}
				}
			}
		}

		/// <summary>
		/// Returns a rectangular T[,] array that has the same data (and width and height) of this
		/// FC2DA.
		/// </summary>
		public T[,] ToSlowArray( bool swapMajorOrder )
		{
			if( swapMajorOrder )
			{
				var toRet = new T[ _width, _height ];
				for( int y = 0; y < _height; y++ )
				{
					for( int x = 0; x < _width; x++ )
					{
						toRet[ x, y ] = this[ x, y ];
					}
				}
				return toRet;
			}
			else
			{
				var toRet = new T[ _height, _width ];
				for( int y = 0; y < _height; y++ )
				{
					for( int x = 0; x < _width; x++ )
					{
						toRet[ y, x ] = this[ x, y ];
					}
				}
				return toRet;
			}
		}

		/// <summary>
		/// Creates a new FastClear2DArray that copies the width, height, and layout of this
		/// FastClear2DArray.
		/// </summary>
		public FastClear2DArray<T> Clone()
		{
			return new FastClear2DArray<T>( this );
		}
		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Converts an (X,Y) coordinate, to the corresponding index in the internal 1d array.
		/// Use InternalIndexToXY to convert in the opposite direction.
		/// </summary>
		public int XYToInternalIndex( int x, int y )
		{
			return y * _width + x;
		}

		/// <summary>
		/// Converts an index in the internal 1d array to an (X,Y) coordinate.
		/// Use XYToInternalIndex to convert in the opposite direction.
		/// </summary>
		public void InternalIndexToXY( int internalIndex, out int x, out int y )
		{
			y = ( internalIndex / _width );
			x = ( internalIndex % _width );
		}

		/// <summary>
		/// Searches for the specified value using object.Equals,
		/// returning true if one exists. If found, then the out xy coordinates
		/// will be the xy of the value's first instance. Otherwise,
		/// they will both be -1.
		/// </summary>
		public bool XYOf( T value, out int x, out int y )
		{
			int at = FirstInternalIndexOf( value );
			if( at >= 0 )
			{
				InternalIndexToXY( at, out x, out y );
				return true;
			}
			x = -1;
			y = -1;
			return false;
		}

		/// <summary>
		/// Searches for the specified value using object.Equals,
		/// returning true if one exists. If found, then the out xy coordinates
		/// will be the xy of the value's last instance. Otherwise,
		/// they will both be -1.
		/// </summary>
		public bool LastXYOf( T value, out int x, out int y )
		{
			int at = LastInternalIndexOf( value );
			if( at >= 0 )
			{
				InternalIndexToXY( at, out x, out y );
				return true;
			}
			x = -1;
			y = -1;
			return false;
		}

		/// <summary>
		/// Searches for the first value matching the specified match predicate.
		/// If found, then the returned xy coordinates are the location of the found value.
		/// Otherwise, the found coordinates will both be -1.
		/// </summary>
		public bool FindXY(Predicate<T> match, out int x, out int y)
		{
			int at = FindFirstInternalIndex( match );
			if( at >= 0 )
			{
				InternalIndexToXY( at, out x, out y );
				return true;
			}
			x = -1;
			y = -1;
			return false;
		}

		/// <summary>
		/// Searches for the last value matching the specified match predicate.
		/// If found, then the returned xy coordinates are the location of the found value.
		/// Otherwise, the found coordinates will both be -1.
		/// </summary>
		public bool FindLastXY( Predicate<T> match, out int x, out int y )
		{
			int at = FindLastInternalIndex( match );
			if( at >= 0 )
			{
				InternalIndexToXY( at, out x, out y );
				return true;
			}
			x = -1;
			y = -1;
			return false;
		}

		/// <summary>
		/// Hashes this 2D array in a portable compatible way.
		/// </summary>
		public int GetPortableHash(PortableHasher hasher)
		{
			if( hasher == null ) throw new ArgumentNullException( nameof( hasher ) );
			int hash = 17;
			for( int y = 0; y < _height; y++ )
			{
				for( int x = 0; x < _width; x++ )
				{
					hash = ( hash * 23 ) + hasher.GetPortableHash( this[ x, y ] );
				}
			}
			return hash;
		}

		private int FirstInternalIndexOf( T value )
		{
			for( int i = 0; i < _array.Length; i++ )
			{
				ref var elem = ref _array[ i ];
				T current = elem.ClearCount >= _curClearCount ? elem.Value : default( T );
				if( object.Equals( current, value ) ) return i;
			}
			return -1;
		}

		private int LastInternalIndexOf( T value )
		{
			for( int i = _array.Length - 1; i >= 0; i-- )
			{
				ref var elem = ref _array[ i ];
				T current = elem.ClearCount >= _curClearCount ? elem.Value : default( T );
				if( object.Equals( current, value ) ) return i;
			}
			return -1;
		}

		private int FindFirstInternalIndex( Predicate<T> match )
		{
			for( int i = 0; i < _array.Length; i++ )
			{
				ref var elem = ref _array[ i ];
				T current = elem.ClearCount >= _curClearCount ? elem.Value : default( T );
				if( match( current ) ) return i;
			}
			return -1;
		}

		private int FindLastInternalIndex( Predicate<T> match )
		{
			for( int i = _array.Length - 1; i >= 0; i-- )
			{
				ref var elem = ref _array[ i ];
				T current = elem.ClearCount >= _curClearCount ? elem.Value : default( T );
				if( match( current ) ) return i;
			}
			return -1;
		}
		#endregion

		#region Generic Serialization
		void IGenericSerializable.WriteTo( GenericSerialWriter writer, ProgressTracker pt )
		{
			writer.Write( ToSlowArray( false ), WriteFlags.None, pt );
		}

		void IGenericContentDeserializable.ReadContentFrom( GenericSerialReader reader, ProgressTracker progressTracker )
		{
			T[,] data = new T[ _height, _width ];
			reader.ReadContent( data, ReadFlags.None, progressTracker );
			CopyFrom( data, false );
		}
		#endregion
	}
}
