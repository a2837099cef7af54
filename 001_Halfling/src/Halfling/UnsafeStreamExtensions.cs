using System;
using System.IO;

namespace Halfling
{
	/// <summary>
	/// Reads and writes blocks of unmanaged memory with binary readers and writers.
	/// </summary>
	public static class UnsafeStreamExtensions
	{
		private const int ChunkSize = 81920;

		/// <summary>
		/// Reads up to <paramref name="count"/> bytes into unmanaged memory; returns the number of bytes read, which is
		/// less than <paramref name="count"/> only at the end of the stream.
		/// </summary>
		public static unsafe int Read(this BinaryReader reader, byte* buffer, int count)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));

			var chunk = new byte[Math.Min(count, ChunkSize)];
			int total = 0;
			while (total < count)
			{
				int read = reader.Read(chunk, 0, Math.Min(chunk.Length, count - total));
				if (read == 0)
					break;
				fixed (byte* src = chunk)
					Buffer.MemoryCopy(src, buffer + total, count - total, read);
				total += read;
			}
			return total;
		}

		/// <summary>
		/// Writes <paramref name="count"/> bytes of unmanaged memory.
		/// </summary>
		public static unsafe void Write(this BinaryWriter writer, byte* buffer, int count)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));

			var chunk = new byte[Math.Min(count, ChunkSize)];
			int total = 0;
			while (total < count)
			{
				int n = Math.Min(chunk.Length, count - total);
				fixed (byte* dst = chunk)
					Buffer.MemoryCopy(buffer + total, dst, chunk.Length, n);
				writer.Write(chunk, 0, n);
				total += n;
			}
		}
	}
}
