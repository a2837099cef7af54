namespace Halfling.Graphics
{
	public partial struct StencilBufferMode
	{
		// The mode is packed in 32 bits: test mask (bits 0-7), write mask (8-15), reference value (16-23),
		// comparison (24-27) and modification (28-31).
		private const uint MODE_TEST_MASK_MASK = 0x000000FF;
		private const int MODE_WRITE_MASK_OFFSET = 8;
		private const uint MODE_WRITE_MASK_MASK = 0x0000FF00;
		private const int MODE_REFERENCE_OFFSET = 16;
		private const uint MODE_REFERENCE_MASK = 0x00FF0000;
		private const int MODE_COMPARISON_OFFSET = 24;
		private const uint MODE_COMPARISON_MASK = 0x0F000000;
		private const int MODE_MODIFICATION_OFFSET = 28;
		private const uint MODE_MODIFICATION_MASK = 0xF0000000;

		private uint _mode;
	}
}
