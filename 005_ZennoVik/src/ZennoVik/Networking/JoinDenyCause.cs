namespace ZennoVik.Networking
{
    enum JoinDenyCause : byte
    {
        /// <summary>
        /// Default value, this is not really a real thing
        /// </summary>
        None,

        /// <summary>
        /// The game is full
        /// </summary>
        GameFull,

        /// <summary>
        /// The client tried to join a game of the wrong game type
        /// </summary>
        InvalidGameType,

        /// <summary>
        /// The client tried to join a game of a different version
        /// </summary>
        InvalidGameVersion,

        /// <summary>
        /// The client tried to join a game with a different rules hash
        /// </summary>
        InvalidRulesHash,

        /// <summary>
        /// The client was denied because of any other reason
        /// </summary>
        Other
    }
}
