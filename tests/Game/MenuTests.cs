// The main menu's entries and the jobs behind them, run in the headless game through GameRunner.
#if ZENNOVIK_GAME
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Input;
using Xunit;
using ZennoVik.Menus;

using static ZennoVik.Tests.GameWidgets;

namespace ZennoVik.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// Clicks each main-menu button in turn: each pushes its dialog on the Director, which then closes through its
		/// own close or cancel button back to the main menu; Exit ends the game.
		/// </summary>
		[Fact]
		public void EachMainMenuEntryOpensItsDialogAndClosesBackToTheMainMenu()
		{
			string[] result = GameRunner.Run("", typeof(MenuTests), nameof(OpenEachEntry));

			Assert.Equal(new[]
			{
				"New Game: NewGameDialog, closed to MainMenu",
				"Load Game: LoadSaveGameDialog, closed to MainMenu",
				"How to Play: TutorialsDialog, closed to MainMenu",
				"Settings: SettingsDialog, closed to MainMenu",
				"Credits: CreditsMenu, closed to MainMenu",
				"Report a Bug: BugReportDialog, closed to MainMenu",
				"credits show: Design and programming | The ZennoVik team",
				"Exit: exiting",
				"exited",
			}, result);
		}

		public static string[] OpenEachEntry(GameDriver game)
		{
			var seen = new List<string>();
			game.WaitForState<MainMenu>();
			game.WaitFrames(2);
			seen.Add(OpenAndClose(game, "New Game", state => FindButton(state, "Cancel")));
			seen.Add(OpenAndClose(game, "Load Game", WindowCloseButton));
			seen.Add(OpenAndClose(game, "How to Play", WindowCloseButton));
			seen.Add(OpenAndClose(game, "Settings", state => FindButton(state, "Cancel")));
			string credits = null;
			seen.Add(OpenAndClose(game, "Credits", state =>
			{
				credits = string.Join(" | ", Find<Label>(state).Select(l => l.Text).Where(t => t.Contains("ZennoVik team") || t.Contains("Design")));
				return FindButton(state, "X");
			}));
			seen.Add(OpenAndClose(game, "Report a Bug", WindowCloseButton));
			seen.Add("credits show: " + credits);
			seen.Add("Exit: " + game.OnGameThread(() =>
			{
				Click(App.Director.PeekState(), "Exit");
				return App.Director.IsExiting ? "exiting" : "still running";
			}));
			return seen.ToArray();
		}

		/// <summary>
		/// The version check asks the URL set in settings.txt for the newest version and shows a dialog when it differs;
		/// the bug report dialog posts the player's text to the report URL and shows the answer.
		/// </summary>
		[Fact]
		public void VersionCheckAndBugReportReachTheirUrlsFromSettings()
		{
			int port = FreePort();
			var requests = new List<string>();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				Task.Run(() => Serve(listener, requests));
				string settings = "VersionCheckUrl = \"http://127.0.0.1:" + port + "/version.txt\"\n" +
					"ErrorReportUrl = \"http://127.0.0.1:" + port + "/error_report.php\"\n";

				string[] result = GameRunner.Run(settings, typeof(MenuTests), nameof(ReportABug));

				listener.Stop();
				Assert.Equal(new[]
				{
					"new version: A new version of ZennoVik is available: 99.0 (you have " + Versions.GameVersion + ").",
					"report answer: Thanks for the report.",
					"MainMenu",
					"exited",
				}, result);
				lock (requests)
				{
					Assert.Equal("GET /version.txt", requests[0]);
					Assert.StartsWith("POST /error_report.php ERROR TYPE: USER SUBMITTED BUG", requests[1]);
					Assert.Contains("The hull fell off.", requests[1]);
					Assert.Contains("REPLY TO: me@example.org", requests[1]);
				}
			}
		}

		public static string[] ReportABug(GameDriver game)
		{
			var seen = new List<string>();
			var versionDialog = game.WaitForState<Halfling.Gui.Dialogs.OneButtonDialog>();
			seen.Add("new version: " + (versionDialog == null ? "no dialog" : game.OnGameThread(() => versionDialog.MessageLabel.Text)));
			Do(game, () => versionDialog.Button.ClickController.InvokeClicked());
			game.WaitForState<MainMenu>();

			Do(game, () => Click(App.Director.PeekState(), "Report a Bug"));
			BugReportDialog report = game.WaitForState<BugReportDialog>();
			Do(game, () =>
			{
				// the report text fills the window; the email field is docked at its bottom
				TextEditField[] fields = Find<TextEditField>(report).ToArray();
				fields.Single(f => f.DockMode != DockMode.Bottom).Text = "The hull fell off.";
				fields.Single(f => f.DockMode == DockMode.Bottom).Text = "me@example.org";
				Click(report, "Submit Bug Report");
			});
			var answer = game.WaitForState<Halfling.Gui.Dialogs.OneButtonDialog>();
			seen.Add("report answer: " + (answer == null ? "no dialog" : game.OnGameThread(() => answer.MessageLabel.Text)));
			Do(game, () => answer.Button.ClickController.InvokeClicked());
			game.WaitFrames(2);
			seen.Add(game.OnGameThread(() => App.Director.PeekState().GetType().Name));
			return seen.ToArray();
		}

		/// <summary>
		/// The bug report's text field, focused when the dialog opens: a character typed and erased with Backspace leaves
		/// the field empty and usable, and typing goes on.
		/// </summary>
		[Fact]
		public void TextFieldTypedErasedAndTypedAgain()
		{
			string[] result = GameRunner.Run("", typeof(MenuTests), nameof(TypeEraseType));

			Assert.Equal(new[] { "a", "", "b", "exited" }, result);
		}

		public static string[] TypeEraseType(GameDriver game)
		{
			game.WaitForState<MainMenu>();
			Do(game, () => Click(App.Director.PeekState(), "Report a Bug"));
			BugReportDialog report = game.WaitForState<BugReportDialog>();
			TextEditField field = game.OnGameThread(() => Find<TextEditField>(report).Single(f => f.DockMode != DockMode.Bottom));
			var seen = new List<string>();
			foreach (string typed in new[] { "a", "\b", "b" })
			{
				Do(game, () => ((Halfling.Input.Null.NullInputManager)App.Input).TypeChars(typed));
				game.WaitFrames(3);
				seen.Add(game.OnGameThread(() => field.Text));
			}
			return seen.ToArray();
		}

		/// <summary>
		/// A setting changed in the Settings dialog and confirmed with Okay is applied at once and written to
		/// settings.txt when the game ends.
		/// </summary>
		[Fact]
		public void SettingChangedInTheDialogIsAppliedAndSaved()
		{
			string[] result = GameRunner.Run("", typeof(MenuTests), nameof(ChangeHighDpiMode));

			Assert.Equal(new[] { "UI scale 1", "UI scale 2", "MainMenu", "exited" }, result.Skip(1).ToArray());
			string settingsText = File.ReadAllText(result[0]);
			Assert.Matches(@"Key = HighDpiMode\s*Value\s*\{\s*Type = ""System.Boolean, mscorlib""\s*Value = true", settingsText);
		}

		public static string[] ChangeHighDpiMode(GameDriver game)
		{
			var seen = new List<string>();
			game.WaitForState<MainMenu>();
			seen.Add((string)Paths.SettingsFile);
			seen.Add("UI scale " + game.OnGameThread(() => GuiRoot.GlobalUIScale));
			Do(game, () => Click(App.Director.PeekState(), "Settings"));
			SettingsDialog dialog = game.WaitForState<SettingsDialog>();
			game.WaitFrames(2);
			Do(game, () =>
			{
				Click(dialog, "High D.P.I. Mode");
				Click(dialog, "Okay");
			});
			game.WaitFrames(2);
			seen.Add("UI scale " + game.OnGameThread(() => GuiRoot.GlobalUIScale));
			seen.Add(game.OnGameThread(() => App.Director.PeekState().GetType().Name));
			return seen.ToArray();
		}

		/// <summary>
		/// The Settings dialog's master volume slider, pressed with the mouse in its middle (its row gives it 65% of the
		/// width), pages down from 1 and plays the volume tone; Okay keeps the new volume.
		/// </summary>
		[Fact]
		public void VolumeSliderMovedIsKeptByOkay()
		{
			string[] result = GameRunner.Run("", typeof(MenuTests), nameof(MoveVolumeSlider));

			Assert.Equal(new[] { "MasterVolume 0.9", "MainMenu", "exited" }, result);
		}

		public static string[] MoveVolumeSlider(GameDriver game)
		{
			game.WaitForState<MainMenu>();
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			Do(game, () => Click(App.Director.PeekState(), "Settings"));
			SettingsDialog dialog = game.WaitForState<SettingsDialog>();
			Do(game, () => Find<ListItem>(dialog).First(t => t.Text == "Audio").ClickController.InvokeClicked());
			game.WaitFrames(3);
			Do(game, () => input.Click(Pixel(Find<ScrollBar>(dialog).First(b => b.ToolTips?.Text?.Contains("all game sounds") == true)), InputButtonID.MouseLeft));
			game.WaitFrames(4);
			Do(game, () => Click(dialog, "Okay"));
			game.WaitFrames(2);
			return new[]
			{
				"MasterVolume " + game.OnGameThread(() => Settings.MasterVolume),
				game.OnGameThread(() => App.Director.PeekState().GetType().Name),
			};
		}

		#region Helpers

		/// <summary>
		/// Clicks a main-menu entry, lets the dialog it opens run a few frames, then clicks the dialog's close button.
		/// The clicks go through each button's click controller (what a mouse release over it raises), not the mouse:
		/// the engine's Widget keeps an anchored widget's rect relative to its parent's corner, where the game gives it
		/// as offsets from the anchors, so the main menu's buttons lie off screen (centred on the window's corner).
		/// </summary>
		private static string OpenAndClose(GameDriver game, string entry, Func<IAppState, Button> closeButton)
		{
			string opened = game.OnGameThread(() =>
			{
				FindButton(App.Director.PeekState(), entry).ClickController.InvokeClicked();
				return App.Director.PeekState().GetType().Name;
			});
			game.WaitFrames(3);
			string back = game.OnGameThread(() =>
			{
				closeButton(App.Director.PeekState()).ClickController.InvokeClicked();
				return App.Director.PeekState().GetType().Name;
			});
			game.WaitFrames(2);
			return entry + ": " + opened + ", closed to " + back;
		}

		private static void Do(GameDriver game, Action action)
		{
			game.OnGameThread(() =>
			{
				action();
				return 0;
			});
		}

		private static Button WindowCloseButton(IAppState state)
		{
			return Find<WindowBox>(state).First().CloseButton;
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private static void Serve(HttpListener listener, List<string> requests)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (HttpListenerException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				string body;
				using (var reader = new StreamReader(context.Request.InputStream))
					body = reader.ReadToEnd();
				lock (requests)
					requests.Add((context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body).Trim());
				byte[] answer = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/version.txt" ? "99.0\n" : "Thanks for the report.");
				// no kept-alive connection stays behind in the game's application domain, which the runner unloads
				context.Response.KeepAlive = false;
				context.Response.ContentLength64 = answer.Length;
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}

		#endregion
	}
}
#endif
