using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using Halfling.Collections;
using Halfling.Performance;

namespace Halfling.Graphics{
	/// <summary>
	/// Represents a non-fixed-size mutable collection of primitives, which can be accessed by index.
	/// </summary>
	/// <typeparam name="T">The type of primitive the set can store.</typeparam>
	/// <remarks>
	/// <para>
	/// This class contains a multitude of methods for editing the content of the collection.
	/// The GraphicsArray class (which is the underlying collection) lowers function-call overhead by copying data into a
	/// hardware-accessible buffer in bulk, if possible. Thus, batching primitives in a single GraphicsArray
	/// object will increase rendering speed.</para>
	/// </remarks>
	public partial class GraphicsList<T> : ListBase<T>, IDisposable where T : struct, ICustomPrimitive{
		#region IList
		/// <summary>
		/// Gets the primitive at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the primitive to get or set.</param>
		/// <returns>The primitive stored at the specified index.</returns>
		public override T this[int index] {
			get => _array[index];
			set => _array[index] = value;
		}

		/// <summary>
		/// Gets the number of primitives contained in this set.
		/// </summary>
		/// <returns>The number of primitives contained in this GraphicsArray.</returns>
		public override int Count =>
			_count;
		#endregion





		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicsList{T}"/> class with the default initial capacity and default performance mode.
		/// </summary>
		/// <param name="gfx">The <see cref="GraphicsManager"/> object to use to create the list.</param>
		/// <param name="perfMode">A 2D performance value indicating how often the set changes versus how often it is drawn.</param>
		/// <exception cref="ArgumentNullException"><paramref name="gfx"/> is null.</exception>
		public GraphicsList(GraphicsManager gfx, PerformanceMode perfMode)
			: this(gfx, 32, perfMode) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicsList{T}"/> class with the specified initial capacity and performance mode.
		/// </summary>
		/// <param name="gfx">The <see cref="GraphicsManager" /> object to use to create the list.</param>
		/// <param name="initialCapacity">The initial number of elements that the set can contain.</param>
		/// <param name="perfMode">A value indicating how often the set changes versus how often it is drawn.</param>
		/// <exception cref="ArgumentException"><paramref name="perfMode"/> is PerformanceMode.Immutable.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="gfx"/> is null.</exception>
		public GraphicsList(GraphicsManager gfx, int initialCapacity, PerformanceMode perfMode) {
			if (gfx == null){
				throw new ArgumentNullException(paramName: "gfx");
			}
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode)){
				throw new InvalidEnumArgumentException(argumentName: "perfMode", invalidValue: (int)perfMode, enumClass: typeof(PerformanceMode));
			}
			if (perfMode == PerformanceMode.Immutable){
				throw new ArgumentException(message: "Performance mode cannot be Immutable.", paramName: "perfMode");
			}

			_array = gfx.CreateGraphicsArray<T>(initialCapacity, perfMode);
		}

		#endregion

		#region Batch Stuff
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting
		/// unmanaged resources.
		/// </summary>
		public void Dispose()
			=> Dispose(true);

		/// <summary>
		/// Frees, releases, or resets unmanaged resources. When overridden by a derived class,
		/// disposes the specified value.
		/// </summary>
		/// <param name="disposing"><see langword="true" /> to also dispose the underlying GraphicsArray.</param>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					_array.Dispose();
				}
				_disposed = true;
			}
		}

		/// <summary>
		/// Appends the specified primitive to the end of the set.
		/// </summary>
		/// <param name="primitive">The primitive to be appended to the end of the GraphicsArray.</param>
		/// <remarks>
		/// <para>If nessecary, this reserves space at the end of the GraphicsArray,
		/// causing a performance hit.</para></remarks>
		public override void Add(T primitive) {
			if (_count + 1 > _array.Size) {
				_array.Resize((int)((_count + 1) * 2f));
			}

			_array[_count] = primitive;
			_count += 1;
		}

		/// <summary>
		/// Appends the specified primitives to the end of the set.
		/// </summary>
		/// <param name="primitives">The primitives to be appended to the end of the GraphicsArray.</param>
		/// <exception cref="ArgumentNullException"><paramref name="primitives"/> is null.</exception>
		/// <remarks>
		/// <para>If nessecary, this reserves space at the end of the GraphicsArray,
		/// causing a performance hit.</para></remarks>
		/// <seealso cref="Add(T)"/>
		public void AddRange(params T[] primitives) {
			if (primitives == null) {
				throw new ArgumentNullException(paramName: "primitives");
			}
			if (_count + primitives.Length > _array.Size) {
				_array.Resize((int)((_count + primitives.Length) * 2f));
			}

			for (var i = 0; i < primitives.Length; ++i) {
				_array[_count] = primitives[i];
				_count += 1;
			}
		}

		/// <summary>
		/// Removes the primitive at the specified index of the set.
		/// </summary>
		/// <param name="index">The zero-based index of the primitive to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is negative.</exception>
		/// <remarks>
		/// <para>This method has a <c>O(n)</c> performance cost.</para></remarks>
		public override void RemoveAt(int index) {
			RemoveRange(index, 1);
		}

		/// <summary>
		/// Removes a range of primitives from a set.
		/// </summary>
		/// <param name="index">The zero-based index of the first primitive to remove.</param>
		/// <param name="count">The number of primitives to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is negative, or <paramref name="count"/>
		/// is less than one.</exception>
		/// <exception cref="ArgumentException">The index of the last primitive that is
		/// being removed is past the end of the set.</exception>
		/// <remarks>
		/// <para>This method has a <c>O(n)</c> performance cost.</para></remarks>
		public override void RemoveRange(int index, int count) {
			if (index < 0) {
				throw new ArgumentOutOfRangeException(paramName: "index");
			}
			if (count < 1) {
				throw new ArgumentOutOfRangeException(paramName: "count");
			}
			if (index + count > _count) {
				throw new ArgumentException(message: "Index of last Quad must not be past end of batch.");
			}

			for (var i = index; i < _count - count; ++i) {
				_array[i] = _array[i + count];
			}

			_count -= count;
		}

		/// <summary>
		/// Inserts a primitive into the set at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the primitive should be inserted.</param>
		/// <param name="primitive">The primitive to insert.</param>
		/// <remarks>
		/// <para>This method has a <c>O(n)</c> performance cost.</para></remarks>
		public override void Insert(int index, T primitive) {
			ReplaceRange(index, 0, new T[] { primitive });
		}

		/// <summary>
		/// Inserts primitives into the set at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the primitive should be inserted.</param>
		/// <param name="primitives">An array containing primitives to insert.</param>
		/// <exception cref="ArgumentNullException"><paramref name="primitives"/> is null.</exception>
		/// <remarks>
		/// <para>This method has a <c>O(n)</c> performance cost.</para></remarks>
		public void InsertRange(int index, params T[] primitives) {
			ReplaceRange(index, 0, primitives);
		}
		/// <summary>
		/// Inserts primitives into the set at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the primitive should be inserted.</param>
		/// <param name="primitives">An <see cref="IList{T}"/> object containing primitives to insert.</param>
		/// <exception cref="ArgumentNullException"><paramref name="primitives"/> is null.</exception>
		/// <remarks>
		/// <para>This method has a <c>O(n)</c> performance cost.</para></remarks>
		public void InsertRange(int index, IList<T> primitives) {
			ReplaceRange(index, 0, primitives);
		}

		/// <summary>
		/// Replaces a number of primitives at a specified index.
		/// </summary>
		/// <param name="index">The index of the primitive to start replacing</param>
		/// <param name="count">The number of primitives to replace.</param>
		/// <param name="primitives">An array containing the primitives to place into the set.</param>
		/// <remarks>
		/// <para>If adding the primitives would exceed the capacity of the set, the set is resized to fit.
		/// This method has a <c>O(n)</c> performance cost.</para>
		/// </remarks>
		public void ReplaceRange(int index, int count, params T[] primitives) {
			ReplaceRange(index, count, (IList<T>)primitives);
		}
		/// <summary>
		/// Replaces a number of primitives at a specified index.
		/// </summary>
		/// <param name="index">The index of the primitive to start replacing.</param>
		/// <param name="count">The number of primitives to replace.</param>
		/// <param name="primitives">An <see cref="IList{T}"/> object containing the primitives to place into the set.</param>
		/// <exception cref="ArgumentNullException"><paramref name="primitives"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than zero or larger than the number
		/// of primitives in this set.<br/>
		/// -or-<br/>
		/// <paramref name="count"/> is less than zero, or <paramref name="index"/> plus <paramref name="count"/> is larger
		/// than the number of primitives in this set.</exception>
		/// <remarks>
		/// <para>If adding the primitives would exceed the capacity of the set, the set is resized to fit.
		/// This method has a <c>O(n)</c> performance cost.</para>
		/// </remarks>
		public void ReplaceRange(int index, int count, IList<T> primitives) {
			if (primitives == null) {
				throw new ArgumentNullException(paramName: "primitives");
			}
			if (index < 0 || index > _count) {
				throw new ArgumentOutOfRangeException(paramName: "index");
			}
			if (count < 0 || index + count > _count) {
				throw new ArgumentOutOfRangeException(paramName: "count");
			}

			var newSize = _count + primitives.Count - count;

			if (newSize > _array.Size) {
				_array.Resize((int)(newSize * 2f));
			}

			var sizeDiff = (newSize - _count);
			if (sizeDiff > 0) {
				_count = newSize;

				var prevHeadPtr = _count - 1;

				for (var i = prevHeadPtr; i >= index + sizeDiff; i -= 1) {
					_array[i] = _array[i - sizeDiff];
				}
			} else if (sizeDiff < 0) {
				_count = newSize;

				for (var i = index + primitives.Count; i < _count; ++i) {
					_array[i] = _array[i - sizeDiff];
				}
			}

			for (var i = 0; i < primitives.Count; ++i) {
				_array[index + i] = primitives[i];
			}
		}

		/// <summary>
		/// Discards all of the primitives in the set, making it 100% empty.
		/// </summary>
		/// <remarks>
		/// <para>This method has a <c>O(1)</c> performance cost.</para>
		/// </remarks>
		public override void Clear() {
			_count = 0;
		}
		#endregion

		#region Primitive Specific Stuff
		/// <summary>
		/// Notifies this GraphicsArray that the primitives in this set can be copied as quickly
		/// as possible to another.
		/// </summary>
		/// <remarks>
		/// <para>This method simply shortcuts to GraphicsArray.UploadHint.</para></remarks>
		/// <seealso cref="GraphicsArray{T}.UploadHint()"/>
		public void UploadHint() {
			_array.UploadHint();
		}

		/// <summary>
		/// Copies all of the primitives of the source batch into this one.
		/// </summary>
		/// <param name="array">The source set.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <seealso cref="GraphicsArray{T}.CopyTo(GraphicsArray{T}, int)"/>
		public void CopyTo(GraphicsArray<T> array) {
			CopyTo(0, array, 0, Count);
		}
		/// <summary>
		/// Copies the set of primitives into another one.
		/// </summary>
		/// <param name="array">The destination set.</param>
		/// <param name="arrayIndex">The index to start writing to on the destination set.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <seealso cref="GraphicsArray{T}.CopyTo(GraphicsArray{T}, int)"/>
		public void CopyTo(GraphicsArray<T> array, int arrayIndex) {
			CopyTo(0, array, arrayIndex, Count);
		}
		/// <summary>
		/// Copies the set of primitives to another set, but only copies a range of the items.
		/// </summary>
		/// <param name="index">The index to start copying from in this set.</param>
		/// <param name="array">The destination set to write to.</param>
		/// <param name="arrayIndex">The index to start writing to on the destination set.</param>
		/// <param name="count">The number of primitives to copy.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is null.</exception>
		/// <seealso cref="GraphicsArray{T}.CopyTo(int, GraphicsArray{T}, int, int)"/>
		public void CopyTo(int index, GraphicsArray<T> array, int arrayIndex, int count) {
			if (array == null) {
				throw new ArgumentNullException(paramName: "array");
			}

			for (var i = 0; i < count; i++) {
				array[i + arrayIndex] = this[i + index];
			}
		}

		/// <summary>
		/// Draws the all primitives in this set.
		/// </summary>
		/// <param name="gfx">The <see cref="GraphicsManager"/> to use to draw the primitives.</param>
		/// <remarks>This method uses the current camera to draw the primitives on the graphics device.</remarks>
		public void Draw(GraphicsManager gfx) {
			Draw(gfx, 0, _count);
		}
		/// <summary>
		/// Draws contained primitives.
		/// </summary>
		/// <param name="gfx">The <see cref="GraphicsManager"/> to use to draw the primitives.</param>
		/// <param name="index">The zero-based index to start drawing primitives from.</param>
		/// <param name="count">The number of primitives to draw.</param>
		/// <remarks>This method uses the current camera to draw the primitives on the graphics device.</remarks>
		public void Draw(GraphicsManager gfx, int index, int count) {
			if (index < 0) {
				throw new ArgumentOutOfRangeException(paramName: "index");
			}
			if (count < 0) {
				throw new ArgumentOutOfRangeException(paramName: "count");
			}
			if ((index + count) > this._count) {
				throw new ArgumentException(message: "Index of last primitive must not be past end of batch.");
			}

			gfx.Draw(_array, index, count);
		}
		#endregion
	}
}
