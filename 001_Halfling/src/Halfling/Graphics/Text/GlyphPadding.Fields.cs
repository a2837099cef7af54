using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
	// Fields of the padding whose members are in Halfling/Graphics/Text/GlyphPadding.cs: pixels added around each glyph.
	public partial struct GlyphPadding
	{
		[Serialize(Optional = true)]
		public int Left;

		[Serialize(Optional = true)]
		public int Top;

		[Serialize(Optional = true)]
		public int Right;

		[Serialize(Optional = true)]
		public int Bottom;
	}
}
