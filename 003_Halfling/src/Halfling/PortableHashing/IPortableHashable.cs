/*
 * Contract for objects that compute their own integer portable hash using a supplied
 * PortableHasher.
 */
namespace Halfling.PortableHashing
{
	public interface IPortableHashable
	{
		int GetPortableHash(PortableHasher hasher);
	}
}
