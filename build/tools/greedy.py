#!/usr/bin/env python3
"""Greedy compile: given a candidate file list, repeatedly compile with csc and drop files with errors.
usage: greedy.py listfile outlist [--refs refs.txt] [--keep keepfile] [--rounds N]
Files in --keep are never dropped (errors in them are printed)."""
import subprocess, sys, re, os, collections, argparse, tempfile
ap = argparse.ArgumentParser()
ap.add_argument('cand'); ap.add_argument('out')
ap.add_argument('--refs', default=None)
ap.add_argument('--keep', default=None)
ap.add_argument('--rounds', type=int, default=40)
ap.add_argument('--target', default='library')
ap.add_argument('--errs', default=None)
ap.add_argument('--outdll', default=None)
ap.add_argument('--extra', action='append', help='extra reference dll')
ap.add_argument('--name', default='greedy.dll', help='output file name: the assembly name (InternalsVisibleTo)')
a = ap.parse_args()
ROOT = os.path.abspath(os.path.join(os.path.dirname(__file__), '..', '..'))
CSC = ['dotnet', '/usr/share/dotnet/sdk/10.0.401/Roslyn/bincore/csc.dll']
REFDIR = os.path.expanduser('~/.nuget/packages/microsoft.netframework.referenceassemblies.net48/1.0.3/build/.NETFramework/v4.8')
base_refs = ['mscorlib','System','System.Core','System.Drawing','System.Windows.Forms','System.Numerics','System.Xml','System.Xml.Linq','System.Data','System.Net.Http','System.IO.Compression','Microsoft.CSharp','System.Runtime.Serialization','System.Configuration','System.Management','System.Security','System.Web','Microsoft.VisualBasic','System.ComponentModel.DataAnnotations']
refs = [f'{REFDIR}/{r}.dll' for r in base_refs] + [f'{REFDIR}/Facades/{f}' for f in os.listdir(REFDIR+'/Facades') if f.endswith('.dll')]
if a.refs:
    refs += [l.strip() for l in open(a.refs) if l.strip()]
files = [l.strip() for l in open(a.cand) if l.strip() and not l.startswith('#')]
keep = set(l.strip() for l in open(a.keep)) if a.keep else set()
nowarn = 'CS0108,CS0114,CS0162,CS0168,CS0169,CS0219,CS0414,CS0436,CS0618,CS0649,CS0659,CS0660,CS0661,CS0672,CS1998,CS8981'
OUT = '/tmp/greedy_%d/%s' % (os.getpid(), a.name); os.makedirs(os.path.dirname(OUT), exist_ok=True)
rx = re.compile(r'^(.*?)\((\d+),(\d+)\): error (CS\d+): (.*)$')
for rnd in range(a.rounds):
    with tempfile.NamedTemporaryFile('w', suffix='.rsp', delete=False) as f:
        for x in files: f.write('"%s"\n' % os.path.join(ROOT, x))
        rsp = f.name
    cmd = CSC + ['-noconfig','-nostdlib+','-t:'+a.target,'-langversion:latest','-unsafe+','-nologo','-nowarn:'+nowarn,'-out:'+OUT] + (['-r:'+r for r in a.extra] if a.extra else []) + ['-r:'+r for r in refs] + ['@'+rsp]
    p = subprocess.run(cmd, stdout=subprocess.PIPE, stderr=subprocess.STDOUT, text=True)
    bad = collections.Counter(); msgs = []
    for line in p.stdout.splitlines():
        m = rx.match(line.strip())
        if m:
            path = os.path.relpath(m.group(1), ROOT); bad[path] += 1; msgs.append((path, m.group(4), m.group(5)))
        elif 'error' in line: msgs.append(('?', '', line))
    if a.errs:
        with open(a.errs, 'w' if rnd == 0 else 'a') as ef:
            for m in msgs: ef.write('[round %d] %s: %s %s\n' % ((rnd,) + m))
    drop = [x for x in bad if x in files and x not in keep]
    print(f'round {rnd}: {len(files)} files, {sum(bad.values())} errors in {len(bad)} files; dropping {len(drop)}', flush=True)
    if not bad or not drop:
        for m in msgs[:60]: print('  ', *m)
        break
    ds = set(drop); files = [x for x in files if x not in ds]
if a.outdll and not bad:
    import shutil; shutil.copy(OUT, a.outdll)
open(a.out, 'w').write('\n'.join(files) + '\n')
