/*
 * Provides pooled temporary `StringBuilder`, `HashSet` and `List` wrappers. Each type's static
 * constructor gives its `ObjectPool` an allocator and a deinitializer that clears the contents.
 * `Alloc` takes an instance from the pool, and `Dispose` hands it back through `Recycle`, which
 * fits `using` blocks. Private constructors mean new instances come only from the registered
 * allocator.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Text;

namespace Halfling.Pooling
{
	// Pooled Object Helpers
	public partial class TempStringBuilder : IDisposable
	{
		static TempStringBuilder()
		{
			ObjectPool<TempStringBuilder>.Allocator = () => new TempStringBuilder();
			ObjectPool<TempStringBuilder>.Deinitializer = (obj) => obj.StringBuilder.Clear();
		}
		private TempStringBuilder() { StringBuilder = new StringBuilder(); }

		public static TempStringBuilder Alloc() { return ObjectPool<TempStringBuilder>.Alloc(); }
		public void Dispose() { ObjectPool<TempStringBuilder>.Recycle(this); }

		/// <summary>
		/// Hands out the wrapper's own builder, so that builder shares the wrapper's pooled
		/// lifetime.
		/// </summary>
		public static implicit operator StringBuilder(TempStringBuilder tsb) { return tsb.StringBuilder; }
	}
	public class TempHashSet<T> : HashSet<T>, IDisposable
	{
		static TempHashSet()
		{
			ObjectPool<TempHashSet<T>>.Allocator = () => new TempHashSet<T>();
			// Each closed type, such as `TempHashSet<int>`, runs this constructor separately and
			// so gets its own pool settings.
			ObjectPool<TempHashSet<T>>.Deinitializer = (obj) => obj.Clear();
		}
		private TempHashSet() { }

		public static TempHashSet<T> Alloc() { return ObjectPool<TempHashSet<T>>.Alloc(); }
		public void Dispose() { ObjectPool<TempHashSet<T>>.Recycle(this); }
	}
	public class TempList<T> : List<T>, IDisposable
	{
		static TempList()
		{
			ObjectPool<TempList<T>>.Allocator = () => new TempList<T>();
			ObjectPool<TempList<T>>.Deinitializer = (obj) => obj.Clear();
		}
		private TempList() { }

		public static TempList<T> Alloc() { return ObjectPool<TempList<T>>.Alloc(); }
		public void Dispose() { ObjectPool<TempList<T>>.Recycle(this); }
	}
}
