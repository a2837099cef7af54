namespace ZennoVik
{
    /// <summary>
    /// Version strings for Zennovik.
    /// </summary>
    static class Versions
    {
        /// <summary>
        /// Current game version.
        /// </summary>
        public const string GameVersion = "dev";
    }
}
