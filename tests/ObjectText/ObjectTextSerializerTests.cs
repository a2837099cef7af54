using System;
using System.Collections.Generic;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Xunit;

namespace Halfling.Tests.ObjectText
{
	/// <summary>
	/// ObjectTextSerializer reading and writing by path, as the mod upgrader and the engine call it.
	/// </summary>
	public class ObjectTextSerializerTests : IDisposable
	{
		private static readonly ObjectTextSerializer s_ots = new ObjectTextSerializer(true);
		private readonly string _path;

		public ObjectTextSerializerTests()
		{
			_path = Path.Combine(Path.GetTempPath(), "ot-ser-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(_path,
				"Part\n{\n\tID = \"my.part\"\n\tCount = (2 * 3)\n\tRatio = 0.25\n\tEnabled = true\n\tIDs = [a, \"b c\"]\n\tRef = &Count\n}\n");
		}

		public void Dispose()
		{
			File.Delete(_path);
		}

		[Fact]
		public void ReadsValuesThroughPathsReferencesAndMath()
		{
			var part = (OTGroupNode)new OTFile(_path)["Part"];

			Assert.Equal("my.part", s_ots.ReadFromPath<string>(part, "ID"));
			Assert.Equal(6, s_ots.ReadFromPath<int>(part, "Count"));
			Assert.Equal(6, s_ots.ReadFromPath<int>(part, "Ref"));
			Assert.Equal(0.25f, s_ots.ReadFromPath<float>(part, "Ratio"));
			Assert.True(s_ots.ReadFromPath<bool>(part, "Enabled"));
			Assert.Equal(new List<string> { "a", "b c" }, s_ots.ReadFromPath<List<string>>(part, "IDs"));
			Assert.Equal("my.part", s_ots.Read<string>(part["ID"]));
		}

		[Fact]
		public void OptionalReadsGiveTheDefaultOnlyWhenThePathIsMissing()
		{
			var part = (OTGroupNode)new OTFile(_path)["Part"];

			Assert.False(s_ots.ReadOptionalFromPath<bool>(part, "Missing", false));
			Assert.True(s_ots.ReadOptionalFromPath<bool>(part, "Enabled", false));
			Assert.Throws<DeserializeException>(() => s_ots.ReadFromPath<int>(part, "Missing"));
			Assert.ThrowsAny<Exception>(() => s_ots.ReadFromPath<int>(part, "ID"));
		}

		[Fact]
		public void WritesReplaceValuesAndMakeMissingPaths()
		{
			var file = new OTFile(_path);
			var part = (OTGroupNode)file["Part"];

			s_ots.WriteToPath(part, "ID", "new id");
			s_ots.WriteToPath(part, "IDs", new List<string> { "x", "y" });
			s_ots.WriteToPath(part, "Sub/Value", 12);
			file.Save();

			var reread = (OTGroupNode)new OTFile(_path)["Part"];
			Assert.Equal("new id", s_ots.ReadFromPath<string>(reread, "ID"));
			Assert.Equal(new List<string> { "x", "y" }, s_ots.ReadFromPath<List<string>>(reread, "IDs"));
			Assert.Equal(12, s_ots.ReadFromPath<int>(reread, "Sub/Value"));
			Assert.Contains("ID = \"new id\"", File.ReadAllText(_path));
			Assert.Contains("IDs = [x, y]", File.ReadAllText(_path));
		}
	}
}
