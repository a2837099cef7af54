/*
 * Keeps primitive values packed in a GraphicsList, with a parallel list of handles so that each
 * handle knows which slot holds its value. CreatePrimitive appends to both lists and returns a
 * handle, and the handle's Data reads and writes that slot directly. Removing a handle moves the
 * last handle and its value into the freed slot. This keeps both lists free of gaps and equal in
 * length. Draw and UploadHint pass through to the GraphicsList.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Graphics
{
    /// <summary>
    /// A handle that callers hold for one primitive; Manager and Data give access to its current
    /// value.
    /// </summary>
    public abstract class ManagedPrimitive<T> : IDisposable where T : struct, ICustomPrimitive
    {
        public abstract PrimitiveManager<T> Manager { get; }

        public abstract T Data { get; set; }

        protected ManagedPrimitive() { }

        public abstract void Dispose();
    }

    public class PrimitiveManager<T> : IEnumerable, IDisposable where T : struct, ICustomPrimitive
    {
        private class InternalManagedPrimitive : ManagedPrimitive<T>
        {
            private PrimitiveManager<T> _pm;
            /// <summary>
            /// The slot of this handle in both of the manager's lists; it is set to -1 once the
            /// handle is disposed.
            /// </summary>
            private int _index;

            public override PrimitiveManager<T> Manager
            {
                get { return _pm; }
            }

            public override T Data
            {
                get
                {
                    if (_pm == null)
                        throw new ObjectDisposedException(GetType().Name);
                    return _pm._list[_index];
                }
                set
                {
                    if (_pm == null)
                        throw new ObjectDisposedException(GetType().Name);
                    _pm._list[_index] = value;
                }
            }

            public InternalManagedPrimitive(PrimitiveManager<T> pm, int index)
            {
                _pm = pm;
                _index = index;
            }

            public override void Dispose()
            {
                if (_pm == null)
                    throw new ObjectDisposedException(GetType().Name);
                // Removal swaps with the last entry: with handles A, B and C at slots 0, 1 and 2,
                // disposing A moves C into slot 0 and drops slot 2, leaving C and B. Disposing the
                // last handle just drops its slot.
                InternalManagedPrimitive last = _pm._managedPrimitives[_pm._managedPrimitives.Count - 1];
                if (last == this)
                {
                    _pm._managedPrimitives.RemoveAt(_index);
                    _pm._list.RemoveAt(_index);
                }
                else
                {
                    last.MoveIndex(_index);
                }
                // A null manager marks the handle as disposed. Later Data or Dispose calls then
                // throw, and Manager returns null, so DestroyPrimitive returns false for this
                // handle.
                _pm = null;
                _index = -1;
            }

            /// <summary>
            /// Called only on the last handle, so its old _index is the final slot, and removing
            /// that slot shifts no other entries.
            /// </summary>
            private void MoveIndex(int newIndex)
            {
                _pm._managedPrimitives[newIndex] = this;
                // The value is copied before the old slot is removed, because the removal discards
                // it.
                _pm._list[newIndex] = _pm._list[_index];
                _pm._managedPrimitives.RemoveAt(_index);
                _pm._list.RemoveAt(_index);
                _index = newIndex;
            }
        }

        private bool _disposed;
        private GraphicsList<T> _list;
        /// <summary>
        /// Entry i holds the handle whose _index is i, matching slot i of _list; both lists are
        /// grown and shrunk together.
        /// </summary>
        private List<InternalManagedPrimitive> _managedPrimitives;

        public int Count
        {
            get { return _list.Count; }
        }

        public PrimitiveManager(GraphicsManager gfx)
        {
            if (gfx == null)
                throw new ArgumentNullException("gfx");
            _list = new GraphicsList<T>(gfx);
            _managedPrimitives = new List<InternalManagedPrimitive>();
        }
        public PrimitiveManager(GraphicsManager gfx, int initialCapacity)
        {
            if (gfx == null)
                throw new ArgumentNullException("gfx");
            _list = new GraphicsList<T>(gfx, initialCapacity);
            _managedPrimitives = new List<InternalManagedPrimitive>(initialCapacity);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _list.Dispose();
                }
                _disposed = true;
            }
        }

        public ManagedPrimitive<T> CreatePrimitive(T primitive)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
            int index = _managedPrimitives.Count;
            InternalManagedPrimitive mp = new InternalManagedPrimitive(this, index);
            _managedPrimitives.Add(mp);
            _list.Add(primitive);
            return mp;
        }

        public bool DestroyPrimitive(ManagedPrimitive<T> mp)
        {
            if (mp == null)
                throw new ArgumentNullException("mp");
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
            InternalManagedPrimitive imp = mp as InternalManagedPrimitive;
            // Handles of another type, handles from another manager and already disposed handles,
            // whose Manager is null, all return false.
            if (imp != null && imp.Manager == this)
            {
                imp.Dispose();

                return true;
            }
            return false;
        }

        public void Clear()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
            // Destroying from the end takes the last-handle branch each time, so no values are
            // moved.
            while (Count > 0)
                DestroyPrimitive(_managedPrimitives[Count - 1]);
        }

        public void UploadHint()
        {
            _list.UploadHint();
        }

        /// <summary>
        /// DO NOT CALL. Used by <see cref="GraphicsManager"/>.
        /// </summary>
        public void Draw(GraphicsManager gfx)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
            _list.Draw(gfx);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        /// <summary>
        /// Yields the handles in slot order. Disposing a handle during enumeration changes the
        /// list, and the List&lt;T&gt; enumerator then throws.
        /// </summary>
        public IEnumerator<ManagedPrimitive<T>> GetEnumerator()
        {
            return _managedPrimitives.GetEnumerator();
        }
    }
}
