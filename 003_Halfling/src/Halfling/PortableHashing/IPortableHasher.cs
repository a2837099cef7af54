/*
 * Pluggable hasher contract that reports whether it handles a Type and hashes an object as that
 * Type.
 */
using System;

namespace Halfling.PortableHashing
{
	public interface IPortableHasher
	{
		bool CanPortableHash(PortableHasher hasher, Type type);
		int GetPortableHash(PortableHasher hasher, object obj, Type type);
	}
}
