/*
 * Keeps items in a binary min-heap stored in a list so that the smallest item under the comparer
 * is always at index 0. The parent of index i is (i - 1) / 2, and its children are 2i + 1 and 2i +
 * 2. Enqueue appends an item and sifts it up. Every removal goes through RemoveAtIndex, which
 * fills the gap with the last item and then sifts that item up or down. Enumeration, searching and
 * copying read the backing list directly, so they see heap order rather than sorted order.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Collections {
    public class MinQueue<T> : IEnumerable<T> {
        private readonly IComparer<T> _comparer;
        /// <summary>
        /// Heap storage: each element compares greater than or equal to its parent, but siblings
        /// have no order between them.
        /// </summary>
        private readonly List<T> _list;

        public int Count {
            get {
                return this._list.Count;
            }
        }

        public int Capacity {
            get {
                return this._list.Capacity;
            }
        }

        public MinQueue() {
            this._comparer = Comparer<T>.Default;
            this._list = new List<T>();
        }

        public MinQueue(int capacity) {
            this._comparer = Comparer<T>.Default;
            this._list = new List<T>(capacity);
        }

        /// <summary>
        /// Each item is enqueued one at a time, so building from n items costs O(n log n). A null
        /// collection throws from EnqueueRange.
        /// </summary>
        public MinQueue(IEnumerable<T> collection) {
            this._comparer = Comparer<T>.Default;
            this._list = new List<T>();
            this.EnqueueRange(collection);
        }

        public MinQueue(IComparer<T> comparer) {
            if (comparer == null) {
                throw new ArgumentNullException(nameof(comparer));
            }

            this._comparer = comparer;
            this._list = new List<T>();
        }

        public MinQueue(int capacity, IComparer<T> comparer) {
            if (comparer == null) {
                throw new ArgumentNullException(nameof(comparer));
            }

            this._comparer = comparer;
            this._list = new List<T>(capacity);
        }

        public MinQueue(IEnumerable<T> collection, IComparer<T> comparer) {
            if (comparer == null) {
                throw new ArgumentNullException(nameof(comparer));
            }

            this._comparer = comparer;
            this._list = new List<T>();
            this.EnqueueRange(collection);
        }

        /// <summary>
        /// Sift-up: for example, adding at index 5 compares the item with its parent at index 2,
        /// swaps if smaller, then continues from index 2 until reaching the root.
        /// </summary>
        public void Enqueue(T item) {
            this._list.Add(item);
            for (var i = this._list.Count - 1; i > 0;) {
                var j = (i - 1) / 2;
                var p = this._list[j];
                // An item equal to its parent stops here, so items that compare equal come out in
                // no guaranteed order.
                if (this._comparer.Compare(item, p) >= 0) {
                    break;
                }

                this._list[i] = p;
                this._list[j] = item;
                i = j;
            }
        }

        public void EnqueueRange(IEnumerable<T> collection) {
            if (collection == null) {
                throw new ArgumentNullException(nameof(collection));
            }

            foreach (var item in collection) {
                this.Enqueue(item);
            }
        }

        public T Dequeue() {
            if (this.Count == 0) {
                throw new InvalidOperationException("The specified MinQueue is empty.");
            }

            var value = this._list[0];
            this.RemoveAtIndex(0);
            return value;
        }

        public T Peek() {
            if (this.Count == 0) {
                throw new InvalidOperationException("The specified MinQueue is empty.");
            }

            return this._list[0];
        }

        /// <remarks>This is an O(n) operation.</remarks>
        public bool Remove(T item) {
            // The item is found with the list's default equality, not the comparer, so an item
            // that only compares as zero against a stored one is not matched.
            var i = this._list.IndexOf(item);
            if (i >= 0) {
                this.RemoveAtIndex(i);
                return true;
            } else {
                return false;
            }
        }

        public bool RemoveWhere(Predicate<T> match) {
            if (match == null) {
                throw new ArgumentNullException(nameof(match));
            }

            // Removes only the first match in array order, which need not be the smallest matching
            // item.
            for (var i = 0; i < this._list.Count; i++) {
                if (match(this._list[i])) {
                    this.RemoveAtIndex(i);
                    return true;
                }
            }

            return false;
        }

        public int RemoveAll(Predicate<T> match) {
            if (match == null) {
                throw new ArgumentNullException(nameof(match));
            }

            // The scan runs from the end, and i is not decremented after a removal, so the element
            // moved into slot i is tested too.
            var i = this._list.Count - 1;
            var removed = 0;
            while (i >= 0) {
                // After removing the last element, i equals Count, and this bound skips the index
                // on the next pass.
                if (i < this._list.Count && match(this._list[i])) {
                    this.RemoveAtIndex(i);
                    removed++;
                } else {
                    i--;
                }
            }

            return removed;
        }

        public void Clear() {
            this._list.Clear();
        }

        /// <summary>
        /// Yields elements in heap-array order, not ascending order.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            return this._list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        public bool Contains(T item) {
            return this._list.Contains(item);
        }

        public bool Exists(Predicate<T> match) {
            return this._list.Exists(match);
        }

        public T Find(Predicate<T> match) {
            return this._list.Find(match);
        }

        public List<T> FindAll(Predicate<T> match) {
            return this._list.FindAll(match);
        }

        public void ForEach(Action<T> action) {
            this._list.ForEach(action);
        }

        public bool TrueForAll(Predicate<T> match) {
            return this._list.TrueForAll(match);
        }

        public void CopyTo(T[] array) {
            this._list.CopyTo(array);
        }

        public void CopyTo(T[] array, int arrayIndex) {
            this._list.CopyTo(array, arrayIndex);
        }

        public T[] ToArray() {
            return this._list.ToArray();
        }

        public void TrimExcess() {
            this._list.TrimExcess();
        }

        public override string ToString() {
            return Algorithms.ToString(this);
        }

        /// <summary>
        /// Replaces slot i with the last element and shrinks the list by one. If i was the last
        /// slot, both loops exit at once.
        /// </summary>
        private void RemoveAtIndex(int i) {
            var p = this._list[i] = this._list[this._list.Count - 1];
            this._list.RemoveAt(this._list.Count - 1);
            // Sift-up is needed when removing from the middle, because the moved element can be
            // smaller than the parent of slot i.
            while (i > 0 && i < this._list.Count && this._comparer.Compare(p, this._list[(i - 1) / 2]) < 0) {
                var j = (i - 1) / 2;
                this._list[i] = this._list[j];
                this._list[j] = p;
                i = j;
            }
            for (; ; ) {
                var parent = i;
                var leftChild = (i + 1) * 2 - 1;
                var rightChild = (i + 1) * 2;
                // With both children present, p ends up as the smallest of the three. For example,
                // parent 7, left 3 and right 5: p becomes 3, which is not greater than 5, so i
                // points at the left child.
                if (rightChild < this._list.Count) {
                    if (this._comparer.Compare(p, this._list[leftChild]) > 0) {
                        p = this._list[i = leftChild];
                    }

                    if (this._comparer.Compare(p, this._list[rightChild]) > 0) {
                        p = this._list[i = rightChild];
                    }
                } else if (leftChild < this._list.Count && this._comparer.Compare(p, this._list[leftChild]) > 0) {
                    p = this._list[i = leftChild];
                }

                if (i == parent) {
                    break;
                }

                // Swaps the smaller child with the parent. p then holds the sinking element again
                // for the next level.
                var iP = p;
                this._list[i] = p = this._list[parent];
                this._list[parent] = iP;
            }
        }
    }
}
