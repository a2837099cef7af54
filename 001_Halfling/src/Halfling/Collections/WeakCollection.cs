using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace Halfling.Collections
{

	/// <summary>
	/// Represents a collection of weak references to objects.
	/// </summary>
	/// <typeparam name="T">The type of object to reference. This type must be a reference type.</typeparam>
	public class WeakCollection<T> : ICollection<T>, IDisposable
		where T : class
	{
		/// <summary>
		/// Gets an approximate number of objects currently in the collection.
		/// </summary>
		/// <param name="purge">Specify whether to remove empty references before returning the count. This results in a more accurate but slower count.</param>
		public int GetCount(bool purge)
		{
			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");

			if (purge)
				Purge();

			return _handles.Count;
		}

		/// <summary>
		/// Initializes an instance of the <see cref="WeakCollection" /> class.
		/// </summary>
		/// <param name="capacity">Initial collection capacity. This value will be increased if needed.</param>
		/// <param name="trackResurrection">True to keep track of objects even after their finalizers are executed.</param>
		public WeakCollection(int capacity = 8, bool trackResurrection = false)
		{
			if (capacity <= 0)
				throw new ArgumentOutOfRangeException("capacity");

			_handles = new List<GCHandle>(capacity);
			_trackResurrection = trackResurrection;
		}

		~WeakCollection()
		{
			Dispose();
		}

		/// <summary>
		/// Releases all handles to objects in the collection.
		/// </summary>
		public void Dispose()
		{
			// Free all handles
			if (_disposed)
				return;

			for (int i = 0; i < _handles.Count; i++)
				_handles[i].Free();


			_disposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Adds an object to the collection.
		/// </summary>
		public void Add(T obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");


			// Remove released references when the collection is full or has grown a lot since the last purge
			if (_handles.Count == _handles.Capacity || _handles.Count + 1 > _countAfterLastPurge * 2)
				Purge();


			// Get a new handle for the object
			GCHandleType handleType = _trackResurrection ? GCHandleType.WeakTrackResurrection : GCHandleType.Weak;
			GCHandle handle = GCHandle.Alloc(obj, handleType);

			// Add it to the known handles
			_handles.Add(handle);

			_version++;
		}

		/// <summary>
		/// Removes an object from the collection.
		/// </summary>
		/// <returns>True if the object was successfully removed; otherwise false.</returns>
		public bool Remove(T obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");

			// Remove it if found
			int index = IndexOf(obj);

			if (index >= 0)
			{
				_handles[index].Free();
				_handles.RemoveAt(index);

				_countAfterLastPurge--;
				_version++;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes all objects from the collection.
		/// </summary>
		public void Clear()
		{
			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");


			// Free handles while leaving space for reuse
			for (int i = 0; i < _handles.Count; i++)
				_handles[i].Free();

			_handles.Clear();

			_countAfterLastPurge = 0;
			_version++;
		}

		/// <summary>
		/// Gets a value indicating whether the specified object is in the collection.
		/// </summary>
		/// <param name="obj">The object to locate in the collection.</param>
		/// <returns>True if the item is contained in the collection; otherwise false.</returns>
		public bool Contains(T obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");

			return IndexOf(obj) >= 0;
		}


		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public Enumerator GetEnumerator()
		{
			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");

			return new Enumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();



		/// <summary>
		/// Copies the elements of the collection to an array.
		/// </summary>
		/// <param name="array">The destination array.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		/// <returns>The number of items copied.</returns>
		public int CopyTo(T[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException("array");

			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException("arrayIndex");

			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");


			bool removedNullReferences = false;
			for (int i = 0; i < _handles.Count; )
			{
				GCHandle handle = _handles[i];
				object obj = handle.Target;


				// Check if the object has been gc'ed and remove it if so
				if (obj == null)
				{
					handle.Free();
					_handles.RemoveAt(i);

					removedNullReferences = true;
					continue;
				}


				// Check out of bounds
				if (arrayIndex >= array.Length)
				{
					if (removedNullReferences)
						_version++;

					throw new ArgumentOutOfRangeException("arrayIndex");
				}

				// Add to destination array
				array[arrayIndex++] = (T)obj;

				// Continue to next object
				i++;
			}
			

			_countAfterLastPurge = _handles.Count;

			if (removedNullReferences)
				_version++;


			return _handles.Count;
		}

		void ICollection<T>.CopyTo(T[] array, int arrayIndex) => CopyTo(array, arrayIndex);

		int ICollection<T>.Count => throw new NotSupportedException("The exact number of living objects in a WeakCollection can never be ascertained. Call GetCount() to get an approximate count of objects.");
		bool ICollection<T>.IsReadOnly => false;


		/// <summary>
		/// Attempts to release all freed objects from the collection.
		/// </summary>
		public void Purge()
		{
			if (_disposed)
				throw new ObjectDisposedException("WeakCollection");


			bool removedNullReferences = false;
			for (int i = 0; i < _handles.Count; )
			{
				GCHandle handle = _handles[i];

				// Check if the object has been gc'ed and mark it as released if so
				if (handle.Target == null)
				{
					handle.Free();
					_handles.RemoveAt(i);

					removedNullReferences = true;
					continue;
				}

				// Continue to next object
				i++;
			}


			_countAfterLastPurge = _handles.Count;

			if (removedNullReferences)
				_version++;
		}


		private int IndexOf(T obj)
		{
			bool removedNullReferences = false;
			for (int i = 0; i < _handles.Count; )
			{		
				GCHandle handle = _handles[i];
				object target = handle.Target;

				// Check if the item was found
				if (Equals(target, obj))
					return i;

				// Check if the object was gc'ed and remove the handle if so
				if (target == null)
				{
					handle.Free();
					_handles.RemoveAt(i);
					_countAfterLastPurge--;

					removedNullReferences = true;
					continue;
				}

				// Continue to the next object
				i++;
			}

			if (removedNullReferences)
				_version++;


			// Not found
			return -1;
		}

		#region Private fields
		private readonly bool _trackResurrection;
		private readonly List<GCHandle> _handles;

		private bool _disposed;
		private int _countAfterLastPurge;
		private int _version;
		#endregion


		/// <summary>
		/// Represents an enumerator for the <see cref="WeakCollection" /> class.
		/// </summary>
		public struct Enumerator : IEnumerator<T>
		{

			/// <summary>
			/// Gets a reference to the item at the current position of the enumerator.
			/// </summary>
			public T Current
			{
				get
				{
					if (_current == null)
						throw new InvalidOperationException("No current element.");

					return _current;
				}
			}



			/// <summary>
			/// Initializes an instance of the <see cref="Enumerator" /> class.
			/// </summary>
			public Enumerator(WeakCollection<T> collection)
			{
				if (collection == null)
					throw new ArgumentNullException("collection");

				_collection = collection;
				_index = 0;
				_version = collection._version;

				_current = null;
			}



			/// <summary>
			/// Releases all resources used by the <see cref="Enumerator" />.
			/// </summary>
			public void Dispose() { }

			/// <summary>
			/// Moves to the next item in the collection.
			/// </summary>
			/// <returns>True if successful.</returns>
			public bool MoveNext()
			{

				if (_version != _collection._version)
					throw new InvalidOperationException("WeakCollection was modified while it was being enumerated. This can happen when calling almost any method on the WeakCollection due to purging.");


				if (_collection._disposed)
					throw new ObjectDisposedException("WeakCollection");


				while (_index < _collection._handles.Count)
				{

					// Get next weak reference handle
					GCHandle handle = _collection._handles[_index];
					object obj = handle.Target;

					// Check if the object has been gc'ed and remove it if so
					if (obj == null)
					{
						handle.Free();
						_collection._handles.RemoveAt(_index);

						_collection._countAfterLastPurge--;
						_collection._version++;
						_version++;
						continue;
					}


					// Reference to next object found

					// Continue to next object
					_index++;

					_current = (T)obj;
					return true;
				}


				// No more objects
				_current = null;
				return false;
			}

			/// <summary>
			/// Resets the enumerator back to the beginning of the collection.
			/// </summary>
			public void Reset()
			{

				if (_collection._disposed)
					throw new ObjectDisposedException("WeakCollection");


				_index = 0;
				_version = _collection._version;

				_current = null;
			}

			object IEnumerator.Current => Current;

			// Private
			private T _current;

			// Enumeration state
			private readonly WeakCollection<T> _collection;
			private int _index;
			private int _version;
		}

	}
}
