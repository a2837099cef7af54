using System;

namespace Halfling.PortableHashing
{
	/// <summary>
	/// Provides portable hashes for instances of a specific type.
	/// </summary>
	public interface IPortableHasher
	{
		/// <summary>
		/// Returns true if this hasher can portably generate
		/// hashes for instances of the specified type.
		/// </summary>
		/// <param name="hasher"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		Boolean CanPortableHash(PortableHasher hasher, Type type);

		/// <summary>
		/// Gets the portable hash for a given instance.
		/// The type is the static type, as specified during
		/// the PortableGetHashCode call.
		/// </summary>
		Int32 GetPortableHash(PortableHasher hasher, object obj, Type type);
	}
}
