/*
 * An in-game pause menu popup. The constructor builds a centered column of buttons inside a
 * horizontal root box, and every button shares one tooltip label. Each button's Clicked event is
 * wired to a handler. Most handlers await confirmation or file dialogs and then pop this menu from
 * App.Controller's state stack; loading a game also replaces the game state. Update passes control
 * to the parent's update only while networking is initialized. In single-player the parent is not
 * updated while the menu is open.
 */
using System;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Label;
using Halfling.Input;
using Halfling.Graphics;
using ZennoVik.Menus;

namespace ZennoVik.Game.Gui
{
    internal class GameMenu : PopupDialog
    {
        public GameMenu(GameState gameState)
        {
            // The game state is stored and read by every handler and by Update, so it is required
            // up front.
            if (gameState == null) throw new ArgumentNullException("gameState");

            _gameState = gameState;

            // The root box is input-transparent and draws nothing; it only centers its children
            // horizontally.
            var box = new Box();
            box.PositionMode = PositionMode.Center;
            box.DrawFlags = DrawFlags.None;
            box.LayoutMode = LayoutMode.Horizontal;
            box.InputTransparent = true;
            Root = box;

            _centerBox = new Box();
            _centerBox.PositionMode = PositionMode.CenterV;
            // Width is fixed at 200. The 0 height is replaced by AutoHeight, which sizes the box
            // to its stacked buttons plus the 10-pixel padding.
            _centerBox.Size = new IntVector2D(200, 0);
            _centerBox.LayoutMode = LayoutMode.LinearFromTop;
            _centerBox.LayoutStretchedMode = LayoutStretchedMode.CenterOrCenter;
            _centerBox.AutoHeight = true;
            _centerBox.BorderPadding = new BorderPadding(10, 10, 10, 10);
            _centerBox.ControlPadding = new ControlPadding(10, 10);
            _centerBox.UseStencil = true;
            box.Add(_centerBox);

            // The tooltip is drawn over a black background at 75% opacity, and its text accepts
            // XML formatting.
            var tipSettings =
                new LabelSettings(LabelSettings.Default)
                {
                    ControlSettings =
                    {
                        StateNoneAppearance =
                        {
                            Center = new Sprite(null, new Color(0, 0, 0, 0.75f), Vector2D.Zero, Rect.Zero)
                        }
                    },
                    DefaultTextAppearance = { XmlFormatting = true }
                };

            var tipLabel = new ToolTipLabel(tipSettings);
            // The tooltip wraps at 200 pixels wide. The 10000 height cap leaves height effectively
            // bounded only by the text, since AutoWidth and AutoHeight size it to fit.
            tipLabel.MaxSize = new IntVector2D(200, 10000);
            tipLabel.AutoWidth = true;
            tipLabel.AutoHeight = true;
            tipLabel.DrawFlags = DrawFlags.OnTop;
            tipLabel.GuiRenderer = PlainGuiRenderer.Instance;
            tipLabel.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            // The tooltip is added to the root box rather than _centerBox, so it does not take a
            // slot in the button column.
            box.Add(tipLabel);

            // The tooltip target is cleared before each input pass on the root box. A tip stays
            // visible only if something sets a target again during that pass.
            box.BeforeInput += (param0, param1) =>
            {
                tipLabel.SetTipTarget(null);
            };

            var buttonSave = new Button();
            buttonSave.Size = new IntVector2D(0, 50);
            buttonSave.Text = "Save Game";
            buttonSave.ToolTipText = "Save the current game progress to a file.";
            buttonSave.ToolTip = tipLabel;
            _centerBox.Add(buttonSave);
            buttonSave.Clicked += OnSaveAsClicked;

            var buttonLoad = new Button();
            buttonLoad.Size = new IntVector2D(0, 50);
            buttonLoad.Text = "Load Game";
            buttonLoad.ToolTipText = "Load an in-progress game from a file.";
            buttonLoad.ToolTip = tipLabel;
            _centerBox.Add(buttonLoad);
            buttonLoad.Clicked += OnLoadClicked;

            // The multiplayer button is chosen once, at construction. Without networking, an open
            // button is added. A networked host gets a stop button. A networked non-host gets
            // neither.
            if (!gameState.Messenger.NetworkingInitialized)
            {
                var buttonOpenMultiplayer = new Button();
                buttonOpenMultiplayer.Size = new IntVector2D(0, 50);
                buttonOpenMultiplayer.Text = "Open For Multiplayer";
                buttonOpenMultiplayer.ToolTipText = "Opens the current in-progress game so that it may be joined from other computers.";
                buttonOpenMultiplayer.ToolTip = tipLabel;
                _centerBox.Add(buttonOpenMultiplayer);
                buttonOpenMultiplayer.Clicked += OnOpenMultiplayerClicked;
            }
            else if (gameState.IsHost)
            {
                var buttonStopMultiplayer = new Button();
                buttonStopMultiplayer.Size = new IntVector2D(0, 50);
                buttonStopMultiplayer.Text = "Stop Multiplayer";
                buttonStopMultiplayer.ToolTipText = "Disconnects from the other computers and stops the game from being joined by other computers.";
                buttonStopMultiplayer.ToolTip = tipLabel;
                _centerBox.Add(buttonStopMultiplayer);
                buttonStopMultiplayer.Clicked += OnStopMultiplayerClicked;
            }

            var buttonSettings = new Button();
            buttonSettings.Size = new IntVector2D(0, 50);
            buttonSettings.Text = "Settings";
            buttonSettings.ToolTipText = "Adjust graphics, audio, and gameplay settings.";
            buttonSettings.ToolTip = tipLabel;
            _centerBox.Add(buttonSettings);
            buttonSettings.Clicked += OnSettingsClicked;

            var buttonQuit = new Button();
            buttonQuit.Size = new IntVector2D(0, 50);
            buttonQuit.Text = "Quit Game";
            buttonQuit.ToolTipText = "Quit the current in-progress game.";
            buttonQuit.ToolTip = tipLabel;
            _centerBox.Add(buttonQuit);
            buttonQuit.Clicked += OnQuitClicked;

            var buttonResume = new Button();
            buttonResume.Size = new IntVector2D(0, 50);
            buttonResume.Text = "Resume Game";
            // Escape triggers Resume, so the key closes the menu.
            buttonResume.Hotkey = Key.Escape;
            buttonResume.ToolTipText = "Close this menu.";
            buttonResume.ToolTip = tipLabel;
            _centerBox.Add(buttonResume);
            buttonResume.Clicked += OnResumeClicked;
        }

        /// <summary>
        /// Appends below the last built-in button, which is Resume.
        /// </summary>
        public void AddControl(IGui gui)
        {
            _centerBox.Add(gui);
        }

        /// <summary>
        /// The index counts positions in the button column; for example, 0 places the control above
        /// Save Game.
        /// </summary>
        public void InsertControl(int index, IGui gui)
        {
            _centerBox.Insert(index, gui);
        }

        /// <summary>
        /// Reuses the save handler; the null sender and event args are never read there.
        /// </summary>
        public void PromptToSave()
        {
            OnSaveAsClicked(null, null);
        }

        /// <summary>
        /// Without networking, updateParent is skipped, so the underlying state does not advance
        /// while this menu is shown.
        /// </summary>
        protected override void Update(StateMethodInvoker updateParent)
        {
            if (_gameState.Messenger.NetworkingInitialized)
                updateParent();
        }

        /// <summary>
        /// This is an async void event handler. A null path means the dialog was dismissed, and
        /// nothing is saved.
        /// </summary>
        private async void OnSaveAsClicked(object sender, EventArgs e)
        {
            string path = await LoadSaveGameDialog.Show(LoadSaveGameDialogMode.Save, null);
            if (path != null)
            {
                _gameState.SaveAs(path);
            }
        }

        private async void OnLoadClicked(object sender, EventArgs e)
        {
            var response = await OkayCancelDialog.Show("Load a saved game? Any unsaved progress to the current game will be lost.",
                "Okay", "Cancel");
            if (response == OkayCancelDialog.DialogResponse.Okay)
            {
                string path = await LoadSaveGameDialog.Show(LoadSaveGameDialogMode.Load, null);
                if (path != null)
                {
                    // The current session is disconnected and awaited before its state is removed
                    // from the stack.
                    if (_gameState.Messenger.NetworkingInitialized)
                        await _gameState.Disconnect();

                    // This menu is popped first, then the old game state, before the loaded state
                    // is pushed in their place. Sandbox mode carries over only if the old state
                    // had a sandbox.
                    App.Controller.PopState(this);
                    App.Controller.PopState(_gameState);
                    var newGameState = GameState.Load(path);
                    App.Controller.PushState(newGameState);

                    if (_gameState.Sandbox != null)
                        newGameState.EnableSandbox();
                }
            }
        }

        private async void OnOpenMultiplayerClicked(object sender, EventArgs e)
        {
            var response = await OkayCancelDialog.Show(
                "Are you sure you wish to open the game so that other players may join it?",
                "Okay", "Cancel");
            if (response == OkayCancelDialog.DialogResponse.Okay)
            {
                // Connections are opened before the menu closes, and the notice is shown without
                // being awaited.
                _gameState.OpenForConnections();
                App.Controller.PopState(this);
                MessageDialog.Show("The game has been opened for multiplayer.", "Okay");
            }
        }

        private async void OnStopMultiplayerClicked(object sender, EventArgs e)
        {
            var response = await OkayCancelDialog.Show(
                "Are you sure you wish to disconnect from all other players and stop players from joining the game?",
                "Okay", "Cancel");
            if (response == OkayCancelDialog.DialogResponse.Okay)
            {
                // The menu closes before the disconnect is awaited. The confirmation message
                // appears only after the disconnect completes.
                App.Controller.PopState(this);
                await _gameState.Disconnect();
                MessageDialog.Show("All other players have been disconnected and the game has been closed for multiplayer.", "Okay");
            }
        }

        /// <summary>
        /// The settings dialog is pushed on top, so this menu stays on the stack beneath it and
        /// reappears when settings close.
        /// </summary>
        private static void OnSettingsClicked(object sender, EventArgs e)
        {
            App.Controller.PushState(new SettingsDialog());
        }

        private async void OnQuitClicked(object sender, EventArgs e)
        {
            var response = await OkayCancelDialog.Show(
                "Quit the game? Any unsaved progress will be lost.",
                "Okay", "Cancel");
            if (response == OkayCancelDialog.DialogResponse.Okay)
            {
                // The menu is popped before Quit, so the game state is not left under an orphaned
                // menu.
                App.Controller.PopState(this);
                _gameState.Quit();
            }
        }

        private void OnResumeClicked(object sender, EventArgs e)
        {
            App.Controller.PopState(this);
        }

        /// <summary>
        /// This is the game this menu controls. It is read by Update and the handlers, and it is
        /// replaced on the stack by a new instance after a load.
        /// </summary>
        readonly GameState _gameState;
        /// <summary>
        /// This is the button column. AddControl and InsertControl extend it after construction.
        /// </summary>
        readonly Box _centerBox;
    }
}
