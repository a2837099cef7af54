/*
 * Tests that vectors and colors are read from ObjectText as bracketed lists or as X/Y groups, come
 * back unchanged after a write and read through an ObjectBits node, and are rejected when their
 * values are the wrong count.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class ObjectTextValueTests
	{
		[Fact]
		public void VectorsAndColorsReadFromListsAndGroups()
		{
			// Tint gives three components and is expected to read with alpha 1; Shade gives all
			// four.
			OTFile file = OTFile.FromText(
				"Location = [1.5, -2]\nSize\n{\n\tX = 3\n\tY = 4\n}\nCell = [7, 8]\nTint = [1, 0.5, 0.25]\nShade = [1, 1, 1, 0.5]\n");
			var s = new ObjectTextSerializer();

			Assert.Equal(new Vector2D(1.5f, -2f), s.Read<Vector2D>(file, "Location"));
			Assert.Equal(new Vector2D(3f, 4f), s.Read<Vector2D>(file, "Size"));
			Assert.Equal(new IntVector2D(7, 8), s.Read<IntVector2D>(file, "Cell"));
			Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), s.Read<Color>(file, "Tint"));
			Assert.Equal(new Color(1f, 1f, 1f, 0.5f), s.Read<Color>(file, "Shade"));
		}

		[Fact]
		public void VectorsAndColorsSurviveAnObjectBitsRoundTrip()
		{
			var s = new ObjectBitsSerializer();

			Assert.Equal(new Vector2D(1.5f, -2f), RoundTrip(s, new Vector2D(1.5f, -2f)));
			Assert.Equal(new IntVector2D(7, -8), RoundTrip(s, new IntVector2D(7, -8)));
			Assert.Equal(new Color(1f, 0.5f, 0.25f, 0.125f), RoundTrip(s, new Color(1f, 0.5f, 0.25f, 0.125f)));
			Assert.Equal(new IntColor(1, 2, 3, 4), RoundTrip(s, new IntColor(1, 2, 3, 4)));
		}

		/// <summary>
		/// Writes the value into a fresh OBNode and reads it back with the same serializer.
		/// </summary>
		private static T RoundTrip<T>(ObjectBitsSerializer s, T value)
		{
			var node = new OBNode();
			s.Write(node, value);
			return s.Read<T>(node);
		}

		[Fact]
		public void AVectorWithTheWrongNumberOfValuesIsRejected()
		{
			// Location lists three values and Half is a group with only X, so neither is a valid
			// two-part vector.
			OTFile file = OTFile.FromText("Location = [1, 2, 3]\nHalf\n{\n\tX = 1\n}\n");
			var s = new ObjectTextSerializer();

			Assert.Throws<DeserializeException>(() => s.Read<Vector2D>(file, "Location"));
			Assert.Throws<DeserializeException>(() => s.Read<Vector2D>(file, "Half"));
		}
	}
}
