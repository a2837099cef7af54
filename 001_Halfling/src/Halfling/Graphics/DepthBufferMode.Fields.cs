/*
 * Depth testing and writing live in bits 1 and 2 of _flags.
 */
namespace Halfling.Graphics
{
	public partial struct DepthBufferMode
	{
		private const byte FLAG_TESTING_ENABLED = 1;
		private const byte FLAG_WRITING_ENABLED = 2;

		private byte _flags;
	}
}
