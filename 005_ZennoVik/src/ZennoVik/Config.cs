namespace ZennoVik
{
	/// <summary>
	/// Fixed facts about the game that menus and tutorials show.
	/// </summary>
	internal static class Config
	{
		/// <summary>
		/// The name of the game as the player sees it.
		/// </summary>
		public const string GameName = "ZennoVik";
	}
}
