#!/usr/bin/env python3
"""mkcand.py core|wdx|game|upgrader > list : candidate files for a project (all files of its parts, minus copies marked 'out'
in shared/copies.txt and never CHOSEN, minus lines in build/tools/<proj>_exclude.txt, plus build/tools/<proj>_include.txt)."""
import re, os, sys, subprocess
ROOT=os.path.abspath(os.path.join(os.path.dirname(__file__),'..','..')); os.chdir(ROOT)
git=lambda *a: subprocess.run(['git']+list(a),check=True,stdout=subprocess.PIPE,universal_newlines=True).stdout
first_rev=git('rev-list','--max-parents=0','HEAD').split()[-1]
# copies.txt names first-commit paths: follow the files moved or renamed since
ren={l.split('\t')[1]:l.split('\t')[2] for l in git('-c','diff.renameLimit=100000','diff','--name-status','-M',first_rev).splitlines() if l.startswith('R')}
mv=lambda p: ren.get(p,p)
proj=sys.argv[1]
dirs={'core':['001_Halfling','003_Halfling'],'wdx':['002_halfling'],'game':['005_ZennoVik'],'upgrader':['004_CosmoteerModUpgrader']}[proj]
chosen=set(); out=set()
for line in open('../shared/copies.txt'):
    if line.startswith('#') or not line.strip(): continue
    if line[0] in '\t ':
        m=re.search(r'out (\S+)',line)
        if m: out.add(mv(m.group(1)))
    else:
        for m in re.finditer(r'(?:CHOSEN|MERGE) (\S+)',line): chosen.add(mv(m.group(1)))
def rd(n):
    p='build/tools/%s_%s.txt'%(proj,n)
    return [l.strip() for l in open(p) if l.strip() and not l.startswith('#')] if os.path.exists(p) else []
excl=set(rd('exclude')); incl=rd('include')
fs=[]
for d in dirs:
    for r,ds,f in os.walk(d):
        for x in f:
            if x.endswith('.cs'):
                p=os.path.join(r,x)
                if (p in out and p not in chosen) or p in excl: continue
                fs.append(p)
if proj=='core': fs.append(mv('002_halfling/src/CoreMemory.cs'))
if proj=='wdx': fs=[f for f in fs if f!=mv('002_halfling/src/CoreMemory.cs')]
for p in incl:
    if p not in fs: fs.append(p)
print('\n'.join(sorted(set(fs))))
