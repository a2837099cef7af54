namespace ZennoVik
{
    /// <summary>
    /// Arbitrary file extensions for Zennovik.
    /// </summary>
    static class FileExtensions
    {
        public const string ShipSaveFile = ".ship.png";
        public const string GameSaveFile = ".savedgame";
        public const string ShipGeneratorFile = ".generator.txt";
    }
}
