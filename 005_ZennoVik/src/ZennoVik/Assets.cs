/*
 * Shows a loading screen as a GUI state. When pushed, it starts a background thread that reads the
 * rules file and loads the logo ship, reporting through a shared ProgressTracker that Draw turns
 * into a 0–1000 bar value. The thread sets _loaded last, and Update polls it on the main thread.
 * Once it is set, Update registers the saved-ship library, makes the main menu the base state and
 * may push a game chosen by the app's initial state. While active it blocks exit requests and
 * sleeps each frame.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Halfling;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Logging;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using ZennoVik.Game;
using ZennoVik.Menus;
using ZennoVik.Ships;

namespace ZennoVik {
    internal class Assets : GuiRoot {

        private ProgressTracker _pt;
        /// <summary>
        /// Volatile because the loader thread writes it and the main thread reads it in Update.
        /// </summary>
        private volatile bool _loaded;
        private readonly ProgressBar _progressBar;

        #region Assets

        public Rules Rules { get; private set; }
        public Ship LogoShip { get; private set; }
        public List<SavedShipLibrary> SavedShipsLibraries { get; } = new List<SavedShipLibrary>();

        #endregion

        public Assets() : base(null, true) {
            _progressBar = new ProgressBar {
                AnchorRect = AnchorPresets.Center,
                Rect = Rect.FromEdges(-50, -16, 50, 16),
                EmptyValue = 0,
                FullValue = 1000,
                Value = 0,
            };
            AddChild(_progressBar);
        }

        public override void Draw() {
            App.Graphics.Clear();
            // Scaled by 1000 to match the bar's 0–1000 range, so a progress of 0.25 shows as 250.
            if (_pt != null) { _progressBar.Value = (int)(_pt.GetProgress() * 1000); }
            base.Draw();
        }

        protected override void Update(StateMethodInvoker updateParent) {
            if (_loaded) {
                SavedShipsLibraries.Add(new SavedShipLibrary("Saved Ships", Paths.SavedShipsFolder.AbsolutePath));

                // Each time input starts, every registered library gets an Update call.
                App.Director.InputStarting += (a, b) => {
                    foreach (var l in SavedShipsLibraries) { l.Update(); }
                };

                // The main menu becomes the base state, and the cases below push a game on top of
                // it.
                App.Director.SetState(new MainMenu());

                ZennoVikApp.InitialState initState = ZennoVikApp.Instance.InitState;

                switch(initState) {
                    case ZennoVikApp.InitialState.NewGameBountyMode:
                        var g1 = new GameRoot(new Game.BountyMode.BountyModeManager());
                        App.Director.PushState(g1);
                        break;

                    case ZennoVikApp.InitialState.NewGameCreativeMode:
                        var g2 = new GameRoot(new Game.CreativeMode.CreativeModeManager());
                        App.Director.PushState(g2);
                        break;

                    // A fixed test save is loaded only if the file exists. A null result from
                    // TryLoad leaves the main menu showing.
                    case ZennoVikApp.InitialState.LoadTestGame:
                        string savedGame = (string)(Paths.SavedGamesFolder / "Test.savedgame");
                        if (File.Exists(savedGame)) {
                            GameRoot g = GameRoot.TryLoad(savedGame, true);
                            if (g != null) { App.Director.PushState(g); }
                        }
                        break;

                    default:
                        // The version check runs only for a normal start, never when launching
                        // straight into a game.
                        if (Settings.CheckForNewVersion) {
                            ZennoVikApp.Instance.CheckForNewVersion();
                        }
                        break;
                }

                Metrics.OnAppLoaded();
            }
        }

        protected override void Activated() {
            // Sleeping each frame while loading leaves CPU time for the loader thread. Deactivated
            // resets the sleep to zero.
            App.Director.FrameSleep = (Time)0.033f;
        }

        protected override void Deactivated() {
            App.Director.FrameSleep = (Time)0f;
        }

        protected override void Pushed() {
            base.Pushed();

            // Prevent alt+f4 while loading
            App.Director.ExitRequested += OnExitRequested;

            // Start the load thread if not already done
            if (_pt == null) {
                // The null check means a second push reuses the tracker and starts no second
                // loader thread.
                _pt = new ProgressTracker(null);
                // A background thread does not keep the process alive if the app exits during
                // loading.
                var thread = new Thread(LoaderThread) { IsBackground = true };
                thread.Start();
            }
        }

        protected override void Popped() {
            base.Popped();

            // Stop preventing alt+f4
            App.Director.ExitRequested -= OnExitRequested;
        }

        private static void OnExitRequested(object sender, CancelEventArgs e) {
            e.Cancel = true;
        }

        private void LoaderThread() {
            var rulesFile = new ObjectTextFile((string)Paths.RulesFile);
            Rules = new Rules();
            Rules.Deserialize(new ObjectTextSerialReader(rulesFile, "", App.ObjectTextSerializer), _pt);
            Logger.Log("Loaded game rules.");

            // Load the logo ship
            LogoShip = Ship.Load(ShipRules.Player, (string)(Halfling.IO.Path)Rules.Menus.LogoShip, 0, true, false, false);
            LogoShip.UpdateBlueprintValidity();

            // This is set only after Rules and LogoShip are assigned, so Update never acts on a
            // half-finished load.
            _loaded = true;
        }
    }
}
