namespace Halfling.Scripting
{
	/// <summary>
	/// The script languages the script manager runs.
	/// </summary>
	public enum ScriptLanguage
	{
		Python,
	}
}
