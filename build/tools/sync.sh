#!/bin/bash
# Regenerates the compile lists (build/*/*.files.props) from what compiles now:
# candidates = every file of a part minus the other copies (mkcand.py), then greedy.py drops files with errors until
# the rest compiles. Usage: build/tools/sync.sh   (from anywhere; needs the .NET SDK and a restored solution)
set -e
top=$(cd "$(dirname "$0")/../.." && pwd); cd "$top"; t=build/tools; tmp=$(mktemp -d)
dotnet build -v q -nologo ZennoVik.slnx >/dev/null 2>&1 || true
N=$HOME/.nuget/packages; R=$N/microsoft.netframework.referenceassemblies.net48/1.0.3/build/.NETFramework/v4.8
for d in FarseerPhysics mXparser TeximpNet SharpDX.XAudio2 SharpDX.D3DCompiler SharpDX.Desktop; do
	dotnet build -v q -nologo stubs/$d/$d.csproj -o "$tmp/stubs" >/dev/null
done
ls "$tmp"/stubs/*.dll | grep -v CodingSeb > "$tmp/refs"
printf '%s\n' $N/dynamiclanguageruntime/1.3.5/lib/net462/Microsoft.{Dynamic,Scripting}.dll $N/ironpython/3.4.2/lib/net462/IronPython{,.Modules}.dll \
	$N/jetbrains.annotations/2024.3.0/lib/netstandard2.0/JetBrains.Annotations.dll $N/naudio.core/2.2.1/lib/netstandard2.0/NAudio.Core.dll $N/naudio.winmm/2.2.1/lib/netstandard2.0/NAudio.WinMM.dll \
	$N/nvorbis/0.10.5/lib/net45/NVorbis.dll $N/system.memory/4.5.5/lib/net461/System.Memory.dll $N/system.buffers/4.5.1/lib/net461/System.Buffers.dll \
	$N/system.runtime.compilerservices.unsafe/4.5.3/lib/net461/System.Runtime.CompilerServices.Unsafe.dll \
	$N/sharpdx/4.0.1/lib/net45/SharpDX.dll $N/sharpdx.direct3d11/4.0.1/lib/net45/SharpDX.Direct3D11.dll $N/sharpdx.dxgi/4.0.1/lib/net45/SharpDX.DXGI.dll 2>/dev/null | sort -u >> "$tmp/refs"
props() { # props <list> <file> <comment>
	python3 - "$1" "$2" "$3" <<'P'
import sys
fs=[l.strip() for l in open(sys.argv[1]) if l.strip()]
with open(sys.argv[2],'w') as f:
    f.write('<!-- %s -->\n<Project>\n  <ItemGroup>\n' % sys.argv[3])
    for x in fs: f.write('    <Compile Include="$(MSBuildThisFileDirectory)..\\..\\%s" />\n' % x.replace('/','\\'))
    f.write('  </ItemGroup>\n</Project>\n')
print(len(fs), sys.argv[2])
P
}
python3 $t/mkcand.py core > "$tmp/core"; python3 $t/greedy.py "$tmp/core" "$tmp/core.ok" --refs "$tmp/refs" --outdll "$tmp/HalflingCore.dll" | tail -1
props "$tmp/core.ok" build/HalflingCore/HalflingCore.files.props "The files of HalflingCore that compile: 001_Halfling, 003_Halfling and 002_halfling/src/halfling/MemoryTools.cs, one copy of each class."
python3 $t/mkcand.py wdx > "$tmp/wdx"; python3 $t/greedy.py "$tmp/wdx" "$tmp/wdx.ok" --refs "$tmp/refs" --extra "$tmp/HalflingCore.dll" | tail -1
props "$tmp/wdx.ok" build/HalflingPlatformWDX/HalflingPlatformWDX.files.props "The files of HalflingPlatformWDX that compile: the Platform generation of 002_halfling."
python3 $t/mkcand.py game > "$tmp/game"; python3 $t/greedy.py "$tmp/game" "$tmp/game.ok" --refs "$tmp/refs" --extra "$tmp/HalflingCore.dll" --name ZennoVik.dll | tail -1
props "$tmp/game.ok" build/ZennoVik/ZennoVik.files.props "The game files that compile (005_ZennoVik)."
python3 $t/outlist.py
rm -rf "$tmp"
