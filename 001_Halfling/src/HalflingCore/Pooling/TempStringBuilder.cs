/*
 * Wraps a StringBuilder in a pooled object. Alloc hands one out, optionally starting with a
 * string. Dispose clears the builder and recycles the wrapper.
 */
using System;
using System.Text;

namespace Halfling.Pooling
{
    public partial class TempStringBuilder : IDisposable
	{
		static TempStringBuilder()
        {
			ObjectPool<TempStringBuilder>.Allocator = () => new TempStringBuilder();
			ObjectPool<TempStringBuilder>.Deinitializer = obj => obj.StringBuilder.Clear();
		}

		private TempStringBuilder()
		{
			StringBuilder = new StringBuilder();
		}

		public static TempStringBuilder Alloc()
        {
			return ObjectPool<TempStringBuilder>.Alloc();
        }

		public static TempStringBuilder Alloc(string str)
        {
			var tsb = TempStringBuilder.Alloc();
			tsb.StringBuilder.Append(str);
			return tsb;
        }

		public void Dispose()
        {
            ObjectPool<TempStringBuilder>.Recycle(this);
        }

		public override string ToString()
        {
			return StringBuilder.ToString();
        }

		/// <summary>
		/// The builder returned still belongs to this wrapper and is cleared once the wrapper is
		/// disposed.
		/// </summary>
		public static implicit operator StringBuilder(TempStringBuilder tsb)
        {
			return tsb.StringBuilder;
        }
    }
}
