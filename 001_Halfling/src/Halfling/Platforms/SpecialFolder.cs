namespace Halfling.Platforms
{
	/// <summary>
	/// Folders that each operating system keeps in a place of its own.
	/// </summary>
	public enum SpecialFolder
	{
		UserProfile,
		Desktop,
		Documents,
		Downloads,
		Music,
		Pictures,
		ProgramFiles,
		RoamingAppData,
		SavedGames,
		Temporary,
	}
}
