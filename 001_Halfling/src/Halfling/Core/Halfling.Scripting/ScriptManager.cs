/*
 * Hosts scripting engines, one per language, each created on first request and kept in two maps so
 * that compiled code and scopes can be traced back to their language. Source text or files pass
 * through their language's engine to become compiled code, and compiled files are cached by
 * language and absolute path. Execution runs compiled code or raw text in a scope, and every scope
 * this class creates is backed by the shared GlobalVariables dictionary. The class also acts as a
 * deserializer that turns generic-reader fields or object-text strings into compiled code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using Miscellaneous;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.Base;
using Halfling.Logging;

using Microsoft.Scripting.Hosting;

using IronPython;
using IronPython.Hosting;
using Microsoft.Scripting;

namespace Halfling.Scripting
{
    public partial class ScriptManager : IGenericDeserializer
    {
        #region Script Engine / Language

        public ScriptEngine GetScriptEngine(ScriptLanguage language)
        {
            // Within this class the languages map is locked either alone or nested inside this
            // lock, never the other way round, so the two locks cannot deadlock.
            lock(_enginesByLanguage)
            {
                if (!_enginesByLanguage.TryGetValue(language, out var engine))
                {
                    // Create a new script engine for this language
                    switch (language)
                    {
                        case ScriptLanguage.Python:
                            engine = Python.CreateEngine();
                            break;
                        default:
                            throw new NotSupportedException($"Unknown ScriptLanguage '{language}'.");
                    }

                    // Add this domain's assemblies
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        engine.Runtime.LoadAssembly(assembly);

                    // Redirect console output to the logs
                    engine.Runtime.IO.SetOutput(Stream.Null, Logger.CreateLogInputWriter(LogTypes.ScriptOutput));
                    engine.Runtime.IO.SetErrorOutput(Stream.Null, Logger.CreateLogInputWriter(LogTypes.ScriptOutputError));

                    // Add it to the set of engines
                    _enginesByLanguage.Add(language, engine);
                    lock (_languagesByEngine)
                    {
                        _languagesByEngine.Add(engine, language);
                    }
                }

                return engine;
            }
        }

        public ScriptEngine GetScriptEngine()
        {
            return GetScriptEngine(DefaultLanguage);
        }

        public ScriptLanguage GetLanguageForEngine(ScriptEngine engine)
        {
            if (engine == null)
                throw new ArgumentNullException(nameof(engine));
            lock(_languagesByEngine)
            {
                // The indexer throws KeyNotFoundException for an engine that GetScriptEngine did
                // not create here.
                return _languagesByEngine[engine];
            }
        }

        public ScriptLanguage GetLanguageForScript(CompiledCode script)
        {
            if (script == null)
                throw new ArgumentNullException(nameof(script));
            return GetLanguageForEngine(script.Engine);
        }

        #endregion

        #region Scopes

        public ScriptScope CreateScope(ScriptLanguage language)
        {
            var engine = GetScriptEngine(language);
            // Because the scope is backed by GlobalVariables, a variable one script sets is
            // visible to later scripts in any scope made here.
            return engine.CreateScope(GlobalVariables);
        }

        public ScriptScope CreateScope()
        {
            return CreateScope(DefaultLanguage);
        }

        public ScriptScope CreateScope(CompiledCode script)
        {
            return CreateScope(GetLanguageForScript(script));
        }

        #endregion

        #region Script Sources / Compiled Code

        public CompiledCode CreateScriptFromString(string script, ScriptLanguage language, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            var engine = GetScriptEngine(language);
            // The string is compiled on every call; inline strings are never cached.
            return engine.CreateScriptSourceFromString(script, kind).Compile();
        }

        public CompiledCode CreateScriptFromString(string script, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            return CreateScriptFromString(script, DefaultLanguage, kind);
        }

        public CompiledCode LoadScriptFromFile(string filepath, ScriptLanguage language, bool cache = true)
        {
            var engine = GetScriptEngine(language);
            if (cache)
            {
                // Compilation runs inside the lock, so concurrent loads wait on each other and a
                // file is compiled at most once per language. A failed compile throws before Add,
                // which leaves nothing cached.
                lock (_loadedScripts)
                {
                    var key = (language, (AbsolutePath)filepath);
                    if (!_loadedScripts.TryGetValue(key, out var script))
                    {
                        script = engine.CreateScriptSourceFromFile(filepath).Compile();
                        _loadedScripts.Add(key, script);
                    }
                    // A cached result is returned without rereading the file, so later edits show
                    // only through calls with cache set to false, which compile fresh and leave
                    // the cache unchanged.
                    return script;
                }
            }
            else
            {
                return engine.CreateScriptSourceFromFile(filepath).Compile();
            }
        }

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

        #endregion

        #region Executing

        public object ExecuteScript(CompiledCode script, ScriptScope scope)
        {
            if (script == null)
                throw new ArgumentNullException(nameof(script));
            if (scope == null)
                throw new ArgumentNullException(nameof(scope));
            return script.Execute(scope);
        }

        public object ExecuteScript(CompiledCode script)
        {
            // Each call gets a fresh scope, but all such scopes share GlobalVariables, so
            // top-level names persist between calls.
            return ExecuteScript(script, CreateScope(GetLanguageForScript(script)));
        }

        public object ExecuteString(string script, ScriptScope scriptScope, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            // The scope must belong to an engine from this manager, or the lookup throws; the
            // language found then leads back to that same engine.
            var language = GetLanguageForEngine(scriptScope.Engine);
            var engine = GetScriptEngine(language);
            var source = engine.CreateScriptSourceFromString(script, kind);
            return source.Execute(scriptScope);
        }

        public object ExecuteString(string script, ScriptLanguage language, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            var engine = GetScriptEngine(language);
            var source = engine.CreateScriptSourceFromString(script, kind);
            var scope = CreateScope(language);
            return source.Execute(scope);
        }

        public object ExecuteString(string script, SourceCodeKind kind = SourceCodeKind.SingleStatement)
        {
            return ExecuteString(script, DefaultLanguage, kind);
        }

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

        public object ExecuteFile(string filepath, bool cache = true)
        {
            var script = LoadScriptFromFile(filepath, out var language, cache);
            return ExecuteScript(script, CreateScope(language));
        }

        #endregion

        #region Language Detection

        public static ScriptLanguage DetectLanguageFromFilename(string filepath)
        {
            if (filepath == null)
                throw new ArgumentNullException(nameof(filepath));

            // Matching ignores case, so 'Init.PY' and 'tool.pyc' both give Python, and any other
            // extension throws.
            var extension = System.IO.Path.GetExtension(filepath).ToLowerInvariant();
            if (extension == ".py" || extension == ".pyc")
                return ScriptLanguage.Python;

            throw new NotSupportedException($"Could not detect script language from file extension '{extension}'.");
        }

        #endregion


        #region Generic Reader

        bool IGenericDeserializer.CanRead(Type type)
        {
            return (type == typeof(CompiledCode));
        }

        object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // Language and Kind are optional and fall back to the default language and a single
            // statement; Script is required.
            var language = reader.ReadOptionalFromPath("Language", DefaultLanguage);
            var kind = reader.ReadOptionalFromPath("Kind", SourceCodeKind.SingleStatement);
            var script = reader.ReadFromPath<string>("Script");
            return CreateScriptFromString(script, language, kind);
        }

        #endregion

        #region OT Reader


        bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
        {
            return (type == typeof(CompiledCode));
        }

        object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            var result = s.Read<string>(node);
            // A leading '>' marks an inline statement and '?' an inline expression in the default
            // language. For example, '? x + 1' compiles 'x + 1' as an expression; the marker is
            // removed and the surrounding whitespace trimmed.
            if (result.StartsWith(">"))
            {
                return CreateScriptFromString(result.Substring(1).Trim(), SourceCodeKind.SingleStatement);
            }
            if (result.StartsWith("?"))
            {
                return CreateScriptFromString(result.Substring(1).Trim(), SourceCodeKind.Expression);
            }

            // Any other string is read again as an absolute path and loaded through the file
            // cache, with the language taken from the file's extension.
            return LoadScriptFromFile((string)(Halfling.IO.Path)s.Read<AbsolutePath>(node), true);
        }

        #endregion

        public ScriptManager()
        {
            _enginesByLanguage = new Dictionary<ScriptLanguage, ScriptEngine>();
            _languagesByEngine = new Dictionary<ScriptEngine, ScriptLanguage>();
            _loadedScripts = new Dictionary<(ScriptLanguage, AbsolutePath), CompiledCode>();

            GlobalVariables = new Dictionary<string, object>();
        }
    }
}
