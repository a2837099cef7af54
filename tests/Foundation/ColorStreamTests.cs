/*
 * Writes an IntColor and a Color through BinaryWriter, checks that the IntColor's first four bytes
 * come out in R, G, B, A order, and reads both values back with the BinaryReader extensions.
 */
using System.IO;
using Halfling.Graphics;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class ColorStreamTests
	{
		[Fact]
		public void ColorsWrittenToAStreamReadBackInChannelOrder()
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			writer.Write(new IntColor(10, 20, 30, 40));
			writer.Write(new Color(0.1f, 0.2f, 0.3f, 0.4f));
			writer.Flush();

			byte[] bytes = stream.ToArray();
			Assert.Equal(new byte[] { 10, 20, 30, 40 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });

			stream.Position = 0;
			var reader = new BinaryReader(stream);
			Assert.Equal(new IntColor(10, 20, 30, 40), reader.ReadIntColor());
			Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), reader.ReadColor());
		}
	}
}
