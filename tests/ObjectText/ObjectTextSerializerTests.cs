/*
 * Tests ObjectTextSerializer against a temporary text file. The file holds a Part group, and
 * values are read by slash-separated paths through groups, references and bracketed math. Further
 * tests cover reflective reads of TestRules, optional reads, writes that create missing paths,
 * human-readable layout and a stencil mode round trip. The serializer is static and shared, while
 * the file path belongs to each instance. xUnit builds the class once per test and disposes it
 * afterwards, so every test starts from the same file and the file is deleted when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Halfling.Graphics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Xunit;

namespace Halfling.Tests.ObjectText
{
	/// <summary>
	/// With Explicit = true only members marked [Serialize] are read, so NotSerialized keeps its
	/// initializer 3 even when the text sets it to 99.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public class TestRules
	{
		[Serialize]
		public string Name;

		/// <summary>
		/// Optional members keep their initializer when the text lacks them, so a child written as
		/// { Name = a } ends with Health 10.
		/// </summary>
		[Serialize(Optional = true)]
		public int Health = 10;

		/// <summary>
		/// Read from the key Speed, not MaxSpeed; the test gives it as (&amp;Health / 10), so an
		/// inherited Health of 50 gives 5.
		/// </summary>
		[Serialize(Optional = true, Alias = "Speed")]
		public float MaxSpeed { get; set; } = 1.5f;

		/// <summary>
		/// Each element is read with the same rules, so optional defaults apply to every child on
		/// its own.
		/// </summary>
		[Serialize(Optional = true)]
		public List<TestRules> Children;

		public int NotSerialized = 3;
	}

	/// <summary>
	/// ObjectTextSerializer reading and writing by path, as the mod upgrader and the engine call it.
	/// </summary>
	public class ObjectTextSerializerTests : IDisposable
	{
		/// <summary>
		/// Static, so one instance is built once and serves every test in the class.
		/// </summary>
		private static readonly ObjectTextSerializer s_ots = new ObjectTextSerializer(true);
		/// <summary>
		/// Unique per instance because the GUID is in "N" form, 32 hex digits with no hyphens.
		/// </summary>
		private readonly string _path;

		public ObjectTextSerializerTests()
		{
			_path = Path.Combine(Path.GetTempPath(), "ot-ser-" + Guid.NewGuid().ToString("N") + ".txt");
			// Part holds a quoted string, a bracketed expression (2 * 3 = 6), a float, a bool, a
			// list with one bare and one quoted item, and Ref, a reference to Count that should
			// also read as 6.
			File.WriteAllText(_path,
				"Part\n{\n\tID = \"my.part\"\n\tCount = (2 * 3)\n\tRatio = 0.25\n\tEnabled = true\n\tIDs = [a, \"b c\"]\n\tRef = &Count\n}\n");
		}

		public void Dispose()
		{
			// Runs after each test, including those that save over the file.
			File.Delete(_path);
		}

		[Fact]
		public void ReadsValuesThroughPathsReferencesAndMath()
		{
			// The paths below are relative to the Part group, not to the file.
			var part = (OTGroupNode)new OTFile(_path)["Part"];

			Assert.Equal("my.part", s_ots.ReadFromPath<string>(part, "ID"));
			Assert.Equal(6, s_ots.ReadFromPath<int>(part, "Count"));
			// The reference resolves to Count and its expression is evaluated, so this reads 6
			// rather than the reference text.
			Assert.Equal(6, s_ots.ReadFromPath<int>(part, "Ref"));
			Assert.Equal(0.25f, s_ots.ReadFromPath<float>(part, "Ratio"));
			Assert.True(s_ots.ReadFromPath<bool>(part, "Enabled"));
			// "b c" needs quotes in the text because of its space; the value read back has them
			// stripped.
			Assert.Equal(new List<string> { "a", "b c" }, s_ots.ReadFromPath<List<string>>(part, "IDs"));
			// Read on a node takes the node itself instead of a root and a path, with the same
			// result.
			Assert.Equal("my.part", s_ots.Read<string>(part["ID"]));
		}

		[Fact]
		public void ReadsAStringKeyedDictionaryFromAGroup()
		{
			// Each child of Costs becomes one entry keyed by its name, and Gold = (1 + 1) is
			// evaluated to 2.
			var file = OTFile.FromText("Costs\n{\n\tIron = 3\n\tGold = (1 + 1)\n}\n", _path);

			var costs = s_ots.ReadFromPath<Dictionary<string, int>>(file, "Costs");

			Assert.Equal(2, costs.Count);
			Assert.Equal(3, costs["Iron"]);
			Assert.Equal(2, costs["Gold"]);
		}

		[Fact]
		public void AGenericReaderOnAFileReadsAsTheGameReadsItsRules()
		{
			var file = new OTFile(_path);
			// An empty base path roots the reader at the file, so its paths begin with Part/.
			var reader = new ObjectTextSerialReader(file, "", s_ots);

			Assert.True(reader.HasValueAt("Part/Count"));
			Assert.Equal(6, reader.Read<int>("Part/Count"));
			// Part/Missing does not exist, so the given default 7 comes back instead of an
			// exception.
			Assert.Equal(7, reader.ReadOptional("Part/Missing", 7));
			// The returned reader is rooted at Part, so its paths are relative to that group.
			Assert.Equal(0.25f, reader.GetReaderAtPath("Part").Read<float>("Ratio"));
			// A reader rooted at a list node reads the node itself when Read is given no path.
			Assert.Equal(new List<string> { "a", "b c" }, reader.GetReaderAtPath("Part/IDs").Read<List<string>>());
		}

		[Fact]
		public void OptionalReadsGiveTheDefaultOnlyWhenThePathIsMissing()
		{
			var part = (OTGroupNode)new OTFile(_path)["Part"];

			// The default is used only for a missing path: Enabled exists and is true, so the
			// default false is not returned.
			Assert.False(s_ots.ReadOptionalFromPath<bool>(part, "Missing", false));
			Assert.True(s_ots.ReadOptionalFromPath<bool>(part, "Enabled", false));
			// A required read of a missing path throws DeserializeException, while reading the
			// string "my.part" as int only has to throw some exception.
			Assert.Throws<DeserializeException>(() => s_ots.ReadFromPath<int>(part, "Missing"));
			Assert.ThrowsAny<Exception>(() => s_ots.ReadFromPath<int>(part, "ID"));
		}

		[Fact]
		public void ReflectiveReadFillsMarkedMembersThroughInheritanceAndDefaults()
		{
			// Rules : Base inherits Health = 50, so Speed is 50 / 10 = 5; Bad lacks the required
			// Name, so reading it must fail.
			File.WriteAllText(_path,
				"Base { Health = 50 }\nRules : Base\n{\n\tName = main\n\tSpeed = (&Health / 10)\n\tNotSerialized = 99\n\tChildren = [{ Name = a }, { Name = b; Health = 1 }]\n}\nBad { Health = 5 }\n");
			var file = new OTFile(_path);

			var rules = s_ots.Read<TestRules>(file["Rules"]);

			Assert.Equal("main", rules.Name);
			Assert.Equal(50, rules.Health);
			Assert.Equal(5f, rules.MaxSpeed);
			// The text's 99 is ignored because the member has no [Serialize].
			Assert.Equal(3, rules.NotSerialized);
			Assert.Equal(new[] { "a", "b" }, rules.Children.ConvertAll(c => c.Name).ToArray());
			// The first child leaves Health out and keeps 10; the second sets it to 1.
			Assert.Equal(new[] { 10, 1 }, rules.Children.ConvertAll(c => c.Health).ToArray());
			Assert.Equal(1.5f, rules.Children[0].MaxSpeed);
			Assert.ThrowsAny<Exception>(() => s_ots.Read<TestRules>(file["Bad"]));
		}

		[Fact]
		public void SettingsWrittenIntoANewFileAreLaidOutForPeople()
		{
			var settings = new OTFile();
			// The Window group does not exist yet, so the write creates it.
			s_ots.WriteToPath(settings, "Window/Width", 800);
			s_ots.WriteToPath(settings, "Window/Maximized", true);
			s_ots.WriteToPath(settings, "Language", "en");

			// The expected text shows tabs inside groups, braces on their own lines and en written
			// without quotes.
			settings.Format(OTFormatters.HumanReadable);
			settings.SaveAs(_path);

			Assert.Equal("Window\n{\n\tWidth = 800\n\tMaximized = true\n}\nLanguage = en\n", File.ReadAllText(_path));
			Assert.Equal(800, s_ots.ReadFromPath<int>(new OTFile(_path), "Window/Width"));
		}

		[Fact]
		public void WritesReplaceValuesAndMakeMissingPaths()
		{
			var file = new OTFile(_path);
			var part = (OTGroupNode)file["Part"];

			// The saved text quotes "new id" because of its space.
			s_ots.WriteToPath(part, "ID", "new id");
			s_ots.WriteToPath(part, "IDs", new List<string> { "x", "y" });
			// Sub does not exist in Part, so the write creates it as a group holding Value.
			s_ots.WriteToPath(part, "Sub/Value", 12);
			// Saves to the path the file was loaded from, so the reread below sees the changes.
			file.Save();

			var reread = (OTGroupNode)new OTFile(_path)["Part"];
			Assert.Equal("new id", s_ots.ReadFromPath<string>(reread, "ID"));
			Assert.Equal(new List<string> { "x", "y" }, s_ots.ReadFromPath<List<string>>(reread, "IDs"));
			Assert.Equal(12, s_ots.ReadFromPath<int>(reread, "Sub/Value"));
			Assert.Contains("ID = \"new id\"", File.ReadAllText(_path));
			// List items without spaces are written bare.
			Assert.Contains("IDs = [x, y]", File.ReadAllText(_path));
		}

		[Fact]
		public void AnEmptyTwoRankArrayReadsBackEmpty()
		{
			// An empty list in the text reads as an empty two-rank array.
			var file = OTFile.FromText("Grid = []\n", _path);

			var grid = s_ots.ReadFromPath<int[,]>(file, "Grid");

			Assert.Empty(grid);
		}

		[Fact]
		public void AStencilModeWrittenToTextReadsBackWithItsComparisonAndModification()
		{
			// The whole value is compared after a round trip, so every constructor argument,
			// including both enums, must survive the text form.
			var mode = new StencilBufferMode(0xFF, 0x0F, 1, StencilComparison.Equal, StencilModification.Replace);
			var file = new OTFile();

			// Written into a file in memory that is never saved.
			s_ots.WriteToPath(file, "Stencil", mode);

			Assert.Equal(mode, s_ots.ReadFromPath<StencilBufferMode>(file, "Stencil"));
		}
	}
}
