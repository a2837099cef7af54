using System;

namespace Halfling.Pooling
{
	/// <summary>
	/// Creates a new object for a pool.
	/// </summary>
	public delegate T Allocator<T>();

	/// <summary>
	/// Prepares an object as it is handed out by a pool (it may replace the object).
	/// </summary>
	public delegate void Initializer<T>(ref T obj);

	public static partial class ObjectPool<T>
	{
		/// <summary>
		/// Must be set before calling <see cref="Alloc"/>: creates new objects when the pool is empty.
		/// </summary>
		public static Allocator<T> Allocator { get; set; }

		/// <summary>
		/// Run on every object handed out by <see cref="Alloc"/> (optional).
		/// </summary>
		public static Initializer<T> Initializer { get; set; }

		/// <summary>
		/// Run on every object given back to <see cref="Recycle"/> before it returns to the pool (optional);
		/// typically clears it for reuse.
		/// </summary>
		public static Action<T> Deinitializer { get; set; }

		/// <summary>
		/// How many objects to create at once when the pool runs out (at least 1).
		/// </summary>
		public static int NewBatchCount { get; set; }
	}
}
