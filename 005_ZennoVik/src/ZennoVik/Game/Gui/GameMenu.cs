/*
 * Builds the in-game pause menu: a centred column of buttons and a red bug-report button in the
 * top-right corner. Each button pushes another state onto App.Director or pops states off it. New
 * Game, Load Game and Quit Game each ask for confirmation through TwoButtonDialog first. Leaving
 * the current game pops this menu and then the game root, and loading also pushes the loaded root.
 * AddWidget and InsertWidget let callers add entries to the same column.
 */
using System;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using ZennoVik.Menus;
using ZennoVik.Game.Tutorials;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using static Halfling.App;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Gui
{
	internal class GameMenu : DialogBase
	{
		/// <summary>
		/// The game root this menu sits over; it is popped along with the menu whenever the player
		/// leaves the current game.
		/// </summary>
		private readonly GameRoot _game;
		private readonly LayoutBox _centerBox;
		
		public GameMenu(GameRoot game)
		{
			if (game == null)
				throw new ArgumentNullException(nameof(game));
			_game = game;

			// Registered as a drop target and set as ToolTipDisplay, so the buttons' tooltip texts
			// appear in this label.
			var tips = new ToolTipLabel();
			AddDropTarget(tips);
			ToolTipDisplay = tips;

			_centerBox = new LayoutBox();
			_centerBox.AnchorRect = AnchorPresets.Center;
			// A 200-wide box centred on the anchor; the zero height is replaced by the content
			// height, which grows evenly up and down from the (0.5, 0.5) auto-size anchor.
			_centerBox.Rect = new Rect(-100, 0, 200, 0);
			_centerBox.AutoSize.AutoHeightMode = AutoSizeMode.Content;
			_centerBox.AutoSize.Anchor = new Vector2D(0.5f, 0.5f);
			_centerBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			_centerBox.Children.BorderPadding = new Borders(10);
			_centerBox.Children.WidgetPadding = new Vector2D(10, 10);
			AddChild(_centerBox);

			var howToPlayBtn = new Button();
			howToPlayBtn.Height = 50;
			howToPlayBtn.Text = "How to Play";
			howToPlayBtn.ToolTips.Text = "Displays all of the tutorials about playing " + Config.GameName + ".";
			_centerBox.AddChild(howToPlayBtn);
			howToPlayBtn.Clicked += (a, b) => App.Director.PushState(new TutorialsDialog());

			var newBtn = new Button();
			newBtn.Height = 50;
			newBtn.Text = "New Game";
			newBtn.ToolTips.Text = "Start a new game from the beginning.";
			_centerBox.AddChild(newBtn);
			newBtn.Clicked += OnNewGameClicked;
			
			var saveBtn = new Button();
			// Read once when the menu is built; while input is disabled the tooltip shows
			// InputDisabledText instead.
			saveBtn.WidgetInputEnabled = !game.IsGameSavingBlocked;
			saveBtn.Height = 50;
			saveBtn.Text = "Save Game";
			saveBtn.ToolTips.Text = "Save the current game progress to a file.";
			saveBtn.ToolTips.InputDisabledText = "The game cannot currently be saved.";
			_centerBox.AddChild(saveBtn);
			saveBtn.Clicked += OnSaveAsClicked;

			var loadBtn = new Button();
			loadBtn.Height = 50;
			loadBtn.Text = "Load Game";
			loadBtn.ToolTips.Text = "Load an in-progress game from a file.";
			_centerBox.AddChild(loadBtn);
			loadBtn.Clicked += OnLoadClicked;

			var settingsBtn = new Button();
			settingsBtn.Height = 50;
			settingsBtn.Text = "Settings";
			settingsBtn.ToolTips.Text = "Adjust graphics, audio, and gameplay settings.";
			_centerBox.AddChild(settingsBtn);
			settingsBtn.Clicked += OnSettingsClicked;

			var quitBtn = new Button();
			quitBtn.Height = 50;
			quitBtn.Text = "Quit Game";
			quitBtn.ToolTips.Text = "Quit the current in-progress game.";
			_centerBox.AddChild(quitBtn);
			quitBtn.Clicked += OnQuitClicked;

			var back = new Button();
			back.Height = 50;
			back.Text = "Resume Game";
			// Escape triggers the same resume action as clicking this button.
			back.Hotkey = App.Keyboard.CreateHotkey(ViKey.Escape);
			back.ToolTips.Text = "Close this menu.";
			_centerBox.AddChild(back);
			back.Clicked += OnResumeClicked;

			var reportBtn = new Button();
			reportBtn.Text = "Report a Bug";
			reportBtn.AnchorRect = AnchorPresets.TopRight;
			reportBtn.Rect = new Rect(-5, 5, 0, 0);
			reportBtn.AutoSize.AutoHeightMode = AutoSizeMode.Content;
			reportBtn.AutoSize.AutoWidthMode = AutoSizeMode.Content;
			// An auto-size anchor of (1, 0) keeps the top-right corner 5 units in from the
			// parent's corner as the button grows to fit its text.
			reportBtn.AutoSize.Anchor = new Vector2D(1, 0);
			reportBtn.RenderSettings.ColorScale = Color.Red;
			reportBtn.AutoSize.WidthPadding = 4;
			reportBtn.AutoSize.HeightPadding = 4;
			AddChild(reportBtn);
			reportBtn.Clicked += OnBugReportClicked;
		}

		public void AddWidget(Widget widget)
		{
			_centerBox.Children.Add(widget);
		}

		/// <summary>
		/// Indexes follow the column's current order; the constructor has already added seven
		/// buttons, from How to Play at 0 to Resume Game at 6.
		/// </summary>
		public void InsertWidget(int index, Widget widget)
		{
			_centerBox.Children.Insert(index, widget);
		}

		/// <summary>
		/// The menu and game are popped only when NewGameDialog raises StartingNewGame, so
		/// declining or closing that dialog leaves the current game running.
		/// </summary>
		private async void OnNewGameClicked(object sender, EventArgs e)
		{
			var result = await TwoButtonDialog.Show("Start a new game? Any unsaved progress in the current game will be lost.");
			if (result == TwoButtonDialog.DialogResponse.Option1)
			{
				var dialog = new NewGameDialog();
				dialog.StartingNewGame += (a, b) =>
				{
					// The menu sits above the game, so it is popped first.
					App.Director.PopState(this); // Clear the menu too.
					App.Director.PopState(_game);
				};
				App.Director.PushState(dialog);
			}
		}

		private void OnSaveAsClicked(object sender, EventArgs e)
		{
			_game.PromptToSave();
		}

		/// <summary>
		/// Any of three gates can stop a load: declining the prompt, a null file path, or TryLoad
		/// returning null. In each of those cases the current game and this menu stay in place.
		/// </summary>
		private async void OnLoadClicked(object sender, EventArgs e)
		{
			var result = await TwoButtonDialog.Show("Load a saved game? Any unsaved progress in the current game will be lost.");
			if (result == TwoButtonDialog.DialogResponse.Option1)
			{
				var filePath = await LoadSaveGameDialog.Show(LoadSaveGameDialogMode.Load);
				if (filePath != null)
				{
					GameRoot game = GameRoot.TryLoad(filePath, true);
					if (game != null)
					{
						// Both old states come off before the loaded game is pushed, so it
						// replaces the current game on the stack.
						App.Director.PopState(this);
						App.Director.PopState(_game);
						App.Director.PushState(game);
						Metrics.OnGameLoaded(game, "game_menu");
					}
				}
			}
		}

		private static void OnSettingsClicked(object sender, EventArgs e)
		{
			App.Director.PushState(new SettingsDialog());
		}

		private async void OnQuitClicked(object sender, EventArgs e)
		{
			var result = await TwoButtonDialog.Show("Quit the game? Any unsaved progress will be lost.");
			if (result == TwoButtonDialog.DialogResponse.Option1)
			{
				App.Director.PopState(this);
				App.Director.PopState(_game);
			}
		}

		private void OnResumeClicked(object sender, EventArgs e)
		{
			// Pops only the menu, returning to the game below it.
			App.Director.PopState(this);
		}

		private static void OnBugReportClicked(object sender, EventArgs e)
		{
			App.Director.PushState(new BugReportDialog());
		}
	}
}
