using System;
using System.Text;

namespace Halfling.Pooling
{
	/// <summary>
	/// A temporary <see cref="StringBuilder"/>.
	/// </summary>
	public partial class TempStringBuilder : IDisposable
	{
		static TempStringBuilder()
		{
			ObjectPool<TempStringBuilder>.Allocator =
				() => new TempStringBuilder();
			ObjectPool<TempStringBuilder>.Deinitializer =
				obj => obj.StringBuilder.Clear();
		}
		private TempStringBuilder() { StringBuilder = new StringBuilder(); }

		/// <summary>
		/// Gets an empty TempStringBuilder.
		/// Recycles itself whenever Dispose() is called.
		/// </summary>
		/// <returns></returns>
		public static TempStringBuilder Alloc()
		{
			return ObjectPool<TempStringBuilder>.Alloc();
		}

		/// <summary>
		/// Gets a TempStringBuilder containing the given initial value.
		/// Recycles itself whenever Dispose() is called.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static TempStringBuilder Alloc(string str)
		{
			var tsb = Alloc();
			tsb.StringBuilder.Append(str);
			return tsb;
		}

		/// <summary>
		/// Recycles itself.
		/// </summary>
		public void Dispose()
		{
			ObjectPool<TempStringBuilder>.Recycle(this);
		}

		public override string ToString()
		{
			return StringBuilder.ToString();
		}

		public static implicit operator System.Text.StringBuilder(TempStringBuilder tsb)
		{
			return tsb.StringBuilder;
		}
	}
}
