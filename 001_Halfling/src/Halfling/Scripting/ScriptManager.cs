/*
 * Hosts DLR script engines, one per ScriptLanguage, created lazily and kept in two locked maps so
 * an engine and its language can be looked up from either side. Scripts come in as strings or
 * files and are compiled on their language's engine; file scripts can be cached by language and
 * path. Every compile records a portable hash of the source text in a weak table. Execution runs
 * compiled or raw code in a scope, which is either the caller's or a new one seeded with
 * GlobalVariables. The same compile path backs CompiledCode deserialization from generic and
 * object-text data, and the recorded hashes back portable hashing.
 */
using Halfling.IO;
using Halfling.Logging;
using Halfling.ObjectText;
using Halfling.PortableHashing;
using Halfling.PortableHashing.DefaultHashers;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using Python = IronPython.Hosting.Python;

namespace Halfling.Scripting
{
    public partial class ScriptManager : IGenericDeserializer, IOTNodeDeserializer, IPortableHasher
    {
        /// <summary>
        /// Maps each CompiledCode made by CreateScriptFromString to the hash of its source text.
        /// The weak table does not keep the code alive. Wrapper&lt;int&gt; is needed because the
        /// table's values must be reference types.
        /// </summary>
        private static readonly ConditionalWeakTable<CompiledCode, Wrapper<int>> s_compiledCodeHashes = new ConditionalWeakTable<CompiledCode, Wrapper<int>>();
        private static readonly StringHasher s_stringHasher = new StringHasher();

        /// <summary>
        /// Returns the engine cached for the language, building it on first request while holding
        /// the lock, so two threads never create two engines for one language. _languagesByEngine
        /// is filled inside the same lock, so any engine handed out can already be mapped back to
        /// its language.
        /// </summary>
        public ScriptEngine GetScriptEngine(ScriptLanguage language)
        {
            lock (_enginesByLanguage)
            {
                if (!_enginesByLanguage.TryGetValue(language, out var engine))
                {
                    switch (language)
                    {
                        // Note the difference between using CreateEngine and GetEngine. When using CreateEngine,
                        // more than one engine can exist per language and the engine must keep track by itself.
                        // When using GetEngine, only one engine can exist per language and the engine will be
                        // managed internally by DLR.
                        // Read more here: https://stackoverflow.com/questions/11256514/ironpython-the-runtime-doesnt-have-on-from-script-engines-the-language-is-al
                        case ScriptLanguage.Python: engine = Python.CreateEngine(new System.Collections.Generic.Dictionary<string, object> { ["PrivateBinding"] = true }); break;
                        // Only Python is handled; any other value throws before anything is
                        // cached.
                        default: throw new NotSupportedException($"Unknown ScriptLanguage '{language}'.");
                    }
                    // Load all assemblies so that you can use .NET functions + types from the .NET CoreLib
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        engine.Runtime.LoadAssembly(asm);

                    // Replace output stream to not use console
                    var output = Logger.CreateLogInputWriter(LogTypes.ScriptOutput);
                    // The assembly loop above registers only the assemblies loaded in the
                    // AppDomain at this moment; assemblies loaded later are not added to this
                    // engine.
                    var errorOutput = Logger.CreateLogInputWriter(LogTypes.ScriptOutputError);
                    // Each log writer serves both as the text writer and, through WriterStream, as
                    // the byte stream, so output of either kind ends up in the ScriptOutput or
                    // ScriptOutputError log.
                    engine.Runtime.IO.SetOutput(new WriterStream(output), output);
                    engine.Runtime.IO.SetErrorOutput(new WriterStream(errorOutput), errorOutput);

                    // The engine is registered only after its assemblies and output are set up, so
                    // if that setup throws, nothing is cached and the next call starts again.
                    _enginesByLanguage.Add(language, engine);
                    lock (_languagesByEngine)
                    {
                        _languagesByEngine.Add(engine, language);
                    }
                }
                return engine;
            }
        }
        public ScriptEngine GetScriptEngine() => GetScriptEngine(DefaultLanguage);
        /// <summary>
        /// Only engines made by GetScriptEngine are in the map; for any other engine the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public ScriptLanguage GetLanguageForEngine(ScriptEngine engine)
        {
            if (engine == null)
                throw new ArgumentNullException(nameof(engine));
            lock (_languagesByEngine)
            {
                return _languagesByEngine[engine];
            }
        }
        public ScriptLanguage GetLanguageForScript(CompiledCode script)
        {
            if (script == null)
                throw new ArgumentNullException(nameof(script));
            return GetLanguageForEngine(script.Engine);
        }

        /// <summary>
        /// Each call gives a new scope bound to the language's engine, seeded with every
        /// GlobalVariables entry as it stands at this call.
        /// </summary>
        public ScriptScope CreateScope(ScriptLanguage language)
        {
            var engine = GetScriptEngine(language);
            var scope = engine.CreateScope();

            // Apply all global variables
            foreach (var (name, value) in GlobalVariables)
                scope.SetVariable(name, value);

            return scope;
        }
        public ScriptScope CreateScope() => CreateScope(DefaultLanguage);
        public ScriptScope CreateScope(CompiledCode script) => CreateScope(GetLanguageForScript(script));

        /// <summary>
        /// Compiles the text on the language's engine, then records its portable hash. If the
        /// engine throws on a compile error, nothing is recorded. The hash depends only on the
        /// text, so the same text compiled as another kind or language hashes the same.
        /// </summary>
        public CompiledCode CreateScriptFromString(string script, ScriptLanguage language, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            var engine = GetScriptEngine(language);
            var src = engine.CreateScriptSourceFromString(script, kind);
            var code = src.Compile();
            s_compiledCodeHashes.Add(code, new Wrapper<int>(s_stringHasher.GetPortableHash(null, script, null)));
            return code;
        }
        public CompiledCode CreateScriptFromString(string script, SourceCodeKind kind = SourceCodeKind.SingleStatement)
            => CreateScriptFromString(script, DefaultLanguage, kind);

        /// <summary>
        /// With cache on, the first call per language and path reads and compiles the file, and
        /// later calls return that same CompiledCode even if the file has changed. With cache off,
        /// each call reads and compiles anew and nothing is stored. The lock spans the read and the
        /// compile, so two threads asking for the same file compile it once.
        /// </summary>
        public CompiledCode LoadScriptFromFile(string filepath, ScriptLanguage language, bool cache = true)
        {
            var engine = GetScriptEngine(language);
            if (cache)
            {
                lock (_loadedScripts)
                {
                    // The key pairs the language with the path converted to AbsolutePath, so the
                    // same file loaded as two languages gets two entries.
                    var key = (language, (AbsolutePath) filepath);
                    if (!_loadedScripts.TryGetValue(key, out var code))
                    {
                        // IronPython doesn't want to include a byte-order-mark so make sure it doesn't exist
                        var text = File.ReadAllText(filepath);
                        code = CreateScriptFromString(text, language, SourceCodeKind.File);
                        _loadedScripts.Add(key, code);
                    }
                    return code;
                }
            }
            return CreateScriptFromString(File.ReadAllText(filepath), language, SourceCodeKind.File);
        }
        /// <summary>
        /// The language comes from the file extension through DetectLanguageFromFilename, which
        /// throws for unknown extensions, and is also handed back to the caller.
        /// </summary>
        public CompiledCode LoadScriptFromFile(string filepath, out ScriptLanguage language, bool cache = true)
        {
            language = DetectLanguageFromFilename(filepath);
            return LoadScriptFromFile(filepath, language, cache);
        }
        public CompiledCode LoadScriptFromFile(string filepath, bool cache = true)
        {
            var language = DetectLanguageFromFilename(filepath);
            return LoadScriptFromFile(filepath, language, cache);
        }

        /// <summary>
        /// Runs in the given scope, so variables the script defines remain in that scope for later
        /// runs that reuse it.
        /// </summary>
        public object ExecuteScript(CompiledCode script, ScriptScope scope)
        {
            if (script == null)
                throw new ArgumentNullException(nameof(script));
            if (scope == null)
                throw new ArgumentNullException(nameof(scope));
            return script.Execute(scope);
        }
        /// <summary>
        /// Uses a fresh scope seeded with the globals, so nothing carries over between calls.
        /// </summary>
        public object ExecuteScript(CompiledCode script)
            => ExecuteScript(script, CreateScope(GetLanguageForScript(script)));

        /// <summary>
        /// The text is not compiled through CreateScriptFromString, so no portable hash is recorded
        /// and nothing is cached. The engine is found through the scope's engine, so a scope from
        /// an engine not made here throws KeyNotFoundException.
        /// </summary>
        public object ExecuteString(string script, ScriptScope scriptScope, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            var engine = GetScriptEngine(GetLanguageForEngine(scriptScope.Engine));
            var src = engine.CreateScriptSourceFromString(script, kind);
            return src.Execute(scriptScope);
        }
        /// <summary>
        /// Each call gets its own fresh scope seeded with the global variables.
        /// </summary>
        public object ExecuteString(string script, ScriptLanguage language, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            var engine = GetScriptEngine(language);
            var src = engine.CreateScriptSourceFromString(script, kind);
            var scope = CreateScope(language);
            return src.Execute(scope);
        }
        public object ExecuteString(string script, SourceCodeKind kind = SourceCodeKind.SingleStatement)
            => ExecuteString(script, DefaultLanguage, kind);

        public object ExecuteFile(string filepath, ScriptLanguage language, ScriptScope scope, bool cache = true)
        {
            var script = LoadScriptFromFile(filepath, language, cache);
            return ExecuteScript(script, scope);
        }
        public object ExecuteFile(string filepath, ScriptScope scope, bool cache = true)
        {
            var script = LoadScriptFromFile(filepath, cache);
            return ExecuteScript(script, scope);
        }
        public object ExecuteFile(string filepath, ScriptLanguage language, bool cache = true)
        {
            var script = LoadScriptFromFile(filepath, language, cache);
            return ExecuteScript(script, CreateScope(language));
        }
        /// <summary>
        /// Detects the language from the extension and builds a matching fresh scope for it.
        /// </summary>
        public object ExecuteFile(string filepath, bool cache = true)
        {
            var script = LoadScriptFromFile(filepath, out var language, cache);
            return ExecuteScript(script, CreateScope(language));
        }

        /// <summary>
        /// The match ignores case, so "Main.PY" maps to Python. A name with no extension yields an
        /// empty extension and throws NotSupportedException, as does any extension other than .py
        /// or .pyc.
        /// </summary>
        public static ScriptLanguage DetectLanguageFromFilename(string filepath)
        {
            if (filepath == null)
                throw new ArgumentNullException(nameof(filepath));
            var extension = System.IO.Path.GetExtension(filepath).ToLowerInvariant();
            switch (extension)
            {
                case ".py":
                case ".pyc":
                    return ScriptLanguage.Python;

                default:
                    throw new NotSupportedException($"Could not detect script language from file extension '{extension}'.");
            }
        }

        /// <summary>The bytes IronPython writes to its output stream (print), handed on as text to a writer.</summary>
        private class WriterStream : Stream
        {
            private readonly TextWriter _writer;

            public WriterStream(TextWriter writer) { _writer = writer; }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            /// <summary>
            /// Decodes each written chunk with the writer's own encoding and passes the text
            /// straight on. The stream is write-only, so reading, seeking and length members throw
            /// NotSupportedException.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) => _writer.Write(_writer.Encoding.GetString(buffer, offset, count));
            public override void Flush() => _writer.Flush();
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        #region Deserialization
        bool IGenericDeserializer.CanRead(Type type) => type == typeof(CompiledCode);
        /// <summary>
        /// Language and Kind are optional and fall back to DefaultLanguage and SingleStatement,
        /// while Script is required. Each read compiles anew, so the result carries a portable
        /// hash.
        /// </summary>
        object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            var language = reader.ReadOptionalFromPath("Language", DefaultLanguage);
            var kind = reader.ReadOptionalFromPath("Kind", SourceCodeKind.SingleStatement);
            var script = reader.ReadFromPath<string>("Script");
            return CreateScriptFromString(script, language, kind);
        }

        bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type) => type == typeof(CompiledCode);
        /// <summary>
        /// The first character picks the form: "&gt;" compiles the rest as a statement, "?"
        /// compiles it as an expression, and anything else is read again as a path and loaded as a
        /// file. Example: "? 1 + 2" compiles "1 + 2" as an Expression in DefaultLanguage. Inline
        /// text always uses DefaultLanguage, while a file's language comes from its extension and
        /// the file goes through the cache.
        /// </summary>
        object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            var expr = s.Read<string>(node);
            if (expr.StartsWith(">"))
                return CreateScriptFromString(expr.Substring(1).Trim(), SourceCodeKind.SingleStatement);
            else if (expr.StartsWith("?"))
                return CreateScriptFromString(expr.Substring(1).Trim(), SourceCodeKind.Expression);
            else
            {
                var filepath = s.Read<AbsolutePath>(node);
                return LoadScriptFromFile((string) filepath);
            }
        }
        #endregion

        #region Portable Hashing
        bool IPortableHasher.CanPortableHash(PortableHasher hasher, Type type) => type == typeof(CompiledCode);
        /// <summary>
        /// Only code compiled through CreateScriptFromString has an entry, so the hash is that of
        /// its source text; a CompiledCode from anywhere else throws.
        /// </summary>
        int IPortableHasher.GetPortableHash(PortableHasher hasher, object obj, Type type)
        {
            var code = (CompiledCode) obj;
            if (s_compiledCodeHashes.TryGetValue(code, out var hash))
                return hash.Value;
            else throw new InvalidOperationException("Cannot get the portable hash of a CompiledCode because it was not compiled using ScriptManager.");
        }
        #endregion
    }
}
