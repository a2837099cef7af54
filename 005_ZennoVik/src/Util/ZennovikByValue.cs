using Halfling.PortableHashing;
using Halfling.Serialization;

namespace ZennoVik
{
	/// <summary>
	/// Allows by-value transfer of special objects. Also effectively makes the object
	/// immutable for more efficient serialization using static writing.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public struct ByValue<T>
	{
		[Serial(Alias = "")]
		readonly T _obj;

		private ByValue(T obj)
		{
			_obj = obj;
		}

		/// <summary>
		/// Dereferences the underlying object in the by-value wrapper.
		/// </summary>
		public static implicit operator T(ByValue<T> sbv)
		{
			return sbv._obj;
		}

		/// <summary>
		/// Makes a new by-value wrapper for an object.
		/// </summary>
		public static implicit operator ByValue<T>(T obj)
		{
			return new ByValue<T>(obj);
		}
	}
}
