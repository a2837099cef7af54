/*
 * Creates script engines per language on first use and caches them, with a reverse map from engine
 * to language. It builds scopes from the shared GlobalVariables dictionary, caches script sources
 * loaded from files by language and absolute path, and runs sources in new or given scopes.
 * Overloads without a language use DefaultLanguage, and file overloads can pick the language from
 * the extension. It also turns serialized data into ScriptSource objects, either from inline text
 * or from a file path.
 */
using System;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Halfling.Scripting
{
#pragma warning disable 618
	public class ScriptManager : IGenericDeserializer, IObjectTextDeserializer
	{
		public ScriptLanguage DefaultLanguage { get; set; }
		public Dictionary<string, object> GlobalVariables { get; } = new Dictionary<string, object>();

		/// <summary>
		/// The two maps are kept in step: an engine is added to both together while the
		/// _enginesByLanguage lock is held.
		/// </summary>
		private readonly Dictionary<ScriptLanguage, ScriptEngine> _enginesByLanguage = new Dictionary<ScriptLanguage, ScriptEngine>();
		private readonly Dictionary<ScriptEngine, ScriptLanguage> _languagesByEngine = new Dictionary<ScriptEngine, ScriptLanguage>();
		private readonly Dictionary<Pair<ScriptLanguage, AbsolutePath>, ScriptSource> _loadedScripts = new Dictionary<Pair<ScriptLanguage, AbsolutePath>, ScriptSource>();

		public ScriptEngine GetScriptEngine(ScriptLanguage language)
		{
			lock (_enginesByLanguage)
			{
				ScriptEngine engine;
				if(!_enginesByLanguage.TryGetValue(language, out engine))
				{
					// Only Python is handled. Any other value throws before anything is cached, so
					// a later call for that language throws again.
					switch(language)
					{
						case ScriptLanguage.Python:
							engine = IronPython.Hosting.Python.CreateEngine();
							break;
						default:
							throw new NotSupportedException($"Unknown ScriptLanguage '{language}'.");
					}

					// Every assembly loaded in the app domain at this moment is made visible to
					// scripts. This loop adds none that are loaded later.
					foreach(var a in AppDomain.CurrentDomain.GetAssemblies())
						engine.Runtime.LoadAssembly(a);

					// Script output and error text go to logger writers, not to a byte stream, so
					// script prints end up in the log.
					engine.Runtime.IO.SetOutput(System.IO.Stream.Null, Logging.Logger.CreateLogInputWriter(Logging.LogTypes.ScriptOutput));
					engine.Runtime.IO.SetErrorOutput(System.IO.Stream.Null, Logging.Logger.CreateLogInputWriter(Logging.LogTypes.ScriptOutputError));

					_enginesByLanguage.Add(language, engine);
					// This lock is taken inside the _enginesByLanguage lock, and
					// GetLanguageForEngine takes it alone, so the two locks are always taken in
					// this order.
					lock (_languagesByEngine)
						_languagesByEngine.Add(engine, language);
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
			if(engine == null)
				throw new ArgumentNullException(nameof(engine));

			// An engine not created by this manager is not in the map, so the indexer throws
			// KeyNotFoundException.
			lock (_languagesByEngine)
				return _languagesByEngine[engine];
		}

		public ScriptLanguage GetLanguageForScript(ScriptSource script)
		{
			if(script == null)
				throw new ArgumentNullException(nameof(script));

			return GetLanguageForEngine(script.Engine);
		}

		public ScriptScope CreateScope(ScriptLanguage language)
		{
			var engine = GetScriptEngine(language);
			// Each call returns a new scope built from GlobalVariables on the engine for the
			// language.
			return engine.CreateScope(GlobalVariables);
		}

		public ScriptScope CreateScope()
		{
			return CreateScope(DefaultLanguage);
		}

		public ScriptScope CreateScope(ScriptSource script)
		{
			return CreateScope(GetLanguageForScript(script));
		}

		public ScriptSource CreateScriptFromString(string script, ScriptLanguage language, SourceCodeKind kind = SourceCodeKind.SingleStatement)
		{
			var engine = GetScriptEngine(language);
			return engine.CreateScriptSourceFromString(script, kind);
		}

		public ScriptSource CreateScriptFromString(string script, SourceCodeKind kind = SourceCodeKind.SingleStatement)
		{
			return CreateScriptFromString(script, DefaultLanguage, kind);
		}

		public ScriptSource LoadScriptFromFile(string filepath, ScriptLanguage language, bool cache = true)
		{
			var engine = GetScriptEngine(language);

			// Without caching, the file is read into a new source each time and is not stored.
			if (!cache)
				return engine.CreateScriptSourceFromFile(filepath);

			lock (_loadedScripts)
			{
				// The key pairs the language with the absolute path, so one file loaded under two
				// languages gets two entries. A cached source is returned on later calls even if
				// the file has changed.
				var key = new Pair<ScriptLanguage, AbsolutePath>(language, (AbsolutePath)filepath);
				ScriptSource output;
				if (!_loadedScripts.TryGetValue(key, out output))
				{
					output = engine.CreateScriptSourceFromFile(filepath);
					_loadedScripts.Add(key, output);
				}

				return output;
			}
		}

		public ScriptSource LoadScriptFromFile(string filepath, out ScriptLanguage language, bool cache = true)
		{
			language = DetectLanguageFromFilename(filepath);
			return LoadScriptFromFile(filepath, language, cache);
		}

		public ScriptSource LoadScriptFromFile(string filepath, bool cache = true)
		{
			var language = DetectLanguageFromFilename(filepath);
			return LoadScriptFromFile(filepath, language, cache);
		}

		public object ExecuteScript(ScriptSource script, ScriptScope scope)
		{
			if(script == null)
				throw new ArgumentNullException(nameof(script));
			if(scope == null)
				throw new ArgumentNullException(nameof(scope));

			return script.Execute(scope);
		}

		public object ExecuteScript(ScriptSource script)
		{
			// The scope's language comes from the script's own engine, so source and scope always
			// belong to the same engine.
			return ExecuteScript(script, CreateScope(GetLanguageForScript(script)));
		}

		public object ExecuteString(string script, ScriptScope scriptScope, SourceCodeKind kind = SourceCodeKind.SingleStatement)
		{
			// The source is built for the engine that owns the given scope, so the two match.
			var source = CreateScriptFromString(script, GetLanguageForEngine(scriptScope.Engine), kind);
			return ExecuteScript(source, scriptScope);
		}

		public object ExecuteString(string script, ScriptLanguage language, SourceCodeKind kind = SourceCodeKind.SingleStatement)
		{
			var source = CreateScriptFromString(script, language, kind);
			return ExecuteScript(source, CreateScope(language));
		}

		public object ExecuteString(string script, SourceCodeKind kind = SourceCodeKind.SingleStatement)
		{
			return ExecuteString(script, DefaultLanguage, kind);
		}

		public object ExecuteFile(string filepath, ScriptLanguage language, ScriptScope scope, bool cache = true)
		{
			var source = LoadScriptFromFile(filepath, language, cache);
			return ExecuteScript(source, scope);
		}

		public object ExecuteFile(string filepath, ScriptScope scope, bool cache = true)
		{
			var source = LoadScriptFromFile(filepath, cache);
			return ExecuteScript(source, scope);
		}

		public object ExecuteFile(string filepath, ScriptLanguage language, bool cache = true)
		{
			var source = LoadScriptFromFile(filepath, language, cache);
			return ExecuteScript(source, CreateScope(language));
		}

		public object ExecuteFile(string filepath, bool cache = true)
		{
			var source = LoadScriptFromFile(filepath, out ScriptLanguage language, cache);
			return ExecuteScript(source, CreateScope(language));
		}

		public static ScriptLanguage DetectLanguageFromFilename(string filepath)
		{
			if(filepath == null)
				throw new ArgumentNullException(nameof(filepath));

			// The extension is lowercased, so "RUN.PY" maps to Python. A path with no extension
			// gives an empty string and ends in NotSupportedException.
			string ext = System.IO.Path.GetExtension(filepath).ToLowerInvariant();
			if(ext == ".py" || ext == ".pyc")
				return ScriptLanguage.Python;

			throw new NotSupportedException($"Could not detect script language from file extension '{ext}'.");
		}

		bool IGenericDeserializer.CanRead(Type type)
		{
			return type == typeof(ScriptSource);
		}

		object IGenericDeserializer.Read(GenericSerialReader reader, Type type, Serialization.ProgressTracker progressTracker)
		{
			// Language and Kind are optional and fall back to DefaultLanguage and SingleStatement.
			// Script is required.
			var language = reader.ReadOptional<ScriptLanguage>("Language", DefaultLanguage);
			var kind = reader.ReadOptional<SourceCodeKind>("Kind", SourceCodeKind.SingleStatement);
			string script = reader.Read<string>("Script");

			return CreateScriptFromString(script, language, kind);
		}

		bool IObjectTextDeserializer.CanRead(Type type)
		{
			return type == typeof(ScriptSource);
		}

		object IObjectTextDeserializer.Read(ObjectTextSerializer s, Halfling.ObjectText.INode node, Type type, Serialization.ProgressTracker progressTracker)
		{
			string text = s.Read<string>(node);
			// A leading ">" marks an inline statement and "?" marks an expression, each with the
			// marker and outer spaces removed. For example, "? x + 1" becomes the expression "x +
			// 1". Both use DefaultLanguage.
			if(text.StartsWith(">"))
				return CreateScriptFromString(text.Substring(1).Trim());
			if (text.StartsWith("?"))
				return CreateScriptFromString(text.Substring(1).Trim(), SourceCodeKind.Expression);
			
			// Any other text is read as a file path and loaded through the cache, with the
			// language taken from its extension.
			return LoadScriptFromFile(s.Read<AbsolutePath>(node), true);
		}
	}
#pragma warning restore 618
}
