using System.Collections.Generic;
using Halfling.IO;
using Microsoft.Scripting.Hosting;

namespace Halfling.Scripting
{
	public partial class ScriptManager
	{
		#region Fields

		private readonly Dictionary<ScriptLanguage, ScriptEngine> _enginesByLanguage = new Dictionary<ScriptLanguage, ScriptEngine>();
		private readonly Dictionary<ScriptEngine, ScriptLanguage> _languagesByEngine = new Dictionary<ScriptEngine, ScriptLanguage>();
		private readonly Dictionary<(ScriptLanguage, AbsolutePath), CompiledCode> _loadedScripts =
			new Dictionary<(ScriptLanguage, AbsolutePath), CompiledCode>();

		#endregion

		#region Properties

		/// <summary>Gets or sets the language used when none is given.</summary>
		public ScriptLanguage DefaultLanguage { get; set; } = ScriptLanguage.Python;

		/// <summary>Gets the variables set in every scope this manager creates.</summary>
		public Dictionary<string, object> GlobalVariables { get; } = new Dictionary<string, object>();

		#endregion
	}
}
