namespace ZennoVik
{
    /// <summary>
    /// Constant configuration values.
    /// </summary>
    static class GameConfig
    {
        /// <summary>
        /// Don't edit - Zennovik is designed for up to 4 players per session.
        /// </summary>
        public const int MaxPlayers = 4;
        /// <summary>
        /// Don't edit - Zennovik is designed for up to 4 ships per player.
        /// </summary>
        public const int MaxShipsPerPlayer = 4;
        /// <summary>
        /// Maximum length of ship names.
        /// </summary>
        public const int MaxShipNameLength = 32;
    }
}
