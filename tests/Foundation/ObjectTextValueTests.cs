using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class ObjectTextValueTests
	{
		[Fact]
		public void VectorsAndColorsReadFromListsAndGroups()
		{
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
		public void AVectorWithTheWrongNumberOfValuesIsRejected()
		{
			OTFile file = OTFile.FromText("Location = [1, 2, 3]\nHalf\n{\n\tX = 1\n}\n");
			var s = new ObjectTextSerializer();

			Assert.Throws<DeserializeException>(() => s.Read<Vector2D>(file, "Location"));
			Assert.Throws<DeserializeException>(() => s.Read<Vector2D>(file, "Half"));
		}
	}
}
