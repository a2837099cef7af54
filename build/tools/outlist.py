#!/usr/bin/env python3
"""Writes build/out-of-build.txt: every .cs file of the parts that no project compiles, with the reason."""
import re, os, glob
ROOT=os.path.abspath(os.path.join(os.path.dirname(__file__),'..','..')); os.chdir(ROOT)
built=set()
for p in glob.glob('build/**/*.csproj',recursive=True)+glob.glob('build/**/*.props',recursive=True):
    for m in re.finditer(r'Compile Include="([^"]+)"',open(p).read()):
        x=m.group(1).replace('$(MSBuildThisFileDirectory)','').replace('\\','/')
        x=os.path.normpath(os.path.join(os.path.dirname(p),x))
        built.add(os.path.relpath(x,ROOT) if os.path.isabs(x) else x)
copyof={}
cur=None
for line in open('../shared/copies.txt'):
    if line.startswith('#') or not line.strip(): continue
    if line[0] not in '\t ':
        cur=line.split('\t')[0]
        m=re.search(r'CHOSEN (\S+)',line); chosen=m.group(1) if m else None
        curchosen=chosen
    else:
        m=re.search(r'out (\S+)',line)
        if m: copyof.setdefault(m.group(1),[]).append(cur)
extra=dict(l.rstrip('\n').split('\t',1) for f in glob.glob('build/tools/*_outreason.txt') for l in open(f) if '\t' in l)
rows=[]
for d in ['001_Halfling','002_halfling','003_Halfling','004_CosmoteerModUpgrader','005_ZennoVik']:
    for r,ds,fs in os.walk(d):
        for f in fs:
            if not f.endswith('.cs'): continue
            p=os.path.join(r,f)
            if p in built: continue
            if p in extra: why=extra[p]
            elif p in copyof: why='other copy of '+', '.join(sorted(set(copyof[p]))[:3])
            else: why='does not compile yet'
            rows.append(p+'\t'+why)
rows.sort()
with open('build/out-of-build.txt','w') as f:
    f.write('# Files of the first commit that no project compiles, with the reason (tab-separated).\n')
    f.write('\n'.join(rows)+'\n')
print(len(built),'built;',len(rows),'out')
