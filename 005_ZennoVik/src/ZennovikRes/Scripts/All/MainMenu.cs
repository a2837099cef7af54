using System;
using Halfling.App;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Label;
using ZennoVik.Game;
using ZennoVik.Game.Campaign;
using ZennoVik.Networking;

namespace ZennoVik.Menus
{
    internal class MainMenu : GuiMaster
    {
        public MainMenu ()
        {
            AutoClear = true;

            var stack = new Box {
                PositionMode = PositionMode.Percentile,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.None,
                InputTransparent = true
            };
            stack.SetAllStateSprites(ZennovikApp.Rules.Menus.Background);
            Root = stack;
            
            var stackBox = new Box {
                PositionMode = PositionMode.Fixed,
                Size = new IntVector2D(200, 0),
                LayoutMode = LayoutMode.VerticalStack,
                LayoutStretchedMode = LayoutStretchedMode.Fill,
                AutoHeight = true,
                BorderPadding = new BorderPadding(10, 10, 10, 10),
                ControlPadding = new ControlPadding(10, 10),
                UseStencil = true
            };
            stack.Add(stackBox);
            
            var tipLabelSettings = new LabelSettings(LabelSettings.Default) {
                ControlSettings = {
                    StateNoneAppearance = { Center = new Sprite(null, new Color(0f, 0f, 0f, 0.75f), Vector2D.Zero, Rect.Zero) }
                },
                DefaultTextAppearance = { XmlFormatting = true }
            };
            var toolTipLabel = new ToolTipLabel(tipLabelSettings) {
                MaxSize = new IntVector2D(200, 10000),
                AutoWidth = true,
                AutoHeight = true,
                DrawFlags = DrawFlags.Cursor,
                GuiRenderer = PlainGuiRenderer.Instance,
                TextRenderer = { HAlignment = HAlignment.Left }
            };
            stack.Add(toolTipLabel);
            
            //clear old tip targets if one doesn't get set this update
            stack.BeforeInput += delegate {
                toolTipLabel.SetTipTarget(null);
            };
            
            var newButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "New Game",
                Enabled = false,
                ToolTip = toolTipLabel,
                DisabledToolTipText = "This game feature is not yet available. Try the " +
                    "'Sandbox Editor' instead."
            };
            stackBox.Add(newButton);
            newButton.Clicked += OnNewGameClicked;

            var loadButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "Load Game"
            };
            stackBox.Add(loadButton);
            loadButton.Clicked += OnLoadGameClicked;

            var editButton = new Button {
                Size = new IntVector2D (0, 50),
                Text = "Sandbox Editor"
            };
            stackBox.Add(editButton);
            editButton.Clicked += OnSandboxClicked;

            var multiButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "Multiplayer"
            };
            stackBox.Add(multiButton);
            multiButton.Clicked += OnMultiplayerClicked;
            
            var settingsButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "Settings"
            };
            stackBox.Add(settingsButton);
            settingsButton.Clicked += OnSettingsClicked;

            var exitButton = new Button {
                Size = new IntVector2D(0, 50),
                Text = "Exit"
            };
            stackBox.Add(exitButton);
            exitButton.Clicked += OnExitClicked;
        }
        
        private static void OnNewGameClicked(object sender, EventArgs e)
        {
            App.Controller.PushState(new GameState(new CampaignModeManager()));
        }

        private static async void OnLoadGameClicked(object sender, EventArgs e)
        {
            var saveFile = await LoadSaveGameDialog.Show(LoadSaveGameDialogMode.Load, null);
            if (saveFile != null)
                App.Controller.PushState(GameState.Load(saveFile));
        }

        private static void OnSandboxClicked(object sender, EventArgs e)
        {
            var state = new GameState(null);
            state.EnableSandbox();
            App.Controller.PushState(state);
        }
        
        private static void OnMultiplayerClicked(object sender, EventArgs e)
        {
            App.Controller.PushState(ZennovikApp.Assets.MultiplayerMenu);
        }

        void OnSettingsClicked(object sender, EventArgs e)
        {
            App.Controller.PushState(new SettingsDialog());
        }

        void OnExitClicked(object sender, EventArgs e)
        {
            App.Controller.PopState(this);
        }
    }
}
