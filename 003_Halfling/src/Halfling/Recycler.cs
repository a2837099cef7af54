/*
 * Keeps a static pool of reusable objects for each T, held in one stack that all callers for that
 * T share. Allocator must be set before GetObject is called. When the pool is empty, GetObject
 * pushes NewBatchCount - 1 new objects and returns one more freshly allocated. RecycleObject
 * pushes objects back, and all stack access happens under a lock on the stack itself.
 */
using System;
using System.Collections.Generic;

namespace Halfling {
    public static class Recycler<T> where T : class {
        public static Func<T> Allocator { get; set; }

        /// <summary>
        /// Set to 32 by the static constructor. With 32, a call on an empty pool pushes 31 objects
        /// and returns a 32nd.
        /// </summary>
        public static int NewBatchCount { get; set; }

        public static int RecycledCount { get { lock(Recycler<T>._objects) { return Recycler<T>._objects.Count; } } }

        static Recycler() {
            Recycler<T>.NewBatchCount = 32;
        }

        public static T GetObject() {
            if(Recycler<T>.Allocator == null) throw new InvalidOperationException("Must first set the static Allocator property before calling GetObject().");

            lock(Recycler<T>._objects) {
                if(Recycler<T>._objects.Count > 0) {
                    return Recycler<T>._objects.Pop();
                }
                else {
                    // Pre-allocate new batch.
                    Recycler<T>.AddNewBatch(Recycler<T>.NewBatchCount - 1);

                    // Return one object even though we just pre-allocated one batch's worth .
                    return Recycler<T>.Allocator();
                }
            }
        }
        public static void RecycleObject(T obj) {
            if(obj == null) throw new ArgumentNullException("obj");

            lock(Recycler<T>._objects) {
                Recycler<T>._objects.Push(obj);
            }
        }

        /// <summary>
        /// A count of zero or less pushes nothing, so with NewBatchCount at 1 or below each call on
        /// an empty pool allocates only the returned object.
        /// </summary>
        private static void AddNewBatch(int count) {
            for(int i = 0; i < count; i++) {
                Recycler<T>._objects.Push(Recycler<T>.Allocator());
            }
        }

        private static readonly Stack<T> _objects = new Stack<T>();
    }
}
