using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Halfling.Performance {
	public partial class Fast3DArray<T> : IEnumerable<T>, IEnumerable, ICloneable, IGenericSerializable, IGenericContentDeserializable {

		public int Width {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _width; }
		}

		public int Height {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _height; }
		}

		public int Depth {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _depth; }
		}

		public T this[int x, int y, int z] {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get {
				Debug.Assert(x >= 0 && x < _width);
				Debug.Assert(y >= 0 && y < _height);
				Debug.Assert(z >= 0 && z < _depth);
				int internalIndex = (z * _height + y) * _width + x;
				return _array[internalIndex];
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set {
				Debug.Assert(x >= 0 && x < _width);
				Debug.Assert(y >= 0 && y < _height);
				Debug.Assert(z >= 0 && z < _depth);
				int internalIndex = (z * _height + y) * _width + x;
				_array[internalIndex] = value;
			}
		}

		public T this[IntVector3D cell] {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this[cell.X, cell.Y, cell.Z]; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { this[cell.X, cell.Y, cell.Z] = value; }
		}

		/// <summary>
		/// The internal array as a native C# array. Note that this is
		/// the internal array, so changing its values will change the
		/// state of this <see cref="Fast3DArray{T}"/> object.
		/// </summary>
		public T[] InternalArray {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _array; }
		}

		/// <summary>
		/// Creates a new fast array that has the specified dimensions.
		/// </summary>
		public Fast3DArray(int width, int height, int depth) {
			if (width < 0) throw new ArgumentOutOfRangeException("width");
			if (height < 0) throw new ArgumentOutOfRangeException("height");
			if (depth < 0) throw new ArgumentOutOfRangeException("depth");
			// ReSharper disable once RedundantCast
			long product = checked((long)width * (long)height * depth);
			this._width = width;
			this._height = height;
			this._depth = depth;
			this._array = new T[product];
		}

		/// <summary>
		/// Makes a copy of the specified slow array as a fast array.
		/// If <see cref="swapMajorOrder"/> is false, then it is assumed
		/// that the input array has the same major order as this
		/// <see cref="Fast3DArray{T}"/>. This means that the width,
		/// height, and depth of the input array are identical to
		/// the dimensions of this <see cref="Fast3DArray{T}"/>. If
		/// <see cref="swapMajorOrder"/> is true then it is assumed
		/// that the input array has the opposite major order and the
		/// input array is treated in reverse order. Thus where
		/// <see cref="copyFrom"/> is T[d, h, w], d is interpreted as
		/// <see cref="Width"/>, h as <see cref="Height"/>, and w as
		/// <see cref="Depth"/>.
		/// </summary>
		public Fast3DArray(T[,,] copyFrom, bool swapMajorOrder) {
			if (copyFrom == null) throw new ArgumentNullException("copyFrom");
			if (swapMajorOrder) {
				this._width = copyFrom.GetLength(0);
				this._height = copyFrom.GetLength(1);
				this._depth = copyFrom.GetLength(2);
				long product = checked((long)_width * (long)_height * _depth);
				this._array = new T[product];
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							this[x, y, z] = copyFrom[x, y, z];
						}
					}
				}
			}
			else {
				this._width = copyFrom.GetLength(2);
				this._height = copyFrom.GetLength(1);
				this._depth = copyFrom.GetLength(0);
				long product = checked((long)_width * (long)_height * _depth);
				this._array = new T[product];
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							this[x, y, z] = copyFrom[z, y, x];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the specified fast grid into this fast grid.
		/// </summary>
		public Fast3DArray(Fast3DArray<T> copyFrom) {
			if (copyFrom == null) throw new ArgumentNullException("copyFrom");
			this._width = copyFrom._width;
			this._height = copyFrom._height;
			this._depth = copyFrom._depth;
			this._array = new T[copyFrom._array.Length];
			copyFrom._array.CopyTo(this._array, 0);
		}

		[GenericConstructor]
		protected Fast3DArray(GenericSerialReader reader, ProgressTracker pt)
			: this(reader.Read<T[,,]>(ReadFlags.None, pt), false) { }

		/// <summary>
		/// Directly accesses the internal value at the specified location.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ref T GetRef(int x, int y, int z) {
			Debug.Assert(x >= 0 && x < _width);
			Debug.Assert(y >= 0 && y < _height);
			Debug.Assert(z >= 0 && z < _depth);
			int internalIndex = (z * _height + y) * _width + x;
			return ref _array[internalIndex];
		}

		/// <summary>
		/// Directly accesses the internal value at the specified location.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ref T GetRef(IntVector3D cell) {
			return ref GetRef(cell.X, cell.Y, cell.Z);
		}

		public void Clear() {
			Array.Clear(_array, 0, _array.Length);
		}

		public IEnumerator<T> GetEnumerator() {
			for (int z = 0; z < _depth; z++) {
				for (int y = 0; y < _height; y++) {
					for (int x = 0; x < _width; x++) {
						yield return this[x, y, z];
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public void CopyFrom(Fast3DArray<T> sourceArray) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			if (!(this._width == sourceArray._width && this._height == sourceArray._height 
				&& this._depth == sourceArray._depth))
				throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
			sourceArray._array.CopyTo(this._array, 0);
		}

		public void CopyFrom(Fast3DArray<T> sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			if (sourceX == 0 && sourceY == 0 && sourceZ == 0
				&& destX == 0 && destY == 0 && destZ == 0
				&& width == _width && width == sourceArray._width
				&& height == _height && height == sourceArray._height
				&& depth == _depth && depth == sourceArray._depth) {
				sourceArray._array.CopyTo(this._array, 0);
			}

			// Check input parameters
			if (!(destX >= 0 && destY >= 0 && destZ >= 0 && destX + width <= _width && destY + height <= _height) || destZ + depth > _depth) throw new ArgumentException("Dest coordinates are out of bounds.");
			if (!(sourceX >= 0 && sourceY >= 0 && sourceZ >= 0 && sourceX + width <= sourceArray._width && sourceY + height <= sourceArray._height) || sourceZ + depth > sourceArray._depth) throw new ArgumentException("Source coordinates are out of bounds.");

			for (int z = 0; z < depth; z++) {
				int sourceLayer = (sourceZ + z) * sourceArray._height;
				int destLayer = (destZ + z) * _height;
				for (int y = 0; y < height; y++) {
					int sourceRow = (sourceLayer + (sourceY + y)) * sourceArray._width + sourceX;
					int destRow = (destLayer + (destY + y)) * _width + destX;
					Array.Copy(sourceArray._array, sourceRow, this._array, destRow, width);
				}
			}
		}

		public void CopyFrom(T[, ,] sourceArray, bool swapMajorOrder) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			if (swapMajorOrder) {
				int sourceWidth = sourceArray.GetLength(0);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(2);
				if (!(sourceWidth == _width && sourceHeight == _height && sourceDepth == _depth)) throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							this[x, y, z] = sourceArray[x, y, z];
						}
					}
				}
			}
			else {
				int sourceWidth = sourceArray.GetLength(2);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(0);
				if (!(sourceWidth == _width && sourceHeight == _height && sourceDepth == _depth)) throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							this[x, y, z] = sourceArray[z, y, x];
						}
					}
				}
			}
		}

		public void CopyFrom(T[, ,] sourceArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");

			// Check input parameters
			if (!(destX >= 0 && destY >= 0 && destZ >= 0 && destX + width <= _width && destY + height <= _height) || destZ + depth > _depth) throw new ArgumentException("Dest coordinates are out of bounds.");

			if (swapMajorOrder) {
				int sourceWidth = sourceArray.GetLength(0);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(2);
				if (!(sourceX >= 0 && sourceY >= 0 && sourceZ >= 0 && sourceX + width <= sourceWidth && sourceY + height <= sourceHeight) || sourceZ + depth > sourceDepth) throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					int sourceZOffset = z + sourceZ;
					int destZOffset = z + destZ;
					for (int y = 0; y < height; y++) {
						int sourceYOffset = y + sourceY;
						int destYOffset = y + destY;
						for (int x = 0; x < width; x++) {
							int sourceXOffset = x + sourceX;
							int destXOffset = x + destX;
							this[destXOffset, destYOffset, destZOffset] = sourceArray[sourceXOffset, sourceYOffset, sourceZOffset];
						}
					}
				}
			}
			else {
				int sourceWidth = sourceArray.GetLength(2);
				int sourceHeight = sourceArray.GetLength(1);
				int sourceDepth = sourceArray.GetLength(0);
				if (!(sourceX >= 0 && sourceY >= 0 && sourceZ >= 0 && sourceX + width <= sourceWidth && sourceY + height <= sourceHeight) || sourceZ + depth > sourceDepth) throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					int sourceZOffset = z + sourceZ;
					int destZOffset = z + destZ;
					for (int y = 0; y < height; y++) {
						int sourceYOffset = y + sourceY;
						int destYOffset = y + destY;
						for (int x = 0; x < width; x++) {
							int sourceXOffset = x + sourceX;
							int destXOffset = x + destX;
							this[destXOffset, destYOffset, destZOffset] = sourceArray[sourceZOffset, sourceYOffset, sourceXOffset];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the data from this <see cref="Fast3DArray{T}"/> into
		/// a slow, multidimensional array. if <see cref="swapMajorOrder"/>
		/// is true, then it is assumed that <see cref="destArray"/> has the 
		/// opposite major order as this <see cref="Fast3DArray{T}"/>.
		/// If <see cref="swapMajorOrder"/> is false, then it is assumed
		/// that <see cref="destArray"/> has the same major order as this
		/// <see cref="Fast3DArray{T}"/>.
		/// </summary>
		public void CopyTo(T[, ,] destArray, bool swapMajorOrder) {
			if (destArray == null) throw new ArgumentNullException("destArray");
			if (swapMajorOrder) {
				int sourceWidth = destArray.GetLength(0);
				int sourceHeight = destArray.GetLength(1);
				int sourceDepth = destArray.GetLength(2);
				if (!(sourceWidth == _width && sourceHeight == _height && sourceDepth == _depth)) throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							destArray[x, y, z] = this[x, y, z];
						}
					}
				}
			}
			else {
				int sourceWidth = destArray.GetLength(2);
				int sourceHeight = destArray.GetLength(1);
				int sourceDepth = destArray.GetLength(0);
				if (!(sourceWidth == _width && sourceHeight == _height && sourceDepth == _depth)) throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							destArray[z, y, x] = this[x, y, z];
						}
					}
				}
			}
		}

		public void CopyTo(T[, ,] destArray, int sourceX, int sourceY, int sourceZ, int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder) {
			if (destArray == null) throw new ArgumentNullException("destArray");

			// Check input parameters
			if (!(sourceX >= 0 && sourceY >= 0 && sourceZ >= 0 && sourceX + width <= _width && sourceY + height <= _height) || sourceZ + depth > _depth) throw new ArgumentException("Source coordinates are out of bounds.");

			if (swapMajorOrder) {
				int destWidth = destArray.GetLength(0);
				int destHeight = destArray.GetLength(1);
				int destDepth = destArray.GetLength(2);
				if (!(destX >= 0 && destY >= 0 && destZ >= 0 && destX + width <= destWidth && destY + height <= destHeight) || destZ + depth > destDepth) throw new ArgumentException("Dest coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					int sourceZOffset = z + sourceZ;
					int destZOffset = z + destZ;
					for (int y = 0; y < height; y++) {
						int sourceYOffset = y + sourceY;
						int destYOffset = y + destY;
						for (int x = 0; x < width; x++) {
							int sourceXOffset = x + sourceX;
							int destXOffset = x + destX;
							destArray[destXOffset, destYOffset, destZOffset] = this[sourceXOffset, sourceYOffset, sourceZOffset];
						}
					}
				}
			}
			else {
				int destWidth = destArray.GetLength(2);
				int destHeight = destArray.GetLength(1);
				int destDepth = destArray.GetLength(0);
				if (!(destX >= 0 && destY >= 0 && destZ >= 0 && destX + width <= destWidth && destY + height <= destHeight) || destZ + depth > destDepth) throw new ArgumentException("Dest coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					int sourceZOffset = z + sourceZ;
					int destZOffset = z + destZ;
					for (int y = 0; y < height; y++) {
						int sourceYOffset = y + sourceY;
						int destYOffset = y + destY;
						for (int x = 0; x < width; x++) {
							int sourceXOffset = x + sourceX;
							int destXOffset = x + destX;
							destArray[destZOffset, destYOffset, destXOffset] = this[sourceXOffset, sourceYOffset, sourceZOffset];
						}
					}
				}
			}
		}

		/// <summary>
		/// Converts this fast array into a standard 3D array.
		/// </summary>
		public T[, ,] ToSlowArray(bool swapMajorOrder) {
			if (swapMajorOrder) {
				T[, ,] temp = new T[_width, _height, _depth];
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							temp[x, y, z] = this[x, y, z];
						}
					}
				}
				return temp;
			}
			else {
				T[, ,] temp = new T[_depth, _height, _width];
				for (int z = 0; z < _depth; z++) {
					for (int y = 0; y < _height; y++) {
						for (int x = 0; x < _width; x++) {
							temp[z, y, x] = this[x, y, z];
						}
					}
				}
				return temp;
			}
		}

		public Fast3DArray<T> Clone() {
			return new Fast3DArray<T>(this);
		}

		object ICloneable.Clone() {
			return Clone();
		}

		/// <summary>
		/// Returns the internal index in the internal 1D array from the specified 3D coordinates.
		/// </summary>
		public int XYZToInternalIndex(int x, int y, int z) {
			return (z * _height + y) * _width + x;
		}

		/// <summary>
		/// Returns the x,y,z coordinates from the specified internal 1D array index.
		/// </summary>
		public void InternalIndexToXYZ(int internalIndex, out int x, out int y, out int z) {
			x = internalIndex % _width;
			internalIndex /= _width;
			y = internalIndex % _height;
			z = internalIndex / _height;
		}

		/// <summary>
		/// Returns true if the specified value exists within this
		/// grid. If it exists, <see cref="x"/>, <see cref="y"/>, and
		/// <see cref="z"/> contain the first coordinates found that
		/// contain the value, searching cells in increasing
		/// x, then y, then z order. If the value cannot be
		/// found, <see cref="x"/>, <see cref="y"/>, and 
		/// <see cref="z"/> are set to -1.
		/// </summary>
		public bool XYZOf(T value, out int x, out int y, out int z) {
			int index = Array.IndexOf(_array, value);
			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}
			else {
				x = -1;
				y = -1;
				z = -1;
				return false;
			}
		}

		/// <summary>
		/// Returns true if the specified value exists within this
		/// grid. If it exists, <see cref="x"/>, <see cref="y"/>, and
		/// <see cref="z"/> contain the first coordinates found that
		/// contain the value, searching cells in decreasing
		/// x, then y, then z order. If the value cannot be
		/// found, <see cref="x"/>, <see cref="y"/>, and 
		/// <see cref="z"/> are set to -1.
		/// </summary>
		public bool LastXYZOf(T value, out int x, out int y, out int z) {
			int index = Array.LastIndexOf<T>(_array, value);
			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}
			else {
				x = -1;
				y = -1;
				z = -1;
				return false;
			}
		}

		public bool FindXYZ(Predicate<T> match, out int x, out int y, out int z) {
			int index = Array.FindIndex<T>(_array, match);
			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}
			else {
				x = -1;
				y = -1;
				z = -1;
				return false;
			}
		}

		public bool FindLastXYZ(Predicate<T> match, out int x, out int y, out int z) {
			int index = Array.FindLastIndex<T>(_array, match);
			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}
			else {
				x = -1;
				y = -1;
				z = -1;
				return false;
			}
		}

		/// <summary>
		/// Retrieves the portable hash-code of this array.
		/// </summary>
		public int GetPortableHash(PortableHasher hasher) {
			if (hasher == null) throw new ArgumentNullException("hasher");
			return hasher.GetPortableHash(_array);
		}

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt) {
			writer.Write(ToSlowArray(false), WriteFlags.None, pt);
		}

		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker) {
			T[,,] temp = new T[this._depth, this._height, this._width];
			reader.ReadContent(temp, ReadFlags.None, progressTracker);
			CopyFrom(temp, false);
		}
	}
}
