/*
 * Writes ObjectText files into a fresh temp folder for each test instance and loads them with
 * OTFile. Values are checked through ValueAt, which follows a reference to its final target before
 * reading the field's text. Tests cover keeping unchanged text exact, references within and across
 * files, ":" inheritance, parenthesised math, error messages, and editing children from text.
 * Dispose deletes the folder and everything written into it.
 */
using System;
using System.IO;
using System.Linq;
using Halfling.ObjectText;
using Xunit;

namespace Halfling.Tests.ObjectText
{
	/// <summary>
	/// The ObjectText document model: parsing, references, inheritance, math and editing that the jobs rest on.
	/// </summary>
	public class ObjectTextDocumentTests : IDisposable
	{
		private readonly string _dir;

		public ObjectTextDocumentTests()
		{
			_dir = Path.Combine(Path.GetTempPath(), "ot-doc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Creates any subfolder in the name, such as sub/other.txt, and returns the full path for
		/// OTFile to load.
		/// </summary>
		private string Write(string name, string text)
		{
			string path = Path.Combine(_dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// FindAtPath returns a reference node itself, so it is followed through FindFinalTarget
		/// first. Chains resolve in one step: Chain leads through ToFile to 42. The cast fails if
		/// the target is not a field.
		/// </summary>
		private static string ValueAt(IOTNode root, string path)
		{
			IOTNode node = root.FindAtPath(path);
			if (node is OTReferenceNode r)
				node = r.FindFinalTarget();
			return ((OTFieldNode)node).Value;
		}

		[Fact]
		public void SavingAnUnchangedFileKeepsItsTextExactly()
		{
			// Mixed \n and \r\n line endings, comments, a list broken across lines, escaped quotes
			// and an empty group must all survive Save byte for byte.
			const string text = "// comment\nID = a.b\r\nGroup\n{\n\tList = [1, 2,\n\t\t3] /* note */\n\tText = \"say \\\"hi\\\"\"\n\tEmpty = {}\n}\n";
			var file = new OTFile(Write("a.txt", text));

			Assert.Equal("say \"hi\"", ValueAt(file, "Group/Text"));
			Assert.Equal("3", ValueAt(file, "Group/List/2"));
			file.Save();
			Assert.Equal(text, File.ReadAllText(file.FilePath));
		}

		[Fact]
		public void AFieldAfterACommentClosedWithTwoStarsIsRead()
		{
			var file = OTFile.FromText("A = 1 /* note **/\nB = 2\n");

			Assert.Equal("2", ValueAt(file, "B"));
		}

		[Fact]
		public void ReferencesResolveFromSiblingsAncestorsAndOtherFiles()
		{
			Write("sub/other.txt", "Thing { Value = 42 }");
			// Lookups shown here: a bare name finds a sibling and falls back to ancestors (Top), a
			// leading "/" starts at the root, "<...>" is relative to this file's folder, and &0
			// inside List points at item 0, so item 1 reads "5".
			var file = new OTFile(Write("main.txt",
				"Top = 7\nGroup\n{\n\tLocal = 3\n\tToSibling = &Local\n\tToAncestor = &Top\n\tToRoot = &/Group/Local\n\tToFile = &<sub/other.txt>/Thing/Value\n\tChain = &ToFile\n\tList = [5, &0]\n}\n"));

			Assert.Equal("3", ValueAt(file, "Group/ToSibling"));
			Assert.Equal("7", ValueAt(file, "Group/ToAncestor"));
			Assert.Equal("3", ValueAt(file, "Group/ToRoot"));
			Assert.Equal("42", ValueAt(file, "Group/Chain"));
			Assert.Equal("5", ValueAt(file, "Group/List/1"));

			// FindAtPath gives the reference node itself; the target is in the other file, loaded once.
			var reference = (OTReferenceNode)file.FindAtPath("Group/ToFile");
			IOTNode target = reference.FindFinalTarget();
			Assert.EndsWith("other.txt", target.FileRoot.FilePath);
			// Looking up the same file path returns the same root object, so the other file is
			// loaded once. OriginalRoot still points back to main.txt.
			Assert.Same(target.FileRoot, file.FindAtPath("<sub/other.txt>"));
			Assert.Same(file, target.OriginalRoot);
		}

		[Fact]
		public void MissingAndCircularReferencesAreErrors()
		{
			var file = new OTFile(Write("bad.txt", "A = &Nowhere\nB = &C\nC = &B\n"));

			Assert.False(file.ExistsAtPath("Nowhere"));
			// Both a missing target and the B/C loop throw OTException instead of returning or
			// looping forever.
			Assert.Throws<OTException>(() => ((OTReferenceNode)file["A"]).FindFinalTarget());
			Assert.Throws<OTException>(() => ((OTReferenceNode)file["B"]).FindFinalTarget());
		}

		[Fact]
		public void InheritedChildrenAreFoundButAreNotLocal()
		{
			Write("base.txt", "Part\n{\n\tHealth = 100\n\tSize = [1, 2]\n}\n");
			var file = new OTFile(Write("part.txt", "Part : <base.txt>/Part\n{\n\tHealth = 50\n\tName = derived\n}\nOther : Part { Extra = 1 }\n"));
			var part = (OTGroupNode)file["Part"];

			Assert.Equal("50", ValueAt(part, "Health"));
			Assert.Equal("2", ValueAt(part, "Size/1"));
			Assert.True(part.Contains("Size"));
			Assert.False(part.LocalChildren.Contains("Size"));
			// Local children come first in their own order (Health, Name), then inherited ones
			// that are not overridden (Size). The overridden Health appears once.
			Assert.Equal(new[] { "Health", "Name", "Size" }, part.Children.Select(c => c.Name).ToArray());
			Assert.NotSame(file, part["Size"].FileRoot);

			// Inheritance chains: Other inherits Part, which inherits the base.
			Assert.Equal("derived", ValueAt(file, "Other/Name"));
			Assert.Equal("1", ValueAt(file, "Other/Size/0"));

			// A loop of bases is an error, not a hang.
			var loop = new OTFile(Write("loop.txt", "A : B { X = 1 }\nB : A { Y = 2 }\n"));
			// The loop only shows up when a lookup has to search the bases, here for a name that
			// is missing.
			Assert.Throws<OTException>(() => loop.FindAtPath("A/Missing"));
		}

		[Fact]
		public void MathInParenthesesIsEvaluatedWithReferences()
		{
			// Double is 4 * 2 = 8, and Nested is (8 + 1) / 2 = 4.5. Angle's "d" marks degrees, so
			// Evaluate gives π/2. Broken adds a group to a number.
			var file = new OTFile(Write("math.txt", "Base = 4\nGroup\n{\n\tDouble = (&Base * 2)\n\tNested = ((&Double + 1) / 2)\n\tAngle = (90d)\n}\nBroken = (1 + &Group)\n"));

			Assert.Equal("8", ValueAt(file, "Group/Double"));
			Assert.Equal("4.5", ValueAt(file, "Group/Nested"));
			Assert.Equal(Math.PI / 2, ((OTFieldNode)file.FindAtPath("Group/Angle")).Evaluate(), 6);
			// The error appears when Value is read, not when the file is loaded.
			Assert.Throws<OTException>(() => ((OTFieldNode)file["Broken"]).Value);
		}

		[Fact]
		public void SyntaxErrorsNameTheFileAndLine()
		{
			string path = Write("broken.txt", "Group\n{\n\tA = 1\n\tB = \n");
			var e = Assert.Throws<OTException>(() => new OTFile(path));
			Assert.Contains("broken.txt", e.Message);

			var e2 = Assert.Throws<OTException>(() => new OTFile(Write("broken2.txt", "A = 1\n= 2\n")));
			Assert.Contains("line 2", e2.Message);
		}

		[Fact]
		public void EditingFromTextKeepsLayoutAndReplacedNodesKeepTheirPlace()
		{
			var file = new OTFile(Write("edit.txt", "Part\n{\n\tA = 1\n\tB\n\t{\n\t\tX = 1\n\t}\n\tC = [a, b]\n}\n"));
			var part = (OTGroupNode)file["Part"];

			part.LocalChildren.TryGetNode("B", out IOTGroupedNode b);
			b.Name = "B2";
			// The body is the text between B's braces, "\n\t\tX = 1\n\t". The doubled braces in
			// the interpolated string put it back inside literal braces, keeping its layout.
			string body = ((OTGroupNode)b).GetBodyText();
			part.LocalChildren.Replace(b, $"B2 = [{{{body}}}, &0]");
			// After Replace, IndexOf(b) still gives the slot B2 now holds, so D lands right after
			// it. The trailing "\n\t" keeps the file's indentation.
			part.LocalChildren.Insert(part.LocalChildren.IndexOf(b) + 1, "D = &B2\n\t");
			((OTListNode)part["C"]).LocalChildren.Add("c");
			part.LocalChildren.Remove("A");

			Assert.Equal(new[] { "B2", "D", "C" }, part.LocalChildren.Select(c => c.Name).ToArray());
			Assert.Equal("Part\n{\n\tB2 = [{\n\t\tX = 1\n\t}, &0]\n\tD = &B2\n\tC = [a, b, c]\n}\n", file.GetText());
			Assert.True(file.IsDirty);
		}

		[Fact]
		public void ReplacingAChildWithBrokenTextKeepsTheChild()
		{
			var file = new OTFile(Write("keep.txt", "Part\n{\n\tA = 1\n\tB = 2\n}\n"));
			var part = (OTGroupNode)file["Part"];
			part.LocalChildren.TryGetNode("A", out IOTGroupedNode a);

			// Text that fails to parse throws, and both the child list and the file text stay
			// exactly as before.
			Assert.Throws<OTException>(() => part.LocalChildren.Replace(a, "A = {"));

			Assert.Equal(new[] { "A", "B" }, part.LocalChildren.Select(c => c.Name).ToArray());
			Assert.Equal("Part\n{\n\tA = 1\n\tB = 2\n}\n", file.GetText());
		}
	}
}
