/*
 * Loading screen that shows a progress bar while a background thread reads the rules file and
 * builds the menus. Pushed starts the loader once, creating the shared ProgressTracker.
 * LoaderThread fills it, with 90% of the progress for rules and 10% split between the two menus,
 * while Draw maps it onto the bar. When Update sees progress at 1 or more, it builds the ship
 * library, switches to the main menu and, depending on the start option, pushes a game state on
 * top. Exit requests are cancelled while this state is pushed.
 */
using System;
using System.Threading;
using System.IO;
using Halfling;
using Halfling.Asset;
using Halfling.Collections;
using Halfling.Developer;
using Halfling.Scene.Dim2;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Atlasing;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Text;
using Halfling.ObjectText;
using Halfling.Scripting;
using Halfling.Scripting.Notepadding;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.System;
using Halfling.System.Text;
using Halfling.Utility;
using Halfling.PortableHashing;
using Halfling.Plugins;
using Halfling.Threading;
using Halfling.Particles;
using Halfling.Random;
using Halfling.Input;
using Halfling.Application;
using Halfling.Timing;
using Microsoft.Xna.Framework;

using Point = Halfling.Geometry.IntVector2D;

using ZennoVik;
using ZennoVik.Menus;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships;
using ZennoVik.Equipment;
using ZennoVik.Logistics.Inventory;
using ZennoVik.Ships.Parts;
using ZennoVik.Diplomacy;
using ZennoVik.Ships.AI;
using ZennoVik.Diplomacy.AI;
using ZennoVik.Game;
using ZennoVik.Game.Campaign;

namespace ZennoVik
{
    class Assets : GuiMaster
    {
        /// <summary>
        /// Shared between the loader thread, which advances it, and the main thread, which reads it
        /// in Draw and Update; null until the first push.
        /// </summary>
        ProgressTracker _pt;
        readonly ProgressBar _progressBar;

        public Rules Rules { get; private set; }
        public MainMenu MainMenu { get; private set; }
        public MultiplayerMenu MultiplayerMenu { get; private set; }
        public SavedShipLibrary SavedShipLibrary { get; private set; }

        public Assets()
        {
            Box root = new Box { DrawFlags = DrawFlags.None, Size = new Point(100, 64), PositionMode = PositionMode.Centered, LayoutMode = LayoutMode.Vertical };
            this.Root = root;

            // The bar spans 0 to 1000 so tracker progress in 0 to 1 maps with one multiply.
            _progressBar = new ProgressBar { Size = new Point(0, 32), DockMode = DockMode.Fill, MinValue = 0, MaxValue = 1000, Value = 0 };
            root.Add(_progressBar);
        }

        public override void Draw()
        {
            App.Renderer.Clear();

            // Progress 0.9 after the rules load shows as 900.
            if (_pt != null)
                _progressBar.Value = (int)(_pt.GetProgress() * 1000);

            base.Draw();
        }

        protected override void Update(StateMethodInvoker updateParent)
        {
            // Rules, MainMenu and MultiplayerMenu are written by the loader thread and only used
            // once progress reaches 1.
            if (_pt != null && _pt.GetProgress() >= 1)
            {
                SavedShipLibrary = new SavedShipLibrary();
                // The library refreshes at the start of every input pass from here on.
                App.Controller.InputStarting += (_1, _2) => SavedShipLibrary.Update();

                // go to the main menu
                App.Controller.SetState(MainMenu);

                // do developer stuff
                switch (ZennoVikApp.Instance.InitState)
                {
                    // Start options after the main menu is set: a campaign or a sandbox, each new
                    // or loaded from the test save.
                    case ZennoVikApp.InitialState.NewGame:
                        GameState campaignState = new GameState(new CampaignModeManager());
                        App.Controller.PushState(campaignState);
                        break;
                    case ZennoVikApp.InitialState.NewSandbox:
                        GameState sandboxState = new GameState(null);
                        App.Controller.PushState(sandboxState);
                        // Sandbox mode is enabled after the state is pushed.
                        sandboxState.EnableSandbox();
                        break;
                    case ZennoVikApp.InitialState.LoadTestGame:
                        {
                            // A missing test save falls back to a fresh game of the same kind.
                            string testFile = Paths.SavedGamesFolder / "Test.savedgame";
                            GameState state;
                            if (File.Exists(testFile))
                                state = GameState.Load(testFile);
                            else
                                state = new GameState(new CampaignModeManager());
                            App.Controller.PushState(state);
                        }
                        break;
                    case ZennoVikApp.InitialState.LoadTestSandbox:
                        {
                            string testFile = Paths.SavedGamesFolder / "Test.savedgame";
                            GameState state;
                            if (File.Exists(testFile))
                                state = GameState.Load(testFile);
                            else
                                state = new GameState(null);
                            App.Controller.PushState(state);
                            state.EnableSandbox();
                        }
                        break;
                    case ZennoVikApp.InitialState.MainMenu:
                    default:
                        break;
                }
            }
        }

        protected override void Activated()
        {
            // Sleeps about 33 ms per frame while this screen is active, and restores 0 when it
            // stops being active.
            App.Controller.FrameSleep = 0.033f;
        }

        protected override void Deactivated()
        {
            App.Controller.FrameSleep = 0;
        }

        protected override void Pushed()
        {
            base.Pushed();

            App.Controller.ExitRequested += OnExitRequested;

            // A null tracker means the loader has not run yet, so pushing again does not start a
            // second thread.
            if (_pt == null)
            {
                _pt = new ProgressTracker(null);
                // Background thread, so it does not keep the process alive on exit.
                Thread loaderThread = new Thread(LoaderThread) { IsBackground = true };
                loaderThread.Start();
            }
        }

        protected override void Popped()
        {
            base.Popped();

            App.Controller.ExitRequested -= OnExitRequested;
        }

        /// <summary>
        /// Blocks quitting while loading, since the loader thread is still filling shared state.
        /// </summary>
        static void OnExitRequested(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        void LoaderThread()
        {
            try
            {
                // Rules take 90% of the bar; the two menus share the remaining 10%, one step each.
                _pt.PushSlice(0.9f, 1, "Rules");
                ObjectTextFile rulesTextFile = new ObjectTextFile(Paths.RulesFile);
                Rules = App.ObjectTextSerializer.Read<Rules>(rulesTextFile, false, false, false, _pt);
                _pt.PopSlice();

                _pt.PushSlice(0.1f, 2, "Menus");
                MainMenu = new MainMenu();
                _pt.IncreaseProgress(1);
                MultiplayerMenu = new MultiplayerMenu();
                _pt.IncreaseProgress(1);
                _pt.PopSlice();
            }
            catch (Exception e)
            {
                // Any loader failure is handed to the main thread to be thrown there, rather than
                // ending silently on this thread.
                ZennoVikApp.Instance.ThrowExceptionOnMainThread(e);
            }
        }
    }
}
