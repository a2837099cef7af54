/*
 * Stores a width×height×depth grid of T in one flat array of elements, each holding a value
 * together with the clear count under which it was written, and treats any element whose count is
 * below the array's current count as holding default(T). Cells map to the flat array with x
 * varying fastest, then y, then z. Every reader here (indexers, enumeration, the XYZ searches,
 * hashing and the copy-out methods) applies the same stale-means-default test, and every
 * single-cell write stamps the current count. Conversion to and from T[,,] takes a swapMajorOrder
 * flag: true means the multidimensional array is indexed [x, y, z], false means [z, y, x].
 * Serialization writes the [z, y, x] form, and both read paths expect that form back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Performance
{
	/// <summary>
	/// A FastClear3DArray is a 3-dimensional array whose read and write operations are
	/// O(1), where setting an element takes place by writing that element to an array. 
	/// Getting and setting elements simply requires an incremental addition of an 
	/// "int". FastClear3DArray also allows clearing of the entire array to 
	/// its initial value; call Clear to do this.
	/// 
	/// Each element carries an additional "int" "clear count"; an element whose
	/// clear count is below the array's current clear count reads as the default value.
	/// </summary>
	public partial class FastClear3DArray<T> : IEnumerable<T>, ICloneable, IGenericSerializable, IGenericContentDeserializable
	{
		#region Properties
		// ----------------------------------------------
		// Properties
		// ----------------------------------------------

		public int Width {
			// Width, Height and Depth are set only by the constructors, so the flat array length
			// equals their product for the life of the instance.
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this._width; }
		}

		public int Height {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this._height; }
		}

		public int Depth {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this._depth; }
		}

		/// <summary>
		/// The getter computes the flat index in long so that z*height*width cannot overflow int
		/// before the array access; e.g. width 4, height 3 and cell (1, 2, 1) give (1*3+2)*4+1 =
		/// 21.
		/// </summary>
		public T this[int x, int y, int z] {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				// Bounds are only asserted in debug builds. In release a coordinate outside its
				// own axis is not rejected here, and the runtime range-checks only the flat index,
				// so (-1, 1, 0) with width 4 reads flat index 3, the cell (3, 0, 0).
				Debug.Assert(x >= 0 && x < this._width);
				Debug.Assert(y >= 0 && y < this._height);
				Debug.Assert(z >= 0 && z < this._depth);

				long index = ((long)z * this._height + y) * this._width + x;
				// Reads the element in place through a ref; an element whose count is below the
				// current one reads as default whatever Value it still holds.
				ref Element e = ref this._array[index];

				// If this is an old element, "e.Value" is considered a default value.
				return (e.ClearCount < this._curClearCount) ? default : e.Value;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				// The same debug-only assertions guard writes, so in release an out-of-axis
				// coordinate can land on a neighbouring cell instead of throwing.
				Debug.Assert(x >= 0 && x < this._width);
				Debug.Assert(y >= 0 && y < this._height);
				Debug.Assert(z >= 0 && z < this._depth);

				long index = ((long)z * this._height + y) * this._width + x;
				ref Element e = ref this._array[index];
				// Writing the value and stamping the current clear count together makes a stale
				// cell live again, so a following read returns exactly this value.
				e.Value = value;
				e.ClearCount = this._curClearCount;
			}
		}

		/// <summary>
		/// Forwards to the int indexer, so the same assertions, layout and stale test apply.
		/// </summary>
		public T this[IntVector3D cell] {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this[cell.X, cell.Y, cell.Z]; }

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { this[cell.X, cell.Y, cell.Z] = value; }
		}

		/// <summary>
		/// Internal elements of the entire array. Do not use unless you know what you're doing. This uses
		/// a special element structure.
		/// </summary>
		public Element[] InternalArray {
			// Returns the backing array itself, so writes through it bypass clear-count stamping;
			// a written Value is visible only if its ClearCount is at least the array's current
			// count.
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return this._array; }
		}
		#endregion

		// ----------------------------------------------
		// Constructor methods
		// ----------------------------------------------
		#region Constructor methods

		public FastClear3DArray(int width, int height, int depth) {
			// Zero sizes are accepted and produce an empty array.
			if (width < 0) throw new ArgumentOutOfRangeException("width");
			if (height < 0) throw new ArgumentOutOfRangeException("height");
			if (depth < 0) throw new ArgumentOutOfRangeException("depth");

			// The checked long product throws OverflowException when the size exceeds long instead
			// of wrapping, and it lets the element count pass int range before the allocation
			// decides whether it fits.
			long length = checked((long)width * height * depth);

			this._width = width;
			this._height = height;
			this._depth = depth;
			// New elements start with ClearCount 0 and a default Value, so every cell reads as
			// default(T) whatever the current clear count is.
			this._array = new Element[length];
		}

		/// <summary>
		/// Copies elements from one array to a new FastClear3DArray&lt;T&gt;.
		/// </summary>
		public FastClear3DArray(T[,,] copyFrom, bool swapMajorOrder) {
			if (copyFrom == null) throw new ArgumentNullException("copyFrom");

			// True reads copyFrom as [x, y, z]. The loops write through the indexer, so each cell
			// is stamped with the current clear count.
			if (swapMajorOrder) {
				this._width = copyFrom.GetLength(0);
				this._height = copyFrom.GetLength(1);
				this._depth = copyFrom.GetLength(2);
				long length = checked((long)this._width * this._height * this._depth);
				this._array = new Element[length];

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							this[x, y, z] = copyFrom[x, y, z];
						}
					}
				}
			}
			else {
				// False treats copyFrom as [z, y, x], with dimension 0 as depth and dimension 2 as
				// width; e.g. a T[5, 3, 4] yields width 4, height 3 and depth 5.
				this._width = copyFrom.GetLength(2);
				this._height = copyFrom.GetLength(1);
				this._depth = copyFrom.GetLength(0);
				long length = checked((long)this._width * this._height * this._depth);
				this._array = new Element[length];

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							this[x, y, z] = copyFrom[z, y, x];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies elements from one FastClear3DArray&lt;T&gt; to a new FastClear3DArray&lt;T&gt;.
		/// </summary>
		public FastClear3DArray(FastClear3DArray<T> copyFrom) {
			if (copyFrom == null) throw new ArgumentNullException("copyFrom");

			// Copies the raw elements together with the source's current clear count, so cells
			// stale in the source stay stale here and every cell reads the same as in the source.
			this._width = copyFrom._width;
			this._height = copyFrom._height;
			this._depth = copyFrom._depth;

			this._array = new Element[copyFrom._array.Length];
			copyFrom._array.CopyTo(this._array, 0);
			this._curClearCount = copyFrom._curClearCount;
		}

		/// <summary>
		/// Reads the array in the [z, y, x] layout that WriteTo produces and passes false, so the
		/// dimensions come back as they were written.
		/// </summary>
		[GenericConstructor]
		protected FastClear3DArray(GenericSerialReader reader, ProgressTracker pt)
			: this(reader.Read<T[,,]>(ReadFlags.None, pt), false) {
		}

		#endregion

		#region IEnumerable<T> implementation
		// ----------------------------------------------
		// IEnumerable<T> implementation
		// ----------------------------------------------

		public void Clear() {
			// Zeroes every element, resetting each Value to default and each ClearCount to 0, in
			// time proportional to the element count; every cell then reads as default(T).
			Array.Clear(this._array, 0, this._array.Length);
		}

		/// <summary>
		/// Enumerates the items in the 3d array by enumerated each XY plane sucessively.
		/// </summary>
		public IEnumerator<T> GetEnumerator() {
			// Runs lazily with x innermost, which matches the flat array order. It reads through
			// the indexer, so stale cells yield default(T), and writes made during enumeration are
			// seen by later steps.
			for (int z = 0; z < this._depth; z++) {
				for (int y = 0; y < this._height; y++) {
					for (int x = 0; x < this._width; x++) {
						yield return this[x, y, z];
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		// ----------------------------------------------
		// Methods
		// ----------------------------------------------
		#region CopyFrom / CopyTo / ToSlowArray

		/// <summary>
		/// Copies all elements from one array to 
		/// the same location in this array.
		/// </summary>
		public void CopyFrom(FastClear3DArray<T> sourceArray) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			// Identical dimensions are required so that the two flat arrays line up cell for cell.
			if (sourceArray._width != this._width || sourceArray._height != this._height || sourceArray._depth != this._depth)
				throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

			// Copies the raw elements with their stored clear counts but keeps this array's own
			// current count, so a copied cell is live here only if its count is at least this
			// array's count.
			sourceArray._array.CopyTo(this._array, 0);
		}

		/// <summary>
		/// Copies a range of elements from one array to
		/// a new location in this array.
		/// </summary>
		public void CopyFrom(FastClear3DArray<T> sourceArray, int sourceX, int sourceY, int sourceZ, 
							 int destX, int destY, int destZ, int width, int height, int depth) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");

			// When the range covers both whole arrays and they have equal sizes, the flat array is
			// copied directly and the source's clear count is adopted, so this array then reads
			// exactly like the source.
			if (sourceX == 0 && sourceY == 0 && sourceZ == 0 && destX == 0 && destY == 0 && destZ == 0 &&
				width == this._width && width == sourceArray._width &&
				height == this._height && height == sourceArray._height &&
				depth == this._depth && depth == sourceArray._depth) {

				sourceArray._array.CopyTo(this._array, 0);
				this._curClearCount = sourceArray._curClearCount;
			}
			else {
				// Otherwise both boxes must lie inside their arrays; a zero or negative size
				// passes these checks and copies nothing.
				if (destX < 0 || destY < 0 || destZ < 0 ||
					destX + width > this._width || destY + height > this._height || destZ + depth > this._depth)
					throw new ArgumentException("Dest coordinates are out of bounds.");
				if (sourceX < 0 || sourceY < 0 || sourceZ < 0 ||
					sourceX + width > sourceArray._width || sourceY + height > sourceArray._height || sourceZ + depth > sourceArray._depth)
					throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					for (int y = 0; y < height; y++) {
						for (int x = 0; x < width; x++) {
							// Copies through both indexers, so stale source cells arrive as
							// default(T) and each destination cell is stamped with this array's
							// clear count.
							this[x + destX, y + destY, z + destZ] = sourceArray[x + sourceX, y + sourceY, z + sourceZ];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies all elements from a "slow" &lt;T&gt;[x,y,z] array to the same location in this FastClear3DArray.
		/// </summary>
		public void CopyFrom(T[,,] sourceArray, bool swapMajorOrder) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			// The slow array must have the same extents as this one under the chosen layout.
			if (swapMajorOrder) {
				int w = sourceArray.GetLength(0);
				int h = sourceArray.GetLength(1);
				int d = sourceArray.GetLength(2);

				if (w != this._width || h != this._height || d != this._depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							this[x, y, z] = sourceArray[x, y, z];
						}
					}
				}
			}
			else {
				// In the [z, y, x] layout, dimension 2 is compared with width and dimension 0 with
				// depth.
				int w = sourceArray.GetLength(2);
				int h = sourceArray.GetLength(1);
				int d = sourceArray.GetLength(0);

				if (w != this._width || h != this._height || d != this._depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							this[x, y, z] = sourceArray[z, y, x];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies a range of elements from a "slow" T[,,] array to a new location in this FastClear3DArray.
		/// </summary>
		public void CopyFrom(T[,,] sourceArray, int sourceX, int sourceY, int sourceZ, 
							 int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder) {
			if (sourceArray == null) throw new ArgumentNullException("sourceArray");
			// Destination bounds are checked against this array before the layout branch, since
			// they do not depend on the layout.
			if (destX < 0 || destY < 0 || destZ < 0 ||
				destX + width > this._width || destY + height > this._height || destZ + depth > this._depth)
				throw new ArgumentException("Dest coordinates are out of bounds.");
			if (swapMajorOrder) {
				int sw = sourceArray.GetLength(0);
				int sh = sourceArray.GetLength(1);
				int sd = sourceArray.GetLength(2);

				if (sourceX < 0 || sourceY < 0 || sourceZ < 0 ||
					sourceX + width > sw || sourceY + height > sh || sourceZ + depth > sd)
					throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					// The offsets for each axis are worked out once per loop level instead of once
					// per cell.
					int zSourceOffset = z + sourceZ;
					int zDestOffset = z + destZ;

					for (int y = 0; y < height; y++) {
						int ySourceOffset = y + sourceY;
						int yDestOffset = y + destY;

						for (int x = 0; x < width; x++) {
							int xSourceOffset = x + sourceX;
							int xDestOffset = x + destX;

							this[xDestOffset, yDestOffset, zDestOffset] = sourceArray[xSourceOffset, ySourceOffset, zSourceOffset];
						}
					}
				}
			}
			else {
				// In the [z, y, x] layout the source extents come from dimensions 2, 1 and 0,
				// while sourceX still names the x position.
				int sw = sourceArray.GetLength(2);
				int sh = sourceArray.GetLength(1);
				int sd = sourceArray.GetLength(0);

				if (sourceX < 0 || sourceY < 0 || sourceZ < 0 ||
					sourceX + width > sw || sourceY + height > sh || sourceZ + depth > sd)
					throw new ArgumentException("Source coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					int zSourceOffset = z + sourceZ;
					int zDestOffset = z + destZ;

					for (int y = 0; y < height; y++) {
						int ySourceOffset = y + sourceY;
						int yDestOffset = y + destY;

						for (int x = 0; x < width; x++) {
							int xSourceOffset = x + sourceX;
							int xDestOffset = x + destX;

							// The read index is reversed to [z, y, x] order; the write still goes
							// through the indexer and stamps the current clear count.
							this[xDestOffset, yDestOffset, zDestOffset] = sourceArray[zSourceOffset, ySourceOffset, xSourceOffset];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies all elements from the same location in this FastClear3DArray to a "slow" T[,,] array.
		/// </summary>
		public void CopyTo(T[,,] destArray, bool swapMajorOrder) {
			// Each cell written into destArray is read through the indexer, so stale cells come
			// out as default(T).
			if (destArray == null) throw new ArgumentNullException("destArray");
			if (swapMajorOrder) {
				int w = destArray.GetLength(0);
				int h = destArray.GetLength(1);
				int d = destArray.GetLength(2);

				if (w != this._width || h != this._height || d != this._depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							destArray[x, y, z] = this[x, y, z];
						}
					}
				}
			}
			else {
				// In the [z, y, x] layout, dimension 2 of destArray must equal width and dimension
				// 0 must equal depth.
				int w = destArray.GetLength(2);
				int h = destArray.GetLength(1);
				int d = destArray.GetLength(0);

				if (w != this._width || h != this._height || d != this._depth)
					throw new ArgumentException("The width, height, and depth of the specified array must be identical to this Fast2DArray.");

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							destArray[z, y, x] = this[x, y, z];
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies a range of elements from this FastClear3DArray to a "slow" &lt;T&gt;[,,] array.
		/// </summary>
		public void CopyTo(T[,,] destArray, int sourceX, int sourceY, int sourceZ, 
						   int destX, int destY, int destZ, int width, int height, int depth, bool swapMajorOrder) {
			if (destArray == null) throw new ArgumentNullException("destArray");

			// The source box is checked against this array first; destination bounds are checked
			// per layout below.
			if (sourceX < 0 || sourceY < 0 || sourceZ < 0 ||
				sourceX + width > this._width || sourceY + height > this._height || sourceZ + depth > this._depth)
				throw new ArgumentException("Source coordinates are out of bounds.");
			if (swapMajorOrder) {
				int dw = destArray.GetLength(0);
				int dh = destArray.GetLength(1);
				int dd = destArray.GetLength(2);

				if (destX < 0 || destY < 0 || destZ < 0 ||
					destX + width > dw || destY + height > dh || destZ + depth > dd)
					throw new ArgumentException("Dest coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					int zSourceOffset = z + sourceZ;
					int zDestOffset = z + destZ;

					for (int y = 0; y < height; y++) {
						int ySourceOffset = y + sourceY;
						int yDestOffset = y + destY;

						for (int x = 0; x < width; x++) {
							int xSourceOffset = x + sourceX;
							int xDestOffset = x + destX;

							destArray[xDestOffset, yDestOffset, zDestOffset] = this[xSourceOffset, ySourceOffset, zSourceOffset];
						}
					}
				}
			}
			else {
				// Destination extents come from dimensions 2, 1 and 0, and the write index is
				// reversed to [z, y, x] order.
				int dw = destArray.GetLength(2);
				int dh = destArray.GetLength(1);
				int dd = destArray.GetLength(0);

				if (destX < 0 || destY < 0 || destZ < 0 ||
					destX + width > dw || destY + height > dh || destZ + depth > dd)
					throw new ArgumentException("Dest coordinates are out of bounds.");

				for (int z = 0; z < depth; z++) {
					int zSourceOffset = z + sourceZ;
					int zDestOffset = z + destZ;

					for (int y = 0; y < height; y++) {
						int ySourceOffset = y + sourceY;
						int yDestOffset = y + destY;

						for (int x = 0; x < width; x++) {
							int xSourceOffset = x + sourceX;
							int xDestOffset = x + destX;

							destArray[zDestOffset, yDestOffset, xDestOffset] = this[xSourceOffset, ySourceOffset, zSourceOffset];
						}
					}
				}
			}
		}

		/// <summary>
		/// Converts the FastClear3DArray to a "slow" &lt;T&gt;[,,] array.
		/// </summary>
		public T[,,] ToSlowArray(bool swapMajorOrder) {
			// Allocates a new array on each call: true gives [width, height, depth] and false
			// gives [depth, height, width], with stale cells stored as default(T).
			if (swapMajorOrder) {
				var v = new T[this._width, this._height, this._depth];

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							v[x, y, z] = this[x, y, z];
						}
					}
				}

				return v;
			}
			else {
				var v = new T[this._depth, this._height, this._width];

				for (int z = 0; z < this._depth; z++) {
					for (int y = 0; y < this._height; y++) {
						for (int x = 0; x < this._width; x++) {
							v[z, y, x] = this[x, y, z];
						}
					}
				}

				return v;
			}
		}
		#endregion
		#region Clone

		/// <summary>
		/// Goes through the copy constructor, so the clone gets its own backing array and the same
		/// clear count.
		/// </summary>
		public FastClear3DArray<T> Clone() {
			return new FastClear3DArray<T>(this);
		}

		object ICloneable.Clone() {
			return Clone();
		}
		#endregion

		#region XYZToInternalIndex / InternalIndexToXYZ

		/// <summary>
		/// Uses the same layout as the indexer but computes it in int without bounds checks; e.g.
		/// width 4, height 3 and (1, 2, 1) give 21.
		/// </summary>
		public int XYZToInternalIndex(int x, int y, int z) {
			return (z * this._height + y) * this._width + x;
		}

		/// <summary>
		/// The inverse of XYZToInternalIndex: 21 with width 4 and height 3 gives x = 21 % 4 = 1,
		/// then 21 / 4 = 5, y = 5 % 3 = 2 and z = 5 / 3 = 1.
		/// </summary>
		public void InternalIndexToXYZ(int internalIndex, out int x, out int y, out int z) {
			x = internalIndex % this._width;
			internalIndex /= this._width;
			y = internalIndex % this._height;
			z = internalIndex / this._height;
		}
		#endregion
		#region XYZOf / LastXYZOf / FindXYZ / FindLastXYZ

		/// <summary>
		/// Scans the flat array from index 0, so the match returned is the one with the smallest z,
		/// then y, then x; all three coordinates are -1 when nothing matches.
		/// </summary>
		public bool XYZOf(T value, out int x, out int y, out int z) {
			int index = IndexOf();

			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}

			x = -1;
			y = -1;
			z = -1;
			return false;

			int IndexOf() {
				for (int i = 0; i < this._array.Length; i++) {
					var item = this._array[i];

					// Applies the indexer's stale test and compares with the static object.Equals,
					// so searching for default(T) matches any stale cell, and two nulls count as
					// equal.
					if (Equals((item.ClearCount < this._curClearCount) ? default : item.Value, value)) {
						return i;
					}
				}

				return -1;
			}
		}

		/// <summary>
		/// Scans from the last flat index down, returning the match with the largest z, then y,
		/// then x.
		/// </summary>
		public bool LastXYZOf(T value, out int x, out int y, out int z) {
			int index = LastIndexOf();

			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}

			x = -1;
			y = -1;
			z = -1;
			return false;

			int LastIndexOf() {
				for (int i = this._array.Length - 1; i >= 0; i--) {
					var item = this._array[i];

					if (Equals((item.ClearCount < this._curClearCount) ? default : item.Value, value)) {
						return i;
					}
				}

				return -1;
			}
		}

		/// <summary>
		/// Passes each cell's visible value to match and stops at the first true in flat order; an
		/// empty array returns false without calling match.
		/// </summary>
		public bool FindXYZ(Predicate<T> match, out int x, out int y, out int z) {
			int index = FindIndex();

			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}

			x = -1;
			y = -1;
			z = -1;
			return false;

			int FindIndex() {
				for (int i = 0; i < this._array.Length; i++) {
					var item = this._array[i];

					// Stale cells are offered to match as default(T), the same value the indexer
					// would return.
					if (match((item.ClearCount < this._curClearCount) ? default : item.Value)) {
						return i;
					}
				}

				return -1;
			}
		}

		/// <summary>
		/// Same as FindXYZ but scans from the end, so it finds the last match in flat order.
		/// </summary>
		public bool FindLastXYZ(Predicate<T> match, out int x, out int y, out int z) {
			int index = FindLastIndex();

			if (index >= 0) {
				this.InternalIndexToXYZ(index, out x, out y, out z);
				return true;
			}

			x = -1;
			y = -1;
			z = -1;
			return false;

			int FindLastIndex() {
				for (int i = this._array.Length - 1; i >= 0; i--) {
					var item = this._array[i];

					if (match((item.ClearCount < this._curClearCount) ? default : item.Value)) {
						return i;
					}
				}

				return -1;
			}
		}
		#endregion

		/// <summary>
		/// Gets a hash code for this object that will be consistent across platforms for two instances
		/// where Equals(object, object) == true.
		/// </summary>
		public int GetPortableHash(PortableHasher hasher) {
			if (hasher == null) throw new ArgumentNullException("hasher");

			int result = 17;

			for (int z = 0; z < this._depth; z++) {
				for (int y = 0; y < this._height; y++) {
					for (int x = 0; x < this._width; x++) {
						// Folds the cell hashes in x-fastest order as result*23 + h, starting from
						// 17; e.g. two cells hashing to 1 and 2 give (17*23+1)*23+2 = 9018. Stale
						// cells hash as default(T).
						result = (result * 23) + hasher.GetPortableHash(this[x, y, z]);
					}
				}
			}

			return result;
		}
		#region Generic Serialization

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker pt) {
			// Writes only the visible values, in [z, y, x] layout; clear counts are not written,
			// so stale cells are serialized as default(T).
			writer.Write(this.ToSlowArray(false), WriteFlags.None, pt);
		}

		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker) {
			// The buffer is sized from this instance's current dimensions, so CopyFrom succeeds
			// only if the stored content has those same extents; each cell is then stamped with
			// the current clear count.
			var array = new T[this._depth, this._height, this._width];
			reader.ReadContent(array, ReadFlags.None, progressTracker);
			this.CopyFrom(array, false);
		}
		#endregion
	}
}
