/*
 * Alias sizes: None, then 8, 16 or 32 bits.
 */
using System.Net.Sockets;

namespace Halfling.Network
{
	public enum AliasSize
	{
		None,
		Bits8,
		Bits16,
		Bits32
	}
}
