/*
 * Builds fixed file and folder locations for the game. Read-only game data is addressed relative
 * to a "Data" folder using Path's "/" operator, and per-user files go under a ZennoVik folder
 * inside the application-data location. Two mutable strings hold the web endpoints.
 */
using Halfling.IO;

namespace ZennoVik {

    /// <summary>
    /// Path provider for resources in the Data folder.
    /// </summary>
    internal static class Paths {
        #region Paths for data in the Data folder

        // Data
        public static readonly Path DataFolder = (Path)"Data";
        /// <summary>
        /// This is derived from DataFolder, so it must stay declared after it. Static readonly
        /// initializers run in textual order, and an earlier field would read an unset DataFolder.
        /// </summary>
        public static readonly Path RulesFile = DataFolder / "rules.txt";
        public static readonly Path ShipGeneratorsFolder = DataFolder / "Generators";
        public static readonly Path CreditsFile = DataFolder / "credits.txt";

        // Web
        public static string VersionCheckUrl = "http://zennovik.example/version.txt";
        public static string ErrorReportUrl = "http://zennovik.example/error_report.php";

        public static readonly Path LogFile = Path.ApplicationData / "ZennoVik/log.txt";
        public static readonly Path SettingsFile = Path.ApplicationData / "ZennoVik/settings.txt";
        public static readonly Path SavedGamesFolder = Path.ApplicationData / "ZennoVik/Saved Games";
        public static readonly Path SavedShipsFolder = Path.ApplicationData / "ZennoVik/Saved Ships";
        public static readonly Path ScreenshotsFolder = Path.ApplicationData / "ZennoVik/Screenshots";

        #endregion
    }
}
