namespace Halfling.PortableHashing
{
	/// <summary>
	/// Allows an object to be portably hashed.
	/// </summary>
	public interface IPortableHashable
	{
		/// <summary>
		/// Gets the portable hash for this instance.
		/// </summary>
		/// <param name="hasher"></param>
		/// <returns></returns>
		int GetPortableHash(PortableHasher hasher);
	}
}
