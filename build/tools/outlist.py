#!/usr/bin/env python3
"""Writes build/out-of-build.txt: every .cs file of the parts that no project compiles, with the reason.
A file whose every top-level type (namespace.Name`arity; the namespace compared without case, as the game's
Zennovik/ZennoVik spellings) is declared by a compiled file is "other copy of" those types, naming the compiled
files, unless those are all written after the first commit and the file has a reason of its own (a first-commit class
that a rewrite replaces says why). Any other file takes its reason from build/tools/*_outreason.txt (path<TAB>reason); a file with neither
stops the script, so that no file stands out without a reason."""
import re, os, glob, sys, subprocess
ROOT=os.path.abspath(os.path.join(os.path.dirname(__file__),'..','..')); os.chdir(ROOT)
STRIP=re.compile(r'//[^\n]*|/\*.*?\*/|@"(?:[^"]|"")*"|\$?"(?:\\.|[^"\\\n])*"|\'(?:\\.|[^\'\\\n])+\'',re.S)
TOK=re.compile(r'\bnamespace\s+([\w.]+)\s*([{;])|\b(?:class|struct|interface|enum|record)\s+(\w+)\s*(<[^>{};()]*>)?'
	r'|\bdelegate\s+[\w<>\[\],.?\s]+?\s(\w+)\s*(<[^>(]*>)?\s*\(|([{}])')
KW=set('public private protected internal static where new class struct interface enum record partial sealed abstract readonly unsafe void'.split())
def types(path):
	"""The top-level types a file declares (nested types go with the type that holds them)."""
	s=STRIP.sub(lambda m:'' if m.group(0).startswith('/') else '""',open(path,encoding='utf-8',errors='replace').read())
	out=[]; stack=[]; pending=None; filens=''
	for m in TOK.finditer(s):
		if m.group(1):
			if m.group(2)==';': filens=m.group(1)
			else: stack.append(('ns',m.group(1)))
		elif m.group(3) or m.group(5):
			name=m.group(3) or m.group(5); gen=m.group(4) or m.group(6)
			if name in KW: continue
			name+='`%d'%(gen.count(',')+1) if gen else ''
			if not any(x and x[0]=='t' for x in stack):
				out.append('.'.join([filens]*bool(filens)+[x[1] for x in stack if x and x[0]=='ns']+[name]))
			if m.group(3): pending=('t',name)
		elif m.group(7)=='{': stack.append(pending); pending=None
		elif stack: stack.pop()
	return out
built=set()
for p in glob.glob('build/**/*.csproj',recursive=True)+glob.glob('build/**/*.props',recursive=True):
	for m in re.finditer(r'Compile Include="([^"]+)"',open(p).read()):
		x=m.group(1).replace('$(MSBuildThisFileDirectory)','').replace('\\','/')
		x=os.path.normpath(os.path.join(os.path.dirname(p),x))
		built.add(os.path.relpath(x,ROOT) if os.path.isabs(x) else x)
where={}
for f in sorted(built):
	if f.endswith('.cs') and os.path.exists(f):
		for t in types(f): where.setdefault(t.lower(),[]).append(f)
extra=dict(l.rstrip('\n').split('\t',1) for f in glob.glob('build/tools/*_outreason.txt') for l in open(f) if '\t' in l)
git=lambda *a: subprocess.run(['git']+list(a),cwd=ROOT,check=True,stdout=subprocess.PIPE,universal_newlines=True).stdout
first_rev=git('rev-list','--max-parents=0','HEAD').split()[-1]
first=set(git('ls-tree','-r','--name-only',first_rev).splitlines())
first|={l.split('\t')[2] for l in git('-c','diff.renameLimit=100000','diff','--name-status','-M',first_rev).splitlines() if l.startswith('R')}
rows=[]; missing=[]
for d in ['001_Halfling','002_halfling','003_Halfling','004_CosmoteerModUpgrader','005_ZennoVik']:
	for r,ds,fs in os.walk(d):
		for f in fs:
			if not f.endswith('.cs'): continue
			p=os.path.join(r,f)
			if p in built: continue
			ts=types(p)
			files=sorted({w for t in ts for w in where.get(t.lower(),[])})
			if p in extra and not first.intersection(files): why=extra[p]
			elif ts and all(t.lower() in where for t in ts):
				names=sorted(set(ts)); files=sorted({w for t in ts for w in where[t.lower()]})
				why='other copy of %s%s (built: %s%s)'%(', '.join(names[:3]),' ...' if len(names)>3 else '',
					', '.join(files[:3]),' ...' if len(files)>3 else '')
			elif p in extra: why=extra[p]
			else: missing.append(p); continue
			rows.append(p+'\t'+why)
if missing:
	sys.exit('no reason in build/tools/*_outreason.txt for %d file(s):\n  %s'%(len(missing),'\n  '.join(sorted(missing))))
rows.sort()
with open('build/out-of-build.txt','w') as f:
	f.write('# Files of the first commit that no project compiles, with the reason (tab-separated).\n')
	f.write('\n'.join(rows)+'\n')
print(len(built),'built;',len(rows),'out')
