// Stand-in for FarseerPhysics.Common.FixedArray2: a two-element value array.
using System;

namespace FarseerPhysics.Common
{
	public struct FixedArray2<T>
	{
		public T Value0;
		public T Value1;

		public T this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return Value0;
					case 1: return Value1;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: Value0 = value; break;
					case 1: Value1 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}
	}
}
