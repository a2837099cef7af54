using System.Collections;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// A sequence of exactly one item, without allocating an array or list.
	/// </summary>
	public struct SingleEnumerable<T> : IEnumerable<T>
	{
		private readonly T _item;

		public SingleEnumerable(T item)
		{
			_item = item;
		}

		public IEnumerator<T> GetEnumerator()
		{
			yield return _item;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
