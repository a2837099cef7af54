using System.Collections.Generic;
using System;
using Condition = System.Func<bool>;
using System.Text;
using System.Collections.Concurrent;
using System.Collections;
using Microsoft.Scripting.Utils;
using Halfling.Random;

namespace Halfling.Pooling
{
    /// <summary>
    /// A static class that allows for pooling of any non-value type object, such as temporary compile-time 
    /// collections. Pooling these objects that are constantly being created and allocated reduces the
    /// frequency of garbage collection sweeps and improves performance. Because many of these pooled 
    /// objects are of fixed size, it can also greatly reduce memory fragmentation.
    /// </summary>
    /// <typeparam name="T">Type of the pooled object.</typeparam>
    public static class ObjectPool<T> where T : class
    {
        /// <summary>
        /// Must be set before calling <see cref="Alloc"/>; the function that is run to
        /// allocate new objects of type <typeparamref name="T"/> when no more free objects
        /// are available in the pool.
        /// </summary>
        public static Func<T> Allocator { get; set; }
        /// <summary>
        /// The function that is run on every object handed out by <see cref="Alloc"/>.
        /// Can be useful for situations such as setting pooled object base capacity.
        /// </summary>
        public static Action<T> Initializer { get; set; }
        /// <summary>
        /// The function that is only run on deallocated objects before returning to the pool.
        /// Typically cleans the object up for future use.
        /// </summary>
        public static Action<T> Deinitializer { get; set; }
        /// <summary>
        /// Must be set before calling <see cref="Alloc"/>; the number of new objects to
        /// add to the pool when pool objects run out.
        /// </summary>
        public static int NewBatchCount { get; set; }

        private static ThreadLocal<Stack<T>> s_pool;

        public static T Alloc()
        {
            if (Allocator == null)
            {
                throw new InvalidOperationException("Must first set the static Allocator property before calling Alloc().");
            }

            T result;

            var stack = s_pool.GetOrCreate(() => new Stack<T>());

            if (stack.Count == 0)
            {
                // Pool is empty, so refill it and allocate the returned object directly
                AddNewBatch(NewBatchCount - 1);

                result = Allocator();
            }
            else
            {
                // Pop from the pool
                result = stack.Pop();
            }

            Initializer?.Invoke(result);

            return result;
        }
        public static void Recycle(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            Deinitializer?.Invoke(obj);
            
            var stack = s_pool.GetOrCreate(() => new Stack<T>());
            stack.Push(obj);
        }

        private static void AddNewBatch(int count)
        {
            var stack = s_pool.GetOrCreate(() => new Stack<T>());

            for (int i = 0; i < count; ++i)
            {
                stack.Push(Allocator());
            }
        }

        static ObjectPool()
        {
            s_pool = new ThreadLocal<Stack<T>>();
            NewBatchCount = 1;
        }
    }

    /// <summary>
    /// The base class for all pooled objects. The object will be pooled when
    /// its reference count hits zero.
    /// </summary>
    public abstract partial class ReferenceCounted : IDisposable
    {
        public bool IsDestroyed => _refCount == 0;
        /// <summary>
        /// Increases the object's reference count so it won't be destroyed until
        /// another <see cref="Release"/> call occurs.
        /// </summary>
        /// <returns>
        /// An IDisposable that will call release upon disposing.
        /// </returns>
        public IDisposable Retain()
        {
            if (IsDestroyed)
            {
                // Object has already been destroyed, so don't go any further as we've
                // likely released the wrapped object already which we can't retain again
                throw new InvalidOperationException(
                    "Cannot retain an object whose reference count is zero and thus has been destroyed.");
            }

            _refCount++;
            return this;
        }
        /// <summary>
        /// Reduces the object's reference count, and if the count is zero,
        /// the object is destroyed.
        /// </summary>
        public void Release()
        {
            if (IsDestroyed)
            {
                // Object has already been destroyed, so don't go any further as we've
                // likely released the wrapped object already which we can't release again
                throw new InvalidOperationException(
                    "Cannot further release an object whose reference count is zero and thus has been destroyed.");
            }

            _refCount--;

            if (_refCount == 0)
            {
                Destroy();
            }
        }

        /// <summary>
        /// Alias for <see cref="Release"/> so that ReferenceCounted can be used in a using
        /// statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            Release();
        }

        protected ReferenceCounted()
        {
            _refCount = 1;
        }
    }

    /// <summary>
    /// A temporary dictionary that can be automatically be recycled back into object pools when
    /// it is no longer used.
    /// </summary>
    public class TempDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
    {
        static TempDictionary()
        {
            ObjectPool<TempDictionary<TKey, TValue>>.Allocator = () =>
            {
                return new TempDictionary<TKey, TValue>();
            };
            ObjectPool<TempDictionary<TKey, TValue>>.Deinitializer = (obj) =>
            {
                obj.Clear();
            };
        }

        private TempDictionary()
        {
			
        }

        public static TempDictionary<TKey, TValue> Alloc()
		{
			return ObjectPool<TempDictionary<TKey, TValue>>.Alloc();
		}

        public void Dispose()
        {
            ObjectPool<TempDictionary<TKey, TValue>>.Recycle(this);
        }
    }

    /// <summary>
    /// A temporary queue that can be automatically be recycled back into object pools when
    /// it is no longer used.
    /// </summary>
    public class TempQueue<T> : Queue<T>, IDisposable
    {
        static TempQueue()
        {
            ObjectPool<TempQueue<T>>.Allocator = () =>
            {
                return new TempQueue<T>();
            };
            ObjectPool<TempQueue<T>>.Deinitializer = (obj) =>
            {
                obj.Clear();
            };
        }

        private TempQueue()
        {

        }

        public static TempQueue<T> Alloc()
        {
            return ObjectPool<TempQueue<T>>.Alloc();
        }

        public void Dispose()
        {
            ObjectPool<TempQueue<T>>.Recycle(this);
        }
    }

    /// <summary>
    /// A temporary rand roulette wheel that can be automatically be recycled back into 
    /// object pools when it is no longer used.
    /// </summary>
    public class TempRouletteWheel<T> : RouletteWheel<T>, IDisposable
    {
        static TempRouletteWheel()
        {
            ObjectPool<TempRouletteWheel<T>>.Allocator = () =>
            {
                return new TempRouletteWheel<T>();
            };
            ObjectPool<TempRouletteWheel<T>>.Deinitializer = (obj) =>
            {
                obj.Clear();
            };
        }

        private TempRouletteWheel()
        {

        }

        public static TempRouletteWheel<T> Alloc()
        {
            return ObjectPool<TempRouletteWheel<T>>.Alloc();
        }

        public void Dispose()
        {
            ObjectPool<TempRouletteWheel<T>>.Recycle(this);
        }
    }

    /// <summary>
    /// A temporary stack that can be automatically be recycled back into object pools when
    /// it is no longer used.
    /// </summary>
    public class TempStack<T> : Stack<T>, IDisposable
    {
        static TempStack()
        {
            ObjectPool<TempStack<T>>.Allocator = () =>
            {
                return new TempStack<T>();
            };
            ObjectPool<TempStack<T>>.Deinitializer = (obj) =>
            {
                obj.Clear();
            };
        }

        private TempStack()
        {

        }

        public static TempStack<T> Alloc()
        {
            return ObjectPool<TempStack<T>>.Alloc();
        }

        public void Dispose()
        {
            ObjectPool<TempStack<T>>.Recycle(this);
        }
    }

    /// <summary>
    /// A temporary string builder that can be automatically be recycled back into object pools when
    /// it is no longer used.
    /// </summary>
    public partial class TempStringBuilder : IDisposable
    {
        static TempStringBuilder()
        {
            ObjectPool<TempStringBuilder>.Allocator = () =>
            {
                return new TempStringBuilder();
            };
            ObjectPool<TempStringBuilder>.Deinitializer = (obj) =>
            {
                obj.StringBuilder.Clear();
            };
        }

        private TempStringBuilder()
        {
            StringBuilder = new StringBuilder();
        }

        public static TempStringBuilder Alloc()
        {
            return ObjectPool<TempStringBuilder>.Alloc();
        }

        public void Dispose()
        {
            ObjectPool<TempStringBuilder>.Recycle(this);
        }

        public override string ToString()
        {
            return StringBuilder.ToString();
        }

        public static implicit operator StringBuilder(TempStringBuilder tsb)
        {
            return tsb.StringBuilder;
        }
    }

    /// <summary>
    /// A temporary hash set that can be automatically be recycled back into object pools when
    /// it is no longer used.
    /// </summary>
    public class TempHashSet<T> : HashSet<T>, IDisposable
    {
        static TempHashSet()
        {
            ObjectPool<TempHashSet<T>>.Allocator = () =>
            {
                return new TempHashSet<T>();
            };
            ObjectPool<TempHashSet<T>>.Deinitializer = (obj) =>
            {
                obj.Clear();
            };
        }

        private TempHashSet()
        {

        }

        public static TempHashSet<T> Alloc()
        {
            return ObjectPool<TempHashSet<T>>.Alloc();
        }

        public void Dispose()
        {
            ObjectPool<TempHashSet<T>>.Recycle(this);
        }
    }

    /// <summary>
    /// A temporary list that can be automatically be recycled back into object pools when
    /// it is no longer used.
    /// </summary>
    public class TempList<T> : List<T>, IDisposable
    {
        static TempList()
        {
            ObjectPool<TempList<T>>.Allocator = () =>
            {
                return new TempList<T>();
            };
            ObjectPool<TempList<T>>.Deinitializer = (obj) =>
            {
                obj.Clear();
            };
        }

        private TempList()
        {

        }

        public static TempList<T> Alloc()
        {
            return ObjectPool<TempList<T>>.Alloc();
        }

        public static TempList<T> Alloc(IList<T> copyFrom, int copyFromStartIndex, int count)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException(nameof(copyFrom));
            }

            var list = TempList<T>.Alloc();
            list.Capacity = Math.Max(count, list.Capacity);
            for (int i = 0; i < count; ++i)
            {
                list.Add(copyFrom[i + copyFromStartIndex]);
            }
            return list;
        }

        public static TempList<T> Alloc(IList<T> copyFrom)
        {
            if (copyFrom == null)
            {
                throw new ArgumentNullException(nameof(copyFrom));
            }

            return Alloc(copyFrom, 0, copyFrom.Count);
        }

        public void Dispose()
        {
            ObjectPool<TempList<T>>.Recycle(this);
        }
    }
}
