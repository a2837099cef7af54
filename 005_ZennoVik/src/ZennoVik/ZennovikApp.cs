/*
 * Entry point and application class for the game. It sets physics options, then hands control to
 * ApplicationMain, whose overrides here supply file paths, the window caption, the first state and
 * developer tools. Initialize reads the start state and the version-check and bug-report addresses
 * from the settings file, applies settings and hooks the global hotkeys for full-screen and
 * screenshots. Static properties expose the app instance and the Assets that GetInitState creates.
 * Rules and SavedShipLibrary read through Assets, so they depend on it having been set.
 */
using System;
using Halfling;
using Halfling.Input;
using Halfling.Application;
using Halfling.Graphics;
using Halfling.Application.Bases;
using Halfling.Developer;
using Halfling.Gui.Dialogs;
using Halfling.Logging;
using Halfling.Serialization;
using FarseerPhysics;
using ZennoVik.Ships.Parts;
using Halfling.Serialization.Generic;
using Halfling.ObjectText;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Threading.Tasks;
using ZennoVik.Menus;
using ZennoVik.Ships;
using System.IO;
using ZennoVik.Ships.Rendering;

namespace ZennoVik
{
    internal class ZennoVikApp : GenericAppWithSettings
    {
        public enum InitialState
        {
            MainMenu,
            NewGameBountyMode,
            NewGameCreativeMode,
            LoadTestGame,
        }

        /// <summary>
        /// Set in the constructor and again at the end of Initialize.
        /// </summary>
        public static ZennoVikApp Instance { get; private set; }

        public static Assets Assets { get; private set; }

        /// <summary>
        /// Reads through Assets, so it throws NullReferenceException if used before GetInitState
        /// has assigned Assets.
        /// </summary>
        public static Rules Rules { get { return Assets.Rules; } }

        public static SavedShipLibrary SavedShipLibrary
        {
            // Only the first saved-ship library is used; when none are loaded this yields null.
            get { return Assets.SavedShipsLibraries.Count > 0 ? Assets.SavedShipsLibraries[0] : null; }
        }

        public InitialState InitState { get; set; }

        /// <summary>
        /// The developer tools, or null when they were not created.
        /// </summary>
        public DeveloperTools DeveloperTools { get { return App.Dev; } }

        public ZennoVikApp()
        {
            Instance = this;
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Physics options are set before ApplicationMain starts the app.
            InitializePhysicsSettings();
            new ZennoVikApp().ApplicationMain(args);
        }

        private static void InitializePhysicsSettings()
        {
            // With sleeping off, Farseer keeps simulating bodies at rest instead of putting them
            // to sleep.
            FarseerPhysics.Settings.AllowSleep = false;
        }

        protected override string GetLogFilePath()
        {
            return (string)Paths.LogFile;
        }

        protected override string GetSettingsFilePath()
        {
            return (string)Paths.SettingsFile;
        }

        protected override string GetWindowIconFilePath()
        {
            return (string)(Paths.DataFolder / "icon.ico");
        }

        protected override void Initialize()
        {
            base.Initialize();
            AudioGroups.Init();

            if (App.Graphics != null)
            {
                App.Graphics.OptimizeCustomPrimitive<AtlasVert>();
                App.Graphics.OptimizeCustomPrimitive<AtlasQuad>();
            }

            // Without an "InitState" entry the game starts at the main menu.
            if (SettingsFile.Contains("InitState"))
            {
                InitState = App.ObjectTextSerializer.Read<InitialState>(SettingsFile["InitState"]);
            }
            else
            {
                InitState = InitialState.MainMenu;
            }
            Logger.Log("Initial state: " + InitState);

            // The web addresses for the version check and bug reports can be pointed elsewhere in the settings file.
            if (SettingsFile.Contains("VersionCheckUrl"))
            {
                Paths.VersionCheckUrl = App.ObjectTextSerializer.Read<string>(SettingsFile["VersionCheckUrl"]);
            }
            if (SettingsFile.Contains("ErrorReportUrl"))
            {
                Paths.ErrorReportUrl = App.ObjectTextSerializer.Read<string>(SettingsFile["ErrorReportUrl"]);
            }
            Logger.Log("Version check URL: " + Paths.VersionCheckUrl + "; bug report URL: " + Paths.ErrorReportUrl);

            Settings.ApplySettings();
            Settings.WriteSettingsToLog("Setting ");

            // The hotkeys are checked each time the director raises InputStarting.
            App.Director.InputStarting += OnHandleGlobalHotkeys;

            Instance = this;
        }

        private void OnHandleGlobalHotkeys(object sender, EventArgs e)
        {
            if (Inputs.ToggleFullscreen.WasPressed && App.Window != null)
            {
                // Example: with PreferBorderlessWindowToggle set, a Windowed window goes to
                // BorderlessWindow and back. A window already in plain FullScreen does not equal
                // the preferred mode, so it also goes to BorderlessWindow rather than Windowed.
                var fullScreen = Settings.PreferBorderlessWindowToggle ? Halfling.Windows.WindowMode.BorderlessWindow : Halfling.Windows.WindowMode.FullScreen;
                App.Window.WindowMode = App.Window.WindowMode == fullScreen ? Halfling.Windows.WindowMode.Windowed : fullScreen;
            }
            if (Inputs.TakeScreenshot.WasPressed)
            {
                TakeScreenshot();
            }
        }

        /// <summary>
        /// Runs as async void, so the hotkey handler returns at the first await and the rest
        /// finishes later.
        /// </summary>
        private static async void TakeScreenshot()
        {
            using (Bitmap screenshot = await App.Graphics.GetScreenShot())
            {
                // CreateDirectory does nothing when the folder already exists, so this can run
                // before every screenshot.
                Directory.CreateDirectory((string)Paths.ScreenshotsFolder);
                // The name comes from local time down to the second, so two screenshots taken
                // within one second get the same file name.
                string name = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png";
                string filePath = Path.Combine((string)Paths.ScreenshotsFolder, name);
                screenshot.Save(filePath, ImageFormat.Png);
                Logger.Log("Screenshot saved to " + filePath);
                App.Director.PushState(new OneButtonDialog("Screenshot saved to " + filePath));
            }
        }

        /// <summary>
        /// Asks the version check URL for the newest game version, and tells the player when it differs from
        /// <see cref="Versions.GameVersion"/>.
        /// </summary>
        public async void CheckForNewVersion()
        {
            string newest;
            try
            {
                using (var client = new WebClient())
                {
                    // The reply is trimmed so that trailing whitespace or a newline does not count
                    // as a version difference.
                    newest = (await client.DownloadStringTaskAsync(Paths.VersionCheckUrl)).Trim();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as no network, is only logged, and the check ends without
                // telling the player.
                Logger.Log("Version check failed: " + ex.Message);
                return;
            }

            Logger.Log("Version check: this is " + Versions.GameVersion + ", newest is " + newest);
            // Any difference counts, not only a higher version, and an empty reply is ignored.
            if (newest.Length > 0 && newest != Versions.GameVersion)
            {
                // The dialog is pushed through ExecuteOnMainThread because code after the await
                // may not be running on the main thread.
                App.Director.ExecuteOnMainThread(() => App.Director.PushState(new OneButtonDialog(
                    "A new version of ZennoVik is available: " + newest + " (you have " + Versions.GameVersion + ").")));
            }
        }

        protected override void SaveSettings()
        {
            // InitState goes into the settings node before base.SaveSettings runs, so it is part
            // of what the base saves.
            App.ObjectTextSerializer.Write(SettingsFile, "InitState", InitState);
            base.SaveSettings();
        }

        protected override string GetWindowCaption()
        {
            return "Zennovik";
        }

        protected override IAppState GetInitState()
        {
            // Assets serves both as the first app state and as the static store that Rules and
            // SavedShipLibrary read.
            Assets = new Assets();
            return Assets;
        }

        protected override bool ShouldCreateDeveloperTools()
        {
            return true;
        }

        protected override DeveloperTools CreateDeveloperTools()
        {
            var tools = base.CreateDeveloperTools();
            // The null check covers the base returning no tools, even though
            // ShouldCreateDeveloperTools returns true.
            if (tools != null)
            {
                tools.OnRegisterShellVariables += (DeveloperTools dev) =>
                    {
                        dev.SetScriptVariable("swa", this);
                        // Guarded so that "rules" is set to null instead of throwing while Assets
                        // is still unset.
                        dev.SetScriptVariable("rules", Assets != null ? Assets.Rules : null);
                        dev.SetScriptVariable("assets", Assets);
                        var atlasCommands = new AtlasCommands();
                        atlasCommands.RegisterShellCommands(dev);
                    }
                ;
            }
            return tools;
        }
    }
}
