using System;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// A graphics array of <see cref="NullGraphicsManager"/>, kept in memory.
	/// </summary>
	public class NullGraphicsArray<T> : GraphicsArray<T> where T : struct, ICustomPrimitive
	{
		private T[] _items;

		public override T this[int i]
		{
			get { return _items[i]; }
			set { _items[i] = value; }
		}

		public override int Size => _items.Length;

		internal NullGraphicsArray(T[] items)
		{
			_items = items ?? throw new ArgumentNullException(nameof(items));
		}

		public override void Resize(int size)
		{
			if (size < 0) throw new ArgumentOutOfRangeException(nameof(size));
			Array.Resize(ref _items, size);
		}

		public override void Apply()
		{
		}
	}
}
