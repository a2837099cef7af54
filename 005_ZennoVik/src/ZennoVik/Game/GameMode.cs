namespace ZennoVik.Game
{
    /// <summary>
    /// Different game modes.
    /// </summary>
    enum GameMode : byte
    {
        /// <summary>
        /// Custom campaign mode.
        /// </summary>
        Campaign = 0,
        /// <summary>
        /// Any online mode.
        /// </summary>
        Any = 1,
    }
}
