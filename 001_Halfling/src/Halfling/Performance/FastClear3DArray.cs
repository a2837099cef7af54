using System;
using System.Collections;
using System.Collections.Generic;

using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Performance
{
	/// <summary>
	/// An implementation of a fixed-size, 3-dimensional array that has a fast Clear method.
	/// </summary>
	public partial class FastClear3DArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
	{
		/// <summary>
		/// Gets the width of this array.
		/// </summary>
		public int Width
		{
			get {  return _width;  }
		}

		/// <summary>
		/// Gets the height of this array.
		/// </summary>
		public int Height
		{
			get {  return _height;  }
		}

		/// <summary>
		/// Gets the depth of this array.
		/// </summary>
		public int Depth
		{
			get {  return _depth;  }
		}
		
		/// <summary>
		/// Gets or sets the value within the array at the specified coordinates.
		/// </summary>
		public T this[int x, int y, int z]
		{
			get
			{
				int index = (z * _height + y) * _width + x;
				var element = _array[index];
				if (element.ClearCount < _curClearCount)
					return default(T);

				return element.Value;
			}
			
			set
			{
				int index = (z * _height + y) * _width + x;
				ref var element = ref _array[index];
				element.Value = value;
				element.ClearCount = _curClearCount;
			}
		}

		/// <summary>
		/// Gets or sets the value within the array at the specified cell.
		/// </summary>
		public T this[IntVector3D cell]
		{
			get {  return this[cell.X, cell.Y, cell.Z];  }
			set {  this[cell.X, cell.Y, cell.Z] = value;  }
		}

		/// <summary>
		/// Gets this array's internal array.
		/// </summary>
		public Element[] InternalArray
		{
			get {  return _array;  }
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="FastClear3DArray{T}"/> class.
		/// </summary>
		public FastClear3DArray(int width, int height, int depth)
		{
			if (width < 0)
				throw new ArgumentOutOfRangeException(nameof(width));
			if (height < 0)
				throw new ArgumentOutOfRangeException(nameof(height));
			if (depth < 0)
				throw new ArgumentOutOfRangeException(nameof(depth));

			long actualLen = checked(((long)width) * ((long)height) * (long)depth);

			_width = width;
			_height = height;
			_depth = depth;
			_array = new Element[actualLen];
		}

		/// <summary>
		/// Initializes a new instance from a 3D array.
		/// </summary>
		public FastClear3DArray(T[,,] copyFrom, bool swapMajorOrder)
		{
			if (copyFrom == null)
				throw new ArgumentNullException(nameof(copyFrom));

			if (swapMajorOrder)
			{
				_width = copyFrom.GetLength(0);
				_height = copyFrom.GetLength(1);
				_depth = copyFrom.GetLength(2);
				long actualLen = checked(((long)_width) * ((long)_height) * (long)_depth);

				_array = new Element[actualLen];
				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							this[x, y, z] = copyFrom[x, y, z];
			}
			else
			{
				_width = copyFrom.GetLength(2);
				_height = copyFrom.GetLength(1);
				_depth = copyFrom.GetLength(0);
				long actualLen = checked(((long)_width) * ((long)_height) * (long)_depth);

				_array = new Element[actualLen];
				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							this[x, y, z] = copyFrom[z, y, x];
			}
		}

		/// <summary>
		/// Initializes a deep-copy of the specified <see cref="FastClear3DArray{T}"/>.
		/// </summary>
		public FastClear3DArray(FastClear3DArray<T> copyFrom)
		{
			if (copyFrom == null)
				throw new ArgumentNullException(nameof(copyFrom));
		
			_width = copyFrom._width;
			_height = copyFrom._height;
			_depth = copyFrom._depth;
			_array = new Element[copyFrom._array.Length];
			copyFrom._array.CopyTo(_array, 0);
			_curClearCount = copyFrom._curClearCount;
		}

		
		[GenericConstructor]
		protected FastClear3DArray(GenericSerialReader reader, ProgressTracker pt)
			: this(reader.Read<T[,,]>(ReadFlags.None, pt), false)
		{

		}


		/// <summary>
		/// Relatively quickly fills this array with default values.
		/// </summary>
		public void Clear()
		{
			Array.Clear(_array, 0, _array.Length);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			for (int z = 0;z < _depth;z++)
				for (int y = 0;y < _height;y++)
					for (int x = 0;x < _width;x++)
						yield return this[x, y, z];
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Copies the contents of the specified <see cref="FastClear3DArray{T}"/> to this instance.  The sizes of the two
		/// arrays must be identical.
		/// </summary>
		public void CopyFrom(FastClear3DArray<T> sourceArray)
		{
			if (sourceArray == null)
				throw new ArgumentNullException(nameof(sourceArray));
			if (sourceArray._width != _width || sourceArray._height != _height || sourceArray._depth != _depth)
				throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

			sourceArray._array.CopyTo(_array, 0);
		}

		/// <summary>
		/// Copies the specified portion of the specified <see cref="FastClear3DArray{T}"/> into the specified portion of this instance.
		/// </summary>
		public void CopyFrom(FastClear3DArray<T> sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth)
		{
			if (sourceArray == null)
				throw new ArgumentNullException(nameof(sourceArray));

			if (sourceX == 0 && sourceY == 0 && sourceZ == 0 && destX == 0 && destY == 0 && destZ == 0 && width == _width && width == sourceArray._width && height == _height && height == sourceArray._height && depth == _depth && depth == sourceArray._depth)
			{
				sourceArray._array.CopyTo(_array, 0);
				_curClearCount = sourceArray._curClearCount;
			}
			else
			{
				if (destX < 0 || destY < 0 || destZ < 0 || destX + width > _width || destY + height > _height || destZ + depth > _depth)
					throw new ArgumentException("Dest coordinates are out of bounds.");
				if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > sourceArray._width || sourceY + height > sourceArray._height || sourceZ + depth > sourceArray._depth)
					throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++)
					for (int y = 0; y < height; y++)
						for (int x = 0; x < width; x++)
							this[x + destX, y + destY, z + destZ] = sourceArray[x + sourceX, y + sourceY, z + sourceZ];
			}
		}

		/// <summary>
		/// Copies all of the elements in the specified 3D array into this fast array.
		/// </summary>
		public void CopyFrom(T[,,] sourceArray, bool swapMajorOrder)
		{
			if (sourceArray == null)
				throw new ArgumentNullException(nameof(sourceArray));

			if (swapMajorOrder)
			{
				int sourceWidth = sourceArray.GetLength(0);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(2);

				if (sourceWidth != _width || sourceHeight != _height || sourceDepth != _depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							this[x, y, z] = sourceArray[x, y, z];
			}
			else
			{
				int sourceWidth = sourceArray.GetLength(2);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(0);

				if (sourceWidth != _width || sourceHeight != _height || sourceDepth != _depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							this[x, y, z] = sourceArray[z, y, x];
			}
		}

		/// <summary>
		/// Copies the specified portion of the specified 3D array into the specified portion of this fast array.  The copy
		/// will not occur unless all the specified coordinates lay within the bounds of the dest and source arrays.
		/// </summary>
		public void CopyFrom(T[,,] sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder)
		{
			if (sourceArray == null)
				throw new ArgumentNullException(nameof(sourceArray));
			if (destX < 0 || destY < 0 || destZ < 0 || destX + width > _width || destY + height > _height || destZ + depth > _depth)
				throw new ArgumentException("Dest coordinates are out of bounds.");

			if (swapMajorOrder)
			{
				int sourceWidth = sourceArray.GetLength(0);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(2);

				if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > sourceWidth || sourceY + height > sourceHeight || sourceZ + depth > sourceDepth)
					throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++)
				{
					int srcZ = z + sourceZ;
					int dstZ = z + destZ;

					for (int y = 0; y < height; y++)
					{
						int srcY = y + sourceY;
						int dstY = y + destY;

						for (int x = 0; x < width; x++)
						{
							int srcX = x + sourceX;
							int dstX = x + destX;

							this[dstX, dstY, dstZ] = sourceArray[srcX, srcY, srcZ];
						}
					}
				}
			}
			else
			{
				int sourceWidth = sourceArray.GetLength(2);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(0);

				if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > sourceWidth || sourceY + height > sourceHeight || sourceZ + depth > sourceDepth)
					throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++)
				{
					int srcZ = z + sourceZ;
					int dstZ = z + destZ;

					for (int y = 0; y < height; y++)
					{
						int srcY = y + sourceY;
						int dstY = y + destY;

						for (int x = 0; x < width; x++)
						{
							int srcX = x + sourceX;
							int dstX = x + destX;

							this[dstX, dstY, dstZ] = sourceArray[srcZ, srcY, srcX];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the content of this fast array into the specified target array.
		/// </summary>
		public void CopyTo(T[,,] destArray, bool swapMajorOrder)
		{
			if (destArray == null)
				throw new ArgumentNullException(nameof(destArray));

			if (swapMajorOrder)
			{
				int destWidth = destArray.GetLength(0);
				int destHeight = destArray.GetLength(1);
				int destDepth = destArray.GetLength(2);

				if (destWidth != _width || destHeight != _height || destDepth != _depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							destArray[x, y, z] = this[x, y, z];
			}
			else
			{
				int destWidth = destArray.GetLength(2);
				int destHeight = destArray.GetLength(1);
				int destDepth = destArray.GetLength(0);

				if (destWidth != _width || destHeight != _height || destDepth != _depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							destArray[z, y, x] = this[x, y, z];
			}
		}

		/// <summary>
		/// Copies the specified portion of this fast array to the specified location in the specified target array.  The copy
		/// will not occur unless all the specified coordinates are within the bounds of the source and dest arrays.
		/// </summary>
		public void CopyTo(T[,,] destArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder)
		{
			if (destArray == null)
				throw new ArgumentNullException(nameof(destArray));
			if (sourceX < 0 || sourceY < 0 || sourceZ < 0 || sourceX + width > _width || sourceY + height > _height || sourceZ + depth > _depth)
				throw new ArgumentException("Source coordinates are out of bounds.");

			if (swapMajorOrder)
			{
				int destWidth = destArray.GetLength(0);
				int destHeight = destArray.GetLength(1);
				int destDepth = destArray.GetLength(2);

				if (destX < 0 || destY < 0 || destZ < 0 || destX + width > destWidth || destY + height > destHeight || destZ + depth > destDepth)
					throw new ArgumentException("Dest coordinates are out of bounds.");

				for (int z = 0; z < depth; z++)
				{
					int srcZ = z + sourceZ;
					int dstZ = z + destZ;

					for (int y = 0; y < height; y++)
					{
						int srcY = y + sourceY;
						int dstY = y + destY;

						for (int x = 0; x < width; x++)
						{
							int srcX = x + sourceX;
							int dstX = x + destX;

							destArray[dstX, dstY, dstZ] = this[srcX, srcY, srcZ];
						}
					}
				}
			}
			else
			{
				int destWidth = destArray.GetLength(2);
				int destHeight = destArray.GetLength(1);
				int destDepth = destArray.GetLength(0);

				if (destX < 0 || destY < 0 || destZ < 0 || destX + width > destWidth || destY + height > destHeight || destZ + depth > destDepth)
					throw new ArgumentException("Dest coordinates are out of bounds.");

				for (int z = 0; z < depth; z++)
				{
					int srcZ = z + sourceZ;
					int dstZ = z + destZ;

					for (int y = 0; y < height; y++)
					{
						int srcY = y + sourceY;
						int dstY = y + destY;

						for (int x = 0; x < width; x++)
						{
							int srcX = x + sourceX;
							int dstX = x + destX;

							destArray[dstZ, dstY, dstX] = this[srcX, srcY, srcZ];
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns this internal array as a regular 3D array.
		/// </summary>
		public T[,,] ToSlowArray(bool swapMajorOrder)
		{
			if (swapMajorOrder)
			{
				T[,,] result = new T[_width, _height, _depth];

				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							result[x, y, z] = this[x, y, z];

				return result;
			}
			else
			{
				T[,,] result = new T[_depth, _height, _width];

				for (int z = 0; z < _depth; z++)
					for (int y = 0; y < _height; y++)
						for (int x = 0; x < _width; x++)
							result[z, y, x] = this[x, y, z];

				return result;
			}
		}


		/// <summary>
		/// Returns a deep copy of this <see cref="FastClear3DArray{T}"/>.
		/// </summary>
		public FastClear3DArray<T> Clone()
		{
			return new FastClear3DArray<T>(this);
		}

		/// <summary>
		/// Returns a deep copy (as an object) of this <see cref="FastClear3DArray{T}"/>.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.Clone();
		}


		/// <summary>
		/// Converts the specified set of CW-CCW-CW indices into an internal index.
		/// </summary>
		public int XYZToInternalIndex(int x, int y, int z)
		{
			return (z * _height + y) * _width + x;
		}

		/// <summary>
		/// Converts the specified internal index into CW-CCW-CW indices.
		/// </summary>
		public void InternalIndexToXYZ(int internalIndex, out int x, out int y, out int z)
		{
			x = internalIndex % _width;
			internalIndex /= _width;

			y = internalIndex % _height;
			z = internalIndex / _height;
		}

		/// <summary>
		/// Searches for the specific object and returns the X-Y-Z indices within the <see cref="FastClear3DArray{T}"/> to its first occurance.
		/// </summary>
		/// <returns>Returns true if a value is found; false, if not.</returns>
		public bool XYZOf(T value, out int x, out int y, out int z)
		{
			int _IndexOfValue()
			{
				for (int i = 0; i < _array.Length; i++)
				{
					ref var element = ref _array[i];
					T valueInIndex = (element.ClearCount >= _curClearCount) ? element.Value : default(T);

					if (Object.Equals(valueInIndex, value))
						return i;
				}

				return -1;
			}

			int index = _IndexOfValue();
			if (index >= 0)
			{
				InternalIndexToXYZ(index, out x, out y, out z);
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
		/// Searches for the specific object and returns the X-Y-Z indices within the <see cref="FastClear3DArray{T}"/> to its last occurance.
		/// </summary>
		/// <returns>Returns true if a value is found; false, if not.</returns>
		public bool LastXYZOf(T value, out int x, out int y, out int z)
		{
			int _LastIndexOfValue()
			{
				for (int i = _array.Length - 1; i >= 0; i--)
				{
					ref var element = ref _array[i];
					T valueInIndex = (element.ClearCount >= _curClearCount) ? element.Value : default(T);

					if (Object.Equals(valueInIndex, value))
						return i;
				}

				return -1;
			}

			int index = _LastIndexOfValue();
			if (index >= 0)
			{
				InternalIndexToXYZ(index, out x, out y, out z);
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
		/// Searches for element in the array that matches the provided <see cref="Predicate{T}"/> and returns the indices 
		/// within the <see cref="FastClear3DArray{T}"/> to its first occurance.
		/// </summary>
		/// <returns>Returns true if an item was found; false, if not.</returns>
		public bool FindXYZ(Predicate<T> match, out int x, out int y, out int z)
		{
			int _IndexOfMatch()
			{
				for (int i = 0; i < _array.Length; i++)
				{
					ref var element = ref _array[i];
					T valueInIndex = (element.ClearCount >= _curClearCount) ? element.Value : default(T);

					if (match(valueInIndex))
						return i;
				}

				return -1;
			}

			int index = _IndexOfMatch();
			if (index >= 0)
			{
				InternalIndexToXYZ(index, out x, out y, out z);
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
		/// Searches for element in the array that matches the provided <see cref="Predicate{T}"/> and returns the indices 
		/// within the <see cref="FastClear3DArray{T}"/> to its last occurance.
		/// </summary>
		/// <returns>Returns true if an item was found; false, if not.</returns>
		public bool FindLastXYZ(Predicate<T> match, out int x, out int y, out int z)
		{
			int _LastIndexOfMatch()
			{
				for (int i = _array.Length - 1; i >= 0; i--)
				{
					ref var element = ref _array[i];
					T valueInIndex = (element.ClearCount >= _curClearCount) ? element.Value : default(T);

					if (match(valueInIndex))
						return i;
				}

				return -1;
			}

			int index = _LastIndexOfMatch();
			if (index >= 0)
			{
				InternalIndexToXYZ(index, out x, out y, out z);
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
		/// Gets a hash of this thing which is portable between different processes and different architectures.
		/// </summary>
		public int GetPortableHash(PortableHasher hasher)
		{
			if (hasher == null)
				throw new ArgumentNullException(nameof(hasher));

			int result = 17;
			for (int z = 0; z < _depth; z++)
				for (int y = 0; y < _height; y++)
					for (int x = 0; x < _width; x++)
						result = unchecked(result * 23 + hasher.GetPortableHash(this[x, y, z]));
			
			return result;
		}



		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt)
		{
			writer.Write(this.ToSlowArray(false), WriteFlags.None, pt);
		}
		
		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
		{
			T[,,] temp = new T[_depth, _height, _width];

			reader.ReadContent(temp, ReadFlags.None, progressTracker);

			this.CopyFrom(temp, false);
		}
	}
}
