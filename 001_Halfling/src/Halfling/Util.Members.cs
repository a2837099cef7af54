using System;

namespace Halfling
{
	public static partial class Util
	{
		/// <summary>
		/// Exchanges the values of <paramref name="a"/> and <paramref name="b"/>.
		/// </summary>
		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}

		/// <summary>
		/// Makes <paramref name="array"/> hold at least <paramref name="count"/> items (exactly that many when
		/// <paramref name="exactSize"/> is set), keeping its contents. Without <paramref name="exactSize"/> it grows
		/// to at least twice its old length, so that repeated growth stays cheap.
		/// </summary>
		public static void EnsureCapacity<T>(ref T[] array, int count, bool exactSize)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException(nameof(count));
			int length = array?.Length ?? 0;
			if (exactSize)
			{
				if (length != count)
					Array.Resize(ref array, count);
			}
			else if (length < count)
			{
				Array.Resize(ref array, Math.Max(count, length * 2));
			}
			else if (array == null)
			{
				array = new T[0];
			}
		}
	}
}
