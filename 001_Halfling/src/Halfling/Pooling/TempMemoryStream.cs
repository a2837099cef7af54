using System.IO;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary memory stream.
	/// </summary>
	public class TempMemoryStream : MemoryStream
	{
		static TempMemoryStream()
		{
			ObjectPool<TempMemoryStream>.Allocator =
				() => new TempMemoryStream();
			ObjectPool<TempMemoryStream>.Deinitializer =
				obj =>
				{
					obj.Position = 0;
					obj.SetLength(0);
				};
		}
		private bool _recycled;

		private TempMemoryStream() { }

		/// <summary>
		/// Gets a TempMemoryStream instance.
		/// </summary>
		/// <returns></returns>
		public static TempMemoryStream Alloc()
		{
			TempMemoryStream stream = ObjectPool<TempMemoryStream>.Alloc();
			stream._recycled = false;
			return stream;
		}

		/// <summary>
		/// Recycles this.
		/// </summary>
		public void Dispose()
		{
			if (_recycled) return;
			_recycled = true;
			ObjectPool<TempMemoryStream>.Recycle(this);
		}

		/// <summary>
		/// This sucks, but we don't call this really.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Call the interface method, not whatever subclasses may have overridden.
			Dispose();
		}
	}
}
