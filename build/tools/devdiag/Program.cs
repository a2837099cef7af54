using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
// Lists every compile error (method bodies included) of the given files, all compiled together as one library.
// usage, from the repository root: dotnet run --project build/tools/devdiag -- <file list> <reference list> [files to report]
var root = Directory.GetCurrentDirectory(); // run from the repository root
var files = File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToList();
var refs = File.ReadAllLines(args[1]).Where(l => l.Trim().Length > 0).ToList();
var filt = args.Length > 2 ? File.ReadAllLines(args[2]).Where(l => l.Trim().Length > 0).ToHashSet() : null;
var po = new CSharpParseOptions(LanguageVersion.Latest);
var trees = files.AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(Path.Combine(root, f)), po, f)).ToList();
var comp = CSharpCompilation.Create("X", trees, refs.Select(r => MetadataReference.CreateFromFile(r)),
  new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true));
var sel = trees.Where(t => filt == null || filt.Contains(t.FilePath)).ToList();
foreach (var t in sel) {
  var sm = comp.GetSemanticModel(t);
  foreach (var d in sm.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error)) {
    var ls = d.Location.GetLineSpan();
    Console.WriteLine($"{t.FilePath}({ls.StartLinePosition.Line+1}): {d.Id} {d.GetMessage()}");
  }
}
