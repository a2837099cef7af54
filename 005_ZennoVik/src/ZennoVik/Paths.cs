using Path = Halfling.Path;

namespace ZennoVik
{
    /// <summary>
    /// Defines paths used by the game, relative to the working diretory of the program.
    /// </summary>
    static class Paths
    {
        public static readonly Path DataFolder = (Path)"Data";
        public static readonly Path RulesFile = DataFolder / "rules.txt";
        public static readonly Path SavedShipsFolder = (Path)"Ships";
        public static readonly Path SavedGamesFolder = (Path)"Saved Games";
        public static readonly Path ShipGeneratorsFolder = DataFolder / "Generators";
        public static readonly Path ScreenshotsFolder = (Path)"Screenshots";
    }
}
