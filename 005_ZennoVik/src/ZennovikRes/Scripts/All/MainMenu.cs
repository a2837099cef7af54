/*
 * Builds the main menu screen and routes each button to the state it opens. The constructor adds
 * an optional background, a shared tooltip display, a centered auto-height column of six buttons
 * built by AddButton, a bug-report button in the top-right corner and a version label in the
 * bottom-left. Most handlers push a new dialog or menu onto App.Director. Loading a game first
 * awaits a file choice and pushes the game only if it loads, and Exit asks the director to quit.
 */
using System;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Logging;
using ZennoVik.Game;
using ZennoVik.Game.Tutorials;

namespace ZennoVik.Menus
{
    /// <summary>
    /// The game's main menu: the first state the player sees once <see cref="Assets"/> has loaded.
    /// </summary>
    internal class MainMenu : GuiRoot
    {
        public MainMenu ()
            : base(null, true)
        {
            var rules = ZennoVikApp.Rules;

            // Background
            if (rules != null && rules.Menus != null && rules.Menus.MainMenuBackgroundID != null)
            {
                var style = rules.Game.Backgrounds.GetStyleByID(rules.Menus.MainMenuBackgroundID);
                if (style != null)
                {
                    AddChild(new MenuBackground(style));
                }
            }

            // One tooltip label serves the whole menu: it is registered as a drop target and set
            // as ToolTipDisplay, the display for the buttons' tooltip text.
            var toolTipLabel = new ToolTipLabel();
            AddDropTarget(toolTipLabel);
            ToolTipDisplay = toolTipLabel;

            var stackBox = new LayoutBox();
            stackBox.AnchorRect = AnchorPresets.Center;
            // With the center anchor, an x offset of -100 and a width of 200 span -100..100 around
            // the center. Height starts at 0 and grows with content, anchored at (0.5, 0.5) so it
            // grows evenly up and down.
            stackBox.Rect = new Rect(-100, 0, 200, 0);
            stackBox.AutoSize.AutoHeightMode = AutoSizeMode.Content;
            stackBox.AutoSize.Anchor = new Vector2D(0.5f, 0.5f);
            stackBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            stackBox.Children.BorderPadding = new Borders(10);
            stackBox.Children.WidgetPadding = new Vector2D(10, 10);
            AddChild(stackBox);

            // Buttons stack top to bottom in the order they are added.
            AddButton(stackBox, "New Game", "Start a new game in standard or creative mode.", OnNewGameClicked);
            AddButton(stackBox, "Load Game", "Load an in-progress game from a file.", OnLoadGameClicked);
            AddButton(stackBox, "How to Play", "Displays all of the tutorials about playing " + Config.GameName + ".", OnHowToPlayClicked);
            AddButton(stackBox, "Settings", "Adjust graphics, audio, and gameplay settings.", OnSettingsClicked);
            AddButton(stackBox, "Credits", "The people who made " + Config.GameName + ".", OnCreditsClicked);
            AddButton(stackBox, "Exit", "Quit to the desktop.", OnExitClicked);

            var reportBtn = new Button();
            reportBtn.Text = "Report a Bug";
            reportBtn.AnchorRect = AnchorPresets.TopRight;
            // With the top-right anchor and size anchor (1, 0), the button's top-right corner sits
            // 5 px in from the right and 5 px down, and it grows left and down to fit its text
            // plus 4 px padding.
            reportBtn.Rect = new Rect(-5, 5, 0, 0);
            reportBtn.AutoSize.AutoHeightMode = AutoSizeMode.Content;
            reportBtn.AutoSize.AutoWidthMode = AutoSizeMode.Content;
            reportBtn.AutoSize.Anchor = new Vector2D(1, 0);
            reportBtn.AutoSize.WidthPadding = 4;
            reportBtn.AutoSize.HeightPadding = 4;
            AddChild(reportBtn);
            reportBtn.Clicked += OnBugReportClicked;

            var versionLabel = new Label();
            versionLabel.Text = "Version " + Versions.GameVersion;
            versionLabel.AnchorRect = AnchorPresets.BottomLeft;
            // Offset 5 px right and 25 px up from the bottom-left corner; with a height of 20 its
            // bottom edge ends 5 px above the screen bottom.
            versionLabel.Rect = new Rect(5, -25, 200, 20);
            AddChild(versionLabel);
        }

        private static Button AddButton(LayoutBox parent, string text, string toolTip, EventHandler<EventArgs> onClicked)
        {
            var button = new Button();
            button.Height = 50;
            button.Text = text;
            button.ToolTips.Text = toolTip;
            parent.AddChild(button);
            button.Clicked += onClicked;
            return button;
        }

        protected override void Pushed()
        {
            base.Pushed();
            Logger.Log("Main menu shown.");
        }

        private static void OnNewGameClicked(object sender, EventArgs e)
        {
            App.Director.PushState(new NewGameDialog());
        }

        /// <summary>
        /// Declared async void because it is an event handler. A null file means the player
        /// canceled, and a null from TryLoad means the load failed; in either case nothing is
        /// pushed and no metric is recorded.
        /// </summary>
        private static async void OnLoadGameClicked(object sender, EventArgs e)
        {
            var saveFile = await LoadSaveGameDialog.Show(LoadSaveGameDialogMode.Load);
            if (saveFile != null)
            {
                GameRoot game = GameRoot.TryLoad(saveFile, true);
                if (game != null)
                {
                    App.Director.PushState(game);
                    // Metrics are recorded only after the loaded game has been pushed, tagged with
                    // the main menu as its source.
                    Metrics.OnGameLoaded(game, "main_menu");
                }
            }
        }

        private static void OnHowToPlayClicked(object sender, EventArgs e)
        {
            App.Director.PushState(new TutorialsDialog());
        }

        private static void OnSettingsClicked(object sender, EventArgs e)
        {
            App.Director.PushState(new SettingsDialog());
        }

        private static void OnCreditsClicked(object sender, EventArgs e)
        {
            App.Director.PushState(new CreditsMenu());
        }

        private static void OnBugReportClicked(object sender, EventArgs e)
        {
            App.Director.PushState(new BugReportDialog());
        }

        private void OnExitClicked(object sender, EventArgs e)
        {
            App.Director.Exit();
        }
    }
}
