/*
 * Each test parses a one-field ObjectText file, hands its Anchor node to a new
 * AnchorPresets.Serializer along with a shared ObjectTextSerializer, and checks either the Rect
 * that comes back or the text left in the node.
 */
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;
using Xunit;

namespace Halfling.Tests.Gui
{
	/// <summary>
	/// AnchorPresets.Serializer: anchor rects are read from preset names, and preset rects are written as their names.
	/// </summary>
	public class AnchorPresetsTests
	{
		private static readonly ObjectTextSerializer s_ots = new ObjectTextSerializer(true);

		[Fact]
		public void ReadsAPresetName()
		{
			var file = OTFile.FromText("Anchor = BottomStretch");
			var rect = (Rect)new AnchorPresets.Serializer().Read(s_ots, file["Anchor"], typeof(Rect), null);
			Assert.Equal(AnchorPresets.BottomStretch, rect);
		}

		[Fact]
		public void ReadsAPlainRectThatIsNoPreset()
		{
			// These four numbers match none of the presets, so the serializer has to read them as
			// a plain Rect.
			var file = OTFile.FromText("Anchor = [0.25, 0.5, 0.5, 0.25]");
			var rect = (Rect)new AnchorPresets.Serializer().Read(s_ots, file["Anchor"], typeof(Rect), null);
			Assert.Equal(new Rect(0.25f, 0.5f, 0.5f, 0.25f), rect);
		}

		[Fact]
		public void WritesAPresetRectAsItsName()
		{
			// Write replaces the value 0, so this text only has to create the Anchor node.
			var file = OTFile.FromText("Anchor = 0");
			new AnchorPresets.Serializer().Write(s_ots, file["Anchor"], AnchorPresets.Fill, typeof(Rect), null);
			Assert.Equal("Fill", ((OTFieldNode)file["Anchor"]).Value);
		}
	}
}
