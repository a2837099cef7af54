/*
 * Holds a machine's ID as two read-only 64-bit halves.
 */
namespace Halfling.Platforms
{
	public partial struct MachineID
	{
		private readonly ulong _id1;
		private readonly ulong _id2;
	}
}
