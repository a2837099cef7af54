namespace ZennoVik
{
	static class GameConfig
	{
		///<summary>
		/// The maximum number of players.
		///</summary>
		public const int MaxPlayers = 4;

		///<summary>
		/// The maximum number of starships that a given player can own.
		///</summary>
		public const int MaxShipsPerPlayer = 4;

		///<summary>
		/// The maximum number of characters in the name of a given starship.
		///</summary>
		public const int MaxShipNameLength = 32;
	}
}
