// Tests of saving and loading: ship designs (*.ship.png, ObjectText hidden in the pixels) and saved games (*.savedgame).
#if ZENNOVIK_GAME
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Xunit;
using ZennoVik.Game;
using ZennoVik.Game.Gui;
using ZennoVik.Menus;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;

using static ZennoVik.Tests.GameWidgets;

namespace ZennoVik.Tests
{
	public class SaveLoadTests
	{
		/// <summary>
		/// The build toolbox's "Save Blueprints" (named in the ship dialog) saves the selected ship's design (saved again
		/// under that name, it asks first, even with Enter still held from the ship dialog); after its
		/// blueprints are cleared, "Load Blueprints" (the design picked from the saved ships) brings the same parts back.
		/// </summary>
		[Fact]
		public void BuildToolboxSavesAndLoadsTheSelectedShipsBlueprints()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(SaveLoadTests), nameof(ToolboxSaveAndLoad));

			Assert.Equal(new[] { "Save Blueprints", "Toolbox Ship.ship.png", "Overwrite existing ship?", "cleared", "Load Blueprints", "same parts", "same doors", "exited" }, result);
		}

		public static string[] ToolboxSaveAndLoad(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			string file = (string)(Paths.SavedShipsFolder / "Toolbox Ship.ship.png");
			var seen = new List<string>();
			Ship ship = game.OnGameThread(() =>
			{
				Ship s = Ship.Load(ShipRules.Player, (string)(Halfling.IO.Path)ZennoVikApp.Rules.Menus.LogoShip, 0, false, false, true);
				s.BlueprintDoors.AddBlueprintDoor(s.BlueprintDoors.GetAllValidDoorLocations().First(), true, false);
				root.Ships.Add(s);
				root.PlayerInput.SelectSingleShip(s, false);
				return s;
			});
			PartSaveData[] parts = game.OnGameThread(() => ship.BlueprintParts.GetSaveData());
			DoorSaveData[] doors = game.OnGameThread(() => ship.BlueprintDoors.GetSaveData());
			game.WaitFrames(2);

			game.OnGameThread(() => { Click(root.Gui, "Save Blueprints"); return 0; });
			ShipDialog save = game.WaitForState<ShipDialog>();
			game.OnGameThread(() =>
			{
				Find<TextEditField>(save).Single().Text = "Toolbox Ship";
				Click(save, "Save Ship");
				return 0;
			});
			game.WaitForState<GameRoot>();
			seen.Add("Save Blueprints");
			seen.Add(File.Exists(file) ? Path.GetFileName(file) : "not saved");

			// saved again under that name with Enter held down: the overwrite question waits for its own answer
			game.OnGameThread(() => { Click(root.Gui, "Save Blueprints"); return 0; });
			ShipDialog again = game.WaitForState<ShipDialog>();
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			game.OnGameThread(() => { Find<TextEditField>(again).Single().Text = "Toolbox Ship"; input.Hold(4, Key.ViEnter); return 0; });
			game.WaitFrames(6);
			seen.Add(game.OnGameThread(() => App.Director.PeekState() is TwoButtonDialog question ? question.MessageLabel.Text : "no question"));
			// Escape cancels the question, then the ship dialog
			game.OnGameThread(() => { input.Press(Key.ViEscape); return 0; });
			game.WaitFrames(3);
			game.OnGameThread(() => { input.Press(Key.ViEscape); return 0; });
			game.WaitForState<GameRoot>();

			seen.Add(game.OnGameThread(() =>
			{
				ship.BlueprintDoors.Clear(true);
				ship.BlueprintParts.Clear();
				return ship.BlueprintParts.Count == 0 ? "cleared" : "not cleared";
			}));
			System.Threading.Thread.Sleep(2 * SavedShipLibrary.RESCAN_INTERVAL_MILLISECONDS);
			game.WaitFrames(2);

			game.OnGameThread(() => { Click(root.Gui, "Load Blueprints"); return 0; });
			ShipDialog load = game.WaitForState<ShipDialog>();
			game.OnGameThread(() =>
			{
				Find<ImageListItem>(load).Single(i => i.Text == "Toolbox Ship").ClickController.InvokeClicked();
				Click(load, "Load Ship");
				return 0;
			});
			game.WaitForState<GameRoot>();
			game.WaitFrames(2);
			seen.Add("Load Blueprints");
			seen.Add(game.OnGameThread(() => SameItems(parts, ship.BlueprintParts.GetSaveData())) ? "same parts" : "parts differ");
			seen.Add(game.OnGameThread(() => SameItems(doors, ship.BlueprintDoors.GetSaveData())) ? "same doors" : "doors differ");
			return seen.ToArray();
		}

		/// <summary>
		/// Saves a creative-mode game holding the logo ship with the game's own save code, loads it back with
		/// GameRoot.TryLoad, then starts the game again with InitState = LoadTestGame from that file as Test.savedgame.
		/// </summary>
		[Fact]
		public void SavedGameLoadsBackWithItsShips()
		{
			string saved = Path.Combine(Path.GetTempPath(), "zennovik-saved-" + Guid.NewGuid().ToString("N") + ".savedgame");
			Environment.SetEnvironmentVariable(SavedGameVariable, saved);
			try
			{
				string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(SaveLoadTests), nameof(SaveAndLoadGame));
				Assert.Equal(new[] { "saved", "loaded CreativeModeManager", "ships 1", "same parts", "same doors", "crew 2 -> 2", "exited" }, result);

				string[] test = GameRunner.Run("InitState = LoadTestGame", typeof(SaveLoadTests), nameof(StartFromTestGame),
					new Dictionary<string, string> { { "ZennoVik/Saved Games/Test.savedgame", saved } });
				Assert.Equal(new[] { "ships 1", "exited" }, test);
			}
			finally
			{
				Environment.SetEnvironmentVariable(SavedGameVariable, null);
				File.Delete(saved);
			}
		}

		private const string SavedGameVariable = "ZENNOVIK_TEST_SAVED_GAME";

		public static string[] SaveAndLoadGame(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			string file = Environment.GetEnvironmentVariable(SavedGameVariable);
			return game.OnGameThread(() =>
			{
				Ship ship = Ship.Load(ShipRules.Player, (string)(Halfling.IO.Path)ZennoVikApp.Rules.Menus.LogoShip, 0, false, false, true);
				ship.BlueprintDoors.AddBlueprintDoor(ship.BlueprintDoors.GetAllValidDoorLocations().First(), true, true);
				root.Ships.Add(ship);
				root.SaveAs(file);
				GameRoot loaded = GameRoot.TryLoad(file, false);
				if (loaded == null)
					return new[] { "saved", "not loaded" };
				Ship back = loaded.Ships.Single();
				return new[]
				{
					File.Exists(file) ? "saved" : "not saved",
					"loaded " + loaded.Mode.GetType().Name,
					"ships " + loaded.Ships.Count,
					SameItems(ship.Parts.Select(p => p.Rules.IDString + p.Location).ToArray(), back.Parts.Select(p => p.Rules.IDString + p.Location).ToArray()) ? "same parts" : "parts differ",
					SameItems(ship.Doors.Select(d => d.Location).ToArray(), back.Doors.Select(d => d.Location).ToArray()) ? "same doors" : "doors differ",
					"crew " + ship.Crew.Count + " -> " + back.Crew.Count,
				};
			});
		}

		public static string[] StartFromTestGame(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			return new[] { root == null ? "no game" : "ships " + game.OnGameThread(() => root.Ships.Count) };
		}

		/// <summary>
		/// A standard (bounty mode) game saves its bounties with their target ships written once: the loaded bounty still
		/// counts the loaded pirate ship as its target.
		/// </summary>
		[Fact]
		public void BountyGameLoadsBackWithItsBountyTarget()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(SaveLoadTests), nameof(SaveAndLoadBountyGame));

			Assert.Equal(new[] { "BountyModeManager", "ships 2 -> 2", "same money", "bounty target 1 -> 1", "exited" }, result);
		}

		public static string[] SaveAndLoadBountyGame(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			game.WaitFrames(10);
			return game.OnGameThread(() =>
			{
				string file = (string)(Paths.SavedGamesFolder / "Bounty.savedgame");
				root.SaveAs(file);
				GameRoot loaded = GameRoot.Load(file);
				return new[]
				{
					loaded.Mode.GetType().Name,
					"ships " + root.Ships.Count + " -> " + loaded.Ships.Count,
					loaded.PlayerState.Money == root.PlayerState.Money ? "same money" : "money differs",
					"bounty target " + root.Ships.Count(s => !s.IsLocalPlayerShip && root.Mode.IsShipSignificant(s))
						+ " -> " + loaded.Ships.Count(s => !s.IsLocalPlayerShip && loaded.Mode.IsShipSignificant(s)),
				};
			});
		}

		/// <summary>
		/// Quick-save (the F5 key's GameRoot.QuickSave) and auto-save (after Settings.AutoSaveInterval of unpaused play)
		/// write saved games; quick-load (F9) replaces the game with the last one saved.
		/// </summary>
		[Fact]
		public void QuickSaveAndAutoSaveWriteSavedGames()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode\n" + OneSecondAutoSave, typeof(SaveLoadTests), nameof(QuickAndAutoSave));

			Assert.Equal(new[] { "quick-saved", "auto-saved", "quick-loaded", "exited" }, result);
		}

		// The settings file's preferences: an auto-save interval of one second (the settings dialog keeps it to a minute or more).
		private const string OneSecondAutoSave = "Preferences = [ { Key = AutoSaveInterval  Value { Type = \"Halfling.Timing.Time, HalflingCore\"  Value = 1 } } ]";

		public static string[] QuickAndAutoSave(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			string folder = (string)Paths.SavedGamesFolder;
			game.OnGameThread(() => { root.QuickSave(); return 0; });
			bool quick = false, auto = false;
			for (int i = 0; i < 100 && !(quick && auto); i++)
			{
				game.WaitFrames(5);
				string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.savedgame").Select(Path.GetFileName).ToArray() : new string[0];
				quick = files.Any(f => f.StartsWith("Quick-Save "));
				auto = files.Any(f => f.StartsWith("Auto-Save "));
			}
			game.OnGameThread(() => root.QuickLoad());
			GameRoot loaded = null;
			for (int i = 0; i < 100 && loaded == null; i++)
			{
				game.WaitFrames(2);
				loaded = game.OnGameThread(() => Halfling.App.Director.PeekState() as GameRoot);
				if (loaded == root)
					loaded = null;
			}
			return new[] { quick ? "quick-saved" : "no quick-save", auto ? "auto-saved" : "no auto-save", loaded != null ? "quick-loaded" : "not quick-loaded" };
		}

		/// <summary>
		/// The game menu's "Save Game" (a name typed in the save dialog) writes the saved game; its "Load Game" (confirmed,
		/// then the game picked in the load dialog) replaces the game with the loaded one.
		/// </summary>
		[Fact]
		public void GameMenuSavesAndLoadsThroughTheDialog()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(SaveLoadTests), nameof(MenuSaveAndLoad));

			Assert.Equal(new[] { "Save Game", "Menu Save.savedgame", "Load Game", "loaded a new game", "exited" }, result);
		}

		public static string[] MenuSaveAndLoad(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			string file = (string)(Paths.SavedGamesFolder / "Menu Save.savedgame");
			var seen = new List<string>();
			game.OnGameThread(() => Halfling.App.Director.PushState(new GameMenu(root)));
			game.WaitForState<GameMenu>();
			game.OnGameThread(() => { Click(Halfling.App.Director.PeekState(), "Save Game"); return 0; });
			LoadSaveGameDialog save = game.WaitForState<LoadSaveGameDialog>();
			seen.Add(game.OnGameThread(() =>
			{
				Find<TextEditField>(save).Single().Text = "Menu Save";
				Click(save, "Save Game");
				return Find<WindowBox>(save).Single().TitleText;
			}));
			game.WaitForState<GameMenu>();
			seen.Add(File.Exists(file) ? Path.GetFileName(file) : "not saved");

			game.OnGameThread(() => { Click(Halfling.App.Director.PeekState(), "Load Game"); return 0; });
			TwoButtonDialog confirm = game.WaitForState<TwoButtonDialog>();
			game.OnGameThread(() => { confirm.Option1Button.ClickController.InvokeClicked(); return 0; });
			LoadSaveGameDialog load = game.WaitForState<LoadSaveGameDialog>();
			seen.Add(game.OnGameThread(() =>
			{
				Find<ListItem>(load).Single(i => i.Text == "Menu Save").ClickController.InvokeClicked();
				Click(load, "Load Game");
				return Find<WindowBox>(load).Single().TitleText;
			}));
			GameRoot loaded = game.WaitForState<GameRoot>();
			seen.Add(loaded != null && loaded != root ? "loaded a new game" : "same game");
			return seen.ToArray();
		}

		private static bool SameItems<T>(T[] before, T[] after)
		{
			return before.Length > 0 && before.Length == after.Length && before.All(after.Contains);
		}
	}

	/// <summary>The rules that saving and loading rest on: save versions, blocked saving, the auto-save interval, and
	/// pictures that hold no design.</summary>
	public class SaveLoadRuleTests
	{
		[Fact]
		public void SavedGamesAreUpgradedOrRefused()
		{
			string[] result = GameRunner.Run("", typeof(SaveLoadRuleTests), nameof(UpgradeAndRefuse));

			Assert.Equal(new[]
			{
				"version 6", "ClockTime, Ships at the top", "GameRoot emptied",
				"refused: That saved game is incompatible with this version of ZennoVik. Sorry!", "TryLoad: null",
				"dialog: Error loading game: (the reason)",
				"exited",
			}, result);
		}

		public static string[] UpgradeAndRefuse(GameDriver game)
		{
			game.WaitForState<MainMenu>();
			string[] seen = game.OnGameThread(() =>
			{
				// Version 4 kept the game's fields in a GameRoot group; version 5 moved them to the top.
				Halfling.ObjectText.OTFile old = Halfling.ObjectText.OTFile.FromText("Version = 4\nGameRoot { ClockTime = 2 Ships = [] }");
				SavedGameUpgrader.Upgrade(old);

				string newer = (string)(Paths.SavedGamesFolder / "Newer.savedgame");
				Directory.CreateDirectory(Path.GetDirectoryName(newer));
				WriteSavedGame(newer, "Version = 7\nClockTime = 0");
				string refused;
				try
				{
					GameRoot.Load(newer);
					refused = "loaded";
				}
				catch (IncompatibleSavedGameVersionException ex)
				{
					refused = "refused: " + ex.Message;
				}
				return new[]
				{
					"version " + Halfling.App.ObjectTextSerializer.Read<int>(old, "Version"),
					old.Contains("ClockTime") && old.Contains("Ships") ? "ClockTime, Ships at the top" : "not moved",
					old.Contains("GameRoot") && ((Halfling.ObjectText.OTGroupNode)old["GameRoot"]).Count > 0 ? "GameRoot kept its fields" : "GameRoot emptied",
					refused,
					"TryLoad: " + (GameRoot.TryLoad(newer, false) == null ? "null" : "a game"),
				};
			});

			// A file that is no saved game at all: the player is told why it did not load.
			string broken = (string)(Paths.SavedGamesFolder / "Broken.savedgame");
			File.WriteAllText(broken, "Version = 6");
			game.OnGameThread(() => GameRoot.TryLoad(broken, true));
			OneButtonDialog dialog = game.WaitForState<OneButtonDialog>();
			string message = game.OnGameThread(() => dialog.MessageLabel.Text);
			return seen.Concat(new[] { message.StartsWith("Error loading game: ") && message.Length > 20 ? "dialog: Error loading game: (the reason)" : "dialog: " + message }).ToArray();
		}

		[Fact]
		public void SavingFollowsTheBlockAndTheAutoSaveMinimum()
		{
			string[] result = GameRunner.Run("InitState = NewGameCreativeMode", typeof(SaveLoadRuleTests), nameof(BlockAndMinimum));

			Assert.Equal(new[] { "blocked: Game saving is currently blocked.", "no file", "saved after unblock", "too many unblocks refused", "interval 60 s", "exited" }, result);
		}

		public static string[] BlockAndMinimum(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			return game.OnGameThread(() =>
			{
				string file = (string)(Paths.SavedGamesFolder / "Blocked.savedgame");
				string blocked;
				using (root.BlockGameSaving())
				{
					try
					{
						root.SaveAs(file);
						blocked = "saved while blocked";
					}
					catch (InvalidOperationException ex)
					{
						blocked = "blocked: " + ex.Message;
					}
				}
				bool fileAfterBlock = File.Exists(file);
				root.SaveAs(file);
				bool tooMany = false;
				try
				{
					root.UnblockGameSaving();
				}
				catch (InvalidOperationException)
				{
					tooMany = true;
				}

				Settings.AutoSaveInterval = Halfling.Timing.Time.FromSeconds(5);
				return new[]
				{
					blocked,
					fileAfterBlock ? "file written" : "no file",
					File.Exists(file) ? "saved after unblock" : "not saved",
					tooMany ? "too many unblocks refused" : "unblocked below zero",
					"interval " + (float)Settings.AutoSaveInterval + " s",
				};
			});
		}

		[Fact]
		public void APictureWithoutADesignIsNotAShip()
		{
			string[] result = GameRunner.Run("", typeof(SaveLoadRuleTests), nameof(PlainPicture));

			Assert.Equal(new[] { "InvalidDataException", "not listed", "exited" }, result);
		}

		public static string[] PlainPicture(GameDriver game)
		{
			game.WaitForState<MainMenu>();
			string file = (string)(Paths.SavedShipsFolder / "Plain.ship.png");
			using (var bmp = new System.Drawing.Bitmap(64, 64))
			{
				using (var g = System.Drawing.Graphics.FromImage(bmp))
					g.Clear(System.Drawing.Color.White);
				bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
			}
			string error = game.OnGameThread(() =>
			{
				try
				{
					Ship.Load(ShipRules.Player, file, 0, true, false, false);
					return "loaded";
				}
				catch (Exception ex)
				{
					return ex.GetType().Name;
				}
			});
			System.Threading.Thread.Sleep(2 * SavedShipLibrary.RESCAN_INTERVAL_MILLISECONDS);
			game.WaitFrames(2);
			bool listed = game.OnGameThread(() => ZennoVikApp.SavedShipLibrary.Any(s => s.Filename == file));
			return new[] { error, listed ? "listed" : "not listed" };
		}

		private static void WriteSavedGame(string file, string text)
		{
			using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
			using (var gzip = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress))
			using (var writer = new StreamWriter(gzip))
				writer.Write(text);
		}
	}
}
#endif
