// Tests of the tutorials GUI in a game, the developer tools' Python shell and the global screenshot and fullscreen
// hotkeys, run as the player runs them (GameRunner). Keys go in through the input manager's InputFilter, frame by
// frame, as the headless (Null) input devices report them; GUI buttons are clicked through their click controllers
// (headless text measures nothing, so text-sized buttons have no width a mouse could hit).
#if ZENNOVIK_GAME
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using Halfling.Application;
using Halfling.Developer;
using Halfling.Developer.Profiling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Halfling.Logging;
using Xunit;
using ZennoVik.Game;
using ZennoVik.Game.Tutorials;
using ZennoVik.Ships;

namespace ZennoVik.Tests
{
	/// <summary>
	/// Holds keys and mouse buttons down on given frames (Director.FrameCount); WasDown reads the frame before. The
	/// cursor stays where it was put.
	/// </summary>
	internal class FrameInput : BaseInputFilter
	{
		private readonly Dictionary<int, HashSet<InputButtonID>> _held = new Dictionary<int, HashSet<InputButtonID>>();

		/// <summary>The cursor's place in pixels.</summary>
		public Vector2D Cursor { get; set; }

		public static FrameInput Install()
		{
			var input = new FrameInput();
			App.Input.InputFilter = input;
			return input;
		}

		/// <summary>Presses the keys on the next frame and lets them go on the one after (call on the game's thread).</summary>
		public void Press(params Key[] keys)
		{
			Hold(1, keys);
		}

		/// <summary>Holds the keys down from the next frame for <paramref name="frames"/> frames (call on the game's thread).</summary>
		public void Hold(int frames, params Key[] keys)
		{
			for (int i = 1; i <= frames; i++)
				_held[App.Director.FrameCount + i] = new HashSet<InputButtonID>(keys.Select(k => k.ToInputButtonID()));
		}

		/// <summary>
		/// Puts the cursor on a pixel and clicks a mouse button there with the keys held, on the frame after next (the
		/// next one sees the cursor there first). Call on the game's thread.
		/// </summary>
		public void Click(Vector2D at, InputButtonID button, params Key[] keys)
		{
			Cursor = at;
			_held[App.Director.FrameCount + 2] = new HashSet<InputButtonID>(keys.Select(k => k.ToInputButtonID())) { button };
		}

		private bool Held(int frame, InputButtonID id) => _held.TryGetValue(frame, out var keys) && keys.Contains(id);

		public override void FilterIsDown(InputButtonID id, InputButton btn, ref bool isDown)
		{
			isDown = Held(App.Director.FrameCount, id);
		}

		public override void FilterWasDown(InputButtonID id, InputButton btn, ref bool wasDown)
		{
			wasDown = Held(App.Director.FrameCount - 1, id);
		}

		protected override void FilterValueOrPrevValue(InputIntAxisID id, InputIntAxis axis, ref int value)
		{
			value = (int)(id == InputIntAxisID.CursorXLocation ? Cursor.X : Cursor.Y);
		}
	}

	public class DevToolsTutorialsTests
	{
		#region Tutorials

		/// <summary>
		/// A new game with ShowTutorials on: the tutorials GUI shows the page without a ShowCondition ("welcome") at once.
		/// Clicking its header opens it (Seen, the page the scripts see as open); its "Got It!" button asks once whether
		/// to hide (the ShowHideTutorialMessage tip) and Enter (the dialog's Okay) hides it and turns the tip off.
		/// </summary>
		[Fact]
		public void TutorialPagesShowOpenAndHideThroughTheirButtons()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(DevToolsTutorialsTests), nameof(UseTutorials));

			Assert.Equal(new[]
			{
				"gui shown: welcome=NotSeen",
				"opened: welcome=Seen, open page welcome",
				"tip dialog",
				"hidden: welcome=Hidden, tip off, gui pages: 0",
				"exited",
			}, result);
		}

		public static string[] UseTutorials(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no GameRoot" };
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			game.WaitFrames(3);
			var seen = new List<string>();
			seen.Add(game.OnGameThread(() => (root.Gui.TutorialGui.WidgetActive ? "gui shown: " : "gui hidden: ") + PageStates(root, "welcome")));

			game.OnGameThread(() => { Find<TutorialButton>(root.Gui.TutorialGui).First(b => b.Page.ID == "welcome").ClickController.InvokeClicked(); return 0; });
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => "opened: " + PageStates(root, "welcome") + ", open page " + root.ScriptAccess.TutorialPageOpen));

			game.OnGameThread(() => { Find<Button>(root.Gui.TutorialGui).First(b => b.Text == "Got It!").ClickController.InvokeClicked(); return 0; });
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => App.Director.PeekState() is TwoButtonDialog ? "tip dialog" : "no dialog: " + App.Director.PeekState()));

			game.OnGameThread(() => { input.Press(Key.ViEnter); return 0; });
			game.WaitFrames(4);
			seen.Add(game.OnGameThread(() => "hidden: " + PageStates(root, "welcome") + (Settings.ShowHideTutorialMessage ? ", tip on" : ", tip off")
				+ ", gui pages: " + Find<ToggledTutorialPage>(root.Gui.TutorialGui).Count()));
			return seen.ToArray();
		}

		/// <summary>
		/// Clicking a seen page's header closes it and clicking it again opens it once more: the page stays Seen and listed.
		/// </summary>
		[Fact]
		public void ASeenTutorialPageOpensAgainFromItsHeader()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(DevToolsTutorialsTests), nameof(ReopenTutorialPage));

			Assert.Equal(new[] { "reopened: welcome=Seen, open page welcome, gui pages: 1", "exited" }, result);
		}

		public static string[] ReopenTutorialPage(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no GameRoot" };
			game.WaitFrames(3);
			for (int i = 0; i < 3; i++)
			{
				game.OnGameThread(() => { Find<TutorialButton>(root.Gui.TutorialGui).First(b => b.Page.ID == "welcome").ClickController.InvokeClicked(); return 0; });
				game.WaitFrames(3);
			}
			return new[] { game.OnGameThread(() => "reopened: " + PageStates(root, "welcome") + ", open page " + root.ScriptAccess.TutorialPageOpen
				+ ", gui pages: " + Find<ToggledTutorialPage>(root.Gui.TutorialGui).Count()) };
		}

		/// <summary>
		/// The rules of the pages (rules.txt Game/Tutorials), with the tip already off and "welcome" hidden in the
		/// settings file: a hidden page stays hidden in a new game; "building" waits for its ShowCondition
		/// (game.ElapsedSeconds > 5) and then shows; its X button hides it at once (no tip); Reset Tutorials
		/// (Settings.ResetTutorials) brings every page back and the tip on; ShowTutorials off hides the whole GUI.
		/// </summary>
		[Fact]
		public void PagesFollowTheirConditionsAndTheTutorialSettings()
		{
			// The preferences as the game writes them to the settings file on exit.
			string[] result = GameRunner.Run("InitState = NewGameBountyMode\nPreferences = [\n"
				+ "{ Key = ShowHideTutorialMessage  Value { Type = \"System.Boolean, mscorlib\"  Value = false } },\n"
				+ "{ Key = Tutorial_welcome  Value { Type = \"ZennoVik.Game.Tutorials.TutorialPageState, ZennoVik\"  Value = Hidden } }\n]",
				typeof(DevToolsTutorialsTests), nameof(FollowTutorialRules));

			Assert.Equal(new[]
			{
				"start: welcome=Hidden, building=NotShown; gui pages: 0, hidden",
				"after 5 s: welcome=Hidden, building=NotSeen; gui pages: 1, shown",
				"X: no dialog; welcome=Hidden, building=Hidden; gui pages: 0, hidden",
				"reset: welcome=NotSeen, building=NotSeen; gui pages: 2, shown; tip on",
				"ShowTutorials off: gui hidden",
				"exited",
			}, result);
		}

		public static string[] FollowTutorialRules(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no GameRoot" };
			game.WaitFrames(3);
			var seen = new List<string>();
			seen.Add(game.OnGameThread(() => "start: " + GuiState(root)));

			DateTime deadline = DateTime.UtcNow.AddSeconds(40);
			while (game.OnGameThread(() => root.ScriptAccess.ElapsedSeconds) <= 5 && DateTime.UtcNow < deadline)
				game.WaitFrames(10);
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => "after 5 s: " + GuiState(root)));

			game.OnGameThread(() => { Find<Button>(root.Gui.TutorialGui).First(b => b.Text == "X").ClickController.InvokeClicked(); return 0; });
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => "X: " + (App.Director.PeekState() is TwoButtonDialog ? "tip dialog; " : "no dialog; ") + GuiState(root)));

			game.OnGameThread(() => { Settings.ResetTutorials(); return 0; });
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => "reset: " + GuiState(root) + (Settings.ShowHideTutorialMessage ? "; tip on" : "; tip off")));

			game.OnGameThread(() => { Settings.ShowTutorials = false; return 0; });
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => "ShowTutorials off: gui " + (root.Gui.TutorialGui.WidgetActive ? "shown" : "hidden")));
			return seen.ToArray();
		}

		/// <summary>
		/// How to Play from the main menu: clicking the "Building" header opens its page; its picture entry lays the image
		/// out on the left and the text (DockMode.Fill) in the room beside it.
		/// </summary>
		[Fact]
		public void HowToPlayOpensThePageWithTextBesideItsImage()
		{
			string[] result = GameRunner.Run("", typeof(DevToolsTutorialsTests), nameof(OpenBuildingPage));

			Assert.Equal(new[] { "open: Parts need crew and power to work.", "text right of image, as high: True", "exited" }, result);
		}

		public static string[] OpenBuildingPage(GameDriver game)
		{
			game.WaitForState<ZennoVik.Menus.MainMenu>();
			game.OnGameThread(() => { GameWidgets.Click(App.Director.PeekState(), "How to Play"); return 0; });
			IAppState dialog = game.WaitForState<TutorialsDialog>();
			game.OnGameThread(() => { Find<TutorialButton>((Widget)((IGuiRoot)dialog).RootWidget).First(b => b.Page.ID == "building").ClickController.InvokeClicked(); return 0; });
			game.WaitFrames(5);
			return game.OnGameThread(() =>
			{
				TutorialPageBox page = Find<TutorialPageBox>((Widget)((IGuiRoot)dialog).RootWidget).Single(p => p.IsActive);
				Label text = Find<Label>(page).Single(l => l.DockMode == DockMode.Fill);
				Image image = Find<Image>(page).Single();
				return new[]
				{
					"open: " + text.Text,
					"text right of image, as high: " + (text.ScreenRect.Left >= image.ScreenRect.Right && text.ScreenRect.Width > 0
						&& text.ScreenRect.Height == image.ScreenRect.Height),
				};
			});
		}

		#endregion

		#region Developer tools

		/// <summary>
		/// The developer tools the game makes (ZennoVikApp.CreateDeveloperTools): Ctrl+` opens the console with its debug
		/// menu bar (the App and Console menus), and a line
		/// run through the shell (DeveloperTools.ExecuteCommand, what the console's Submit calls) sees the game's script
		/// variables: `rules` is the loaded Rules, `assets` the Assets state and the atlas commands are there; a failed
		/// line shows its error in the console's log. A line typed and run with Enter empties the field, the arrows walk
		/// its history; print shows its output there, and build_crew_atlas() writes the crew atlas to the file the rules'
		/// CrewAtlasMaterial reads. The App menu's Profiler opens the profiler window, which keeps updating.
		/// </summary>
		[Fact]
		public void DeveloperShellRunsPythonAgainstTheGamesVariables()
		{
			string[] result = GameRunner.Run("", typeof(DevToolsTutorialsTests), nameof(UseDeveloperShell));

			Assert.Equal(new[]
			{
				"console shown",
				"debug menus: App, Console",
				"> x = rules.Game.PhysicsUpdatesPerSecond * 2",
				"> assert assets is swa.Assets and callable(build_crew_atlas)",
				"> assert x == 0, 'x is %s' % x",
				"x is 120.0",
				"Enter, Up, Up, Down: '' '2+2' '2+2' ''",
				"> print(1+2)",
				"3",
				"> build_crew_atlas()",
				"Data/player_crew_atlas.png written",
				"profiler windows: 1",
				"frames run: 30",
				"exited",
			}, result);
		}

		public static string[] UseDeveloperShell(GameDriver game)
		{
			if (game.WaitForState<ZennoVik.Menus.MainMenu>() == null)
				return new[] { "no main menu" };
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			game.OnGameThread(() => { input.Press(Key.ViControl, Key.ViTildeBacktick); return 0; });
			game.WaitFrames(3);
			var seen = new List<string>();
			seen.Add(game.OnGameThread(() => App.Dev != null && App.Dev.IsShowing ? "console shown" : "console hidden"));
			seen.Add(game.OnGameThread(() => "debug menus: " + string.Join(", ", Find<MenuCategory>(App.Dev.RootWidget).Select(m => m.Text).OrderBy(t => t))));
			int start = game.OnGameThread(() => Logger.History.Count);
			game.OnGameThread(() =>
			{
				App.Dev.ExecuteCommand("x = rules.Game.PhysicsUpdatesPerSecond * 2");
				App.Dev.ExecuteCommand("assert assets is swa.Assets and callable(build_crew_atlas)");
				App.Dev.ExecuteCommand("assert x == 0, 'x is %s' % x");
				return 0;
			});
			// What the console shows: the log entries (input lines, then errors) after the time stamp.
			seen.AddRange(game.OnGameThread(() => Logger.History.Skip(start).Select(e => e.Text.Substring(e.Text.IndexOf("|  ") + 3).Trim()).ToArray()));

			// A line typed in the console's field and run with Enter empties the field; Up, Up, Down walk its history.
			TextEditField line = game.OnGameThread(() => Find<TextEditField>(App.Dev.RootWidget).First());
			game.OnGameThread(() => { ((Halfling.Input.Null.NullInputManager)App.Input).TypeChars("2+2"); return 0; });
			game.WaitFrames(3);
			var lines = new List<string>();
			foreach (Key key in new[] { Key.ViEnter, Key.ViUpArrow, Key.ViUpArrow, Key.ViDownArrow })
			{
				game.OnGameThread(() => { input.Press(key); return 0; });
				game.WaitFrames(3);
				lines.Add("'" + game.OnGameThread(() => line.Text) + "'");
			}
			seen.Add("Enter, Up, Up, Down: " + string.Join(" ", lines));

			DateTime written = File.GetLastWriteTimeUtc("Data/player_crew_atlas.png");
			start = game.OnGameThread(() => Logger.History.Count);
			foreach (string command in new[] { "print(1+2)", "build_crew_atlas()" })
			{
				game.OnGameThread(() => { ((Halfling.Input.Null.NullInputManager)App.Input).TypeChars(command); return 0; });
				game.WaitFrames(3);
				game.OnGameThread(() => { input.Press(Key.ViEnter); return 0; });
				game.WaitFrames(3);
			}
			seen.AddRange(game.OnGameThread(() => Logger.History.Skip(start).Select(e => e.Text.Substring(e.Text.IndexOf("|  ") + 3).Trim()).ToArray()));
			seen.Add("Data/player_crew_atlas.png " + (File.GetLastWriteTimeUtc("Data/player_crew_atlas.png") > written ? "written" : "not written"));

			// The App menu's Profiler: its window keeps updating although every frame it reads lasts no time.
			game.OnGameThread(() => { Find<MenuCategory>(App.Dev.RootWidget).First(m => m.Text == "App").ClickController.InvokeClicked(); return 0; });
			game.WaitFrames(2);
			game.OnGameThread(() => { GameWidgets.Find<MenuItem>(App.Dev.RootWidget).First(m => m.Text == "Profiler").ClickController.InvokeClicked(); return 0; });
			game.WaitFrames(2);
			int frame = game.OnGameThread(() => App.Director.FrameCount);
			seen.Add(game.OnGameThread(() => "profiler windows: " + Find<ProfilerWindow>(App.Dev.RootWidget).Count()));
			game.WaitFrames(30);
			seen.Add("frames run: " + Math.Min(30, game.OnGameThread(() => App.Director.FrameCount) - frame));
			return seen.ToArray();
		}

		#endregion

		#region Hotkeys

		/// <summary>
		/// F11 (Inputs.TakeScreenshot) writes a PNG of the screen to the Screenshots folder and says so in a dialog;
		/// Alt+Enter (Inputs.ToggleFullscreen) switches the window to full screen and back, or to a borderless window and
		/// back once the settings dialog has set Borderless Window.
		/// </summary>
		[Fact]
		public void ScreenshotAndFullscreenHotkeys()
		{
			string[] result = GameRunner.Run("", typeof(DevToolsTutorialsTests), nameof(PressHotkeys));

			Assert.Equal(new[] { "1 png", "dialog: Screenshot saved to", "FullScreen", "back", "borderless", "back", "borderless", "exited" }, result);
		}

		public static string[] PressHotkeys(GameDriver game)
		{
			if (game.WaitForState<ZennoVik.Menus.MainMenu>() == null)
				return new[] { "no main menu" };
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			var seen = new List<string>();
			game.OnGameThread(() => { input.Press(Key.ViF11); return 0; });
			game.WaitFrames(4);
			seen.Add(game.OnGameThread(() =>
			{
				string folder = (string)Paths.ScreenshotsFolder;
				return (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png").Length : 0) + " png";
			}));
			seen.Add(game.OnGameThread(() => App.Director.PeekState() is OneButtonDialog dialog ? "dialog: " + string.Join(" ", dialog.MessageLabel.Text.Split(' ').Take(3)) : "no dialog"));

			var before = game.OnGameThread(() => App.Window.WindowMode);
			game.OnGameThread(() => { input.Press(Key.ViAlt, Key.ViEnter); return 0; });
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => App.Window.WindowMode.ToString()));
			game.OnGameThread(() => { input.Press(Key.ViAlt, Key.ViEnter); return 0; });
			game.WaitFrames(3);
			seen.Add(game.OnGameThread(() => App.Window.WindowMode == before ? "back" : "still " + App.Window.WindowMode));

			// Borderless Window picked in the settings dialog: the hotkey toggles between it and a window.
			game.OnGameThread(() => { GameWidgets.Click(App.Director.PeekState(), "Okay"); GameWidgets.Click(App.Director.PeekState(), "Settings"); return 0; });
			var settings = game.WaitForState<ZennoVik.Menus.SettingsDialog>();
			game.WaitFrames(2);
			game.OnGameThread(() => { GameWidgets.Click(settings, "Resizable Window"); return 0; });
			game.WaitFrames(2);
			game.OnGameThread(() => { GameWidgets.Click(settings, "Borderless Window"); GameWidgets.Click(settings, "Okay"); return 0; });
			for (int i = 0; i < 3; i++)
			{
				if (i > 0)
					game.OnGameThread(() => { input.Press(Key.ViAlt, Key.ViEnter); return 0; });
				game.WaitFrames(3);
				seen.Add(game.OnGameThread(() => App.Window.WindowMode == Halfling.Windows.WindowMode.BorderlessWindow ? "borderless"
					: App.Window.WindowMode == before ? "back" : App.Window.WindowMode.ToString()));
			}
			return seen.ToArray();
		}

		/// <summary>
		/// The ship card's Screenshot of a ship's "Blueprints" (BlueprintRenderer.SaveFullSizeScreenShotAs) on a ship whose
		/// blueprints are cleared writes nothing and throws nothing (the async menu handler would take the game down).
		/// </summary>
		[Fact]
		public void BlueprintScreenshotOfAShipWithNoBlueprints()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(DevToolsTutorialsTests), nameof(ShootNoBlueprints));

			Assert.Equal(new[] { "no blueprints: no file", "exited" }, result);
		}

		public static string[] ShootNoBlueprints(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			return game.OnGameThread(() =>
			{
				Ship ship = Ship.Load(ShipRules.Player, (string)(Halfling.IO.Path)ZennoVikApp.Rules.Menus.LogoShip, 0, false, false, true);
				root.Ships.Add(ship);
				using (ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
				{
					sui.ClearBlueprints(ship);
					sui.Apply();
				}
				string file = Path.Combine(Path.GetTempPath(), "zennovik-no-blueprints-" + Guid.NewGuid().ToString("N") + ".png");
				try
				{
					ship.BlueprintRenderer.SaveFullSizeScreenShotAs(file);
				}
				catch (Exception ex)
				{
					return new[] { "no blueprints: " + ex.GetType().Name };
				}
				return new[] { "no blueprints: " + (File.Exists(file) ? "file" : "no file") };
			});
		}

		#endregion

		#region Helpers

		private static string GuiState(GameRoot root)
		{
			return PageStates(root, "welcome", "building") + "; gui pages: " + Find<ToggledTutorialPage>(root.Gui.TutorialGui).Count()
				+ (root.Gui.TutorialGui.WidgetActive ? ", shown" : ", hidden");
		}

		private static string PageStates(GameRoot root, params string[] ids)
		{
			return string.Join(", ", root.Rules.Tutorials.TutorialPages.Where(p => ids.Contains(p.ID)).Select(p => p.ID + "=" + p.State));
		}

		/// <summary>The widget and all widgets under it (through every children component) of type T.</summary>
		private static IEnumerable<T> Find<T>(Widget widget) where T : Widget
		{
			if (widget is T found)
				yield return found;
			foreach (object component in widget.Components)
			{
				if (component is IEnumerable children && !(component is Widget))
				{
					foreach (object child in children)
					{
						if (child is Widget childWidget)
						{
							foreach (T inner in Find<T>(childWidget))
								yield return inner;
						}
					}
				}
			}
		}

		#endregion
	}
}
#endif
