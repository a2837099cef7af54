// Tests of the game (005_ZennoVik, assembly ZennoVik). They compile when the test project defines ZENNOVIK_GAME and
// references build/ZennoVik/ZennoVik.csproj, which it should do once ZennoVik.exe builds (ZennoVikApp.Main's file is
// in build/ZennoVik/ZennoVik.files.props). The game's internals are visible to ZennoVik.Tests
// (build/ZennoVik/InternalsVisibleTo.cs).
#if ZENNOVIK_GAME
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Xunit;
using ZennoVik.Menus;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Tests
{
	public class GameStartTests
	{
		/// <summary>
		/// Starts the game as `mono ZennoVik.exe` does (ZennoVikApp.Main on the headless platform, Data/ in the working
		/// folder, settings and log in a config folder of its own) and waits for the Director to show the main menu.
		/// The game runs in an application domain of its own, so that the engine's statics it sets stay out of the other tests.
		/// </summary>
		[Fact]
		public void MainLoadsRulesAndShowsTheMainMenu()
		{
			string folder = Path.Combine(Path.GetTempPath(), "zennovik-start-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			CopyDirectory(FindDataFolder(), Path.Combine(folder, "Data"));
			string oldDirectory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = folder;
			AppDomain domain = AppDomain.CreateDomain("ZennoVik", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			try
			{
				var run = (GameRun)domain.CreateInstanceAndUnwrap(typeof(GameRun).Assembly.FullName, typeof(GameRun).FullName);
				string[] result = run.StartAndExitAtMainMenu(Path.Combine(folder, "config"));

				Assert.Equal(new[] { "no error", "MainMenu", "rules loaded", "exited" }, result);
			}
			finally
			{
				Environment.CurrentDirectory = oldDirectory;
				AppDomain.Unload(domain);
			}
		}

		public class GameRun : MarshalByRefObject
		{
			public string[] StartAndExitAtMainMenu(string configFolder)
			{
				// The user's config folder (settings, log) is read once, when the engine's Path type starts: point it here.
				typeof(Halfling.IO.Path).GetProperty("ApplicationData").SetValue(null, (Halfling.IO.AbsolutePath)configFolder);
				IAppState reached = null;
				Exception error = null;
				var thread = new Thread(() =>
				{
					try
					{
						MethodInfo main = typeof(ZennoVikApp).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
						main.Invoke(null, new object[] { new string[0] });
					}
					catch (Exception ex)
					{
						error = ex;
					}
				});
				thread.IsBackground = true;
				thread.Start();
				DateTime deadline = DateTime.UtcNow.AddSeconds(60);
				while (reached == null && thread.IsAlive && DateTime.UtcNow < deadline)
				{
					Thread.Sleep(100);
					Director director = App.Director;
					IAppState state = director != null && director.StateCount > 0 ? director.PeekState() : null;
					if (state is MainMenu)
					{
						reached = state;
						director.SynchronizationContext.Post(_ => director.Exit(), null);
					}
				}
				bool exited = thread.Join(TimeSpan.FromSeconds(30));
				return new[]
				{
					error == null ? "no error" : error.ToString(),
					reached == null ? "no main menu" : reached.GetType().Name,
					ZennoVikApp.Rules != null ? "rules loaded" : "no rules",
					exited ? "exited" : "the game kept running after Director.Exit()",
				};
			}
		}

		private static string FindDataFolder()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null)
			{
				string data = Path.Combine(dir, "build", "ZennoVik", "Data");
				if (File.Exists(Path.Combine(data, "rules.txt")))
					return data;
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			}
			throw new DirectoryNotFoundException("build/ZennoVik/Data not found above " + AppDomain.CurrentDomain.BaseDirectory);
		}

		private static void CopyDirectory(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string sub in Directory.GetDirectories(from))
				CopyDirectory(sub, Path.Combine(to, Path.GetFileName(sub)));
		}
	}

	public class DoorLocationTests
	{
		[Fact]
		public void DoorBetweenPartAndOutsideCellLiesOnTheSharedEdge()
		{
			var part = new IntRect(0, 0, 2, 2);

			DoorLocation left = DoorLocation.BetweenRectAndCell(part, new IntVector2D(-1, 1));
			DoorLocation below = DoorLocation.BetweenRectAndCell(part, new IntVector2D(1, 2));

			Assert.Equal(new DoorLocation(new IntVector2D(0, 1), DoorOrientation.Vertical), left);
			Assert.Equal(new DoorLocation(new IntVector2D(1, 2), DoorOrientation.Horizontal), below);

			left.IdentifyCells(part, out IntVector2D inside, out IntVector2D outside);
			Assert.Equal(new IntVector2D(0, 1), inside);
			Assert.Equal(new IntVector2D(-1, 1), outside);
			Assert.Equal(new IntVector2D(1, 1), below.IdentifyInsideCell(part));
			Assert.Equal(new IntVector2D(1, 2), below.IdentifyOutsideCell(part));
		}

		[Fact]
		public void NoDoorBetweenAPartAndACellInsideIt()
		{
			Assert.Throws<Exception>(() => DoorLocation.BetweenRectAndCell(new IntRect(0, 0, 2, 2), new IntVector2D(1, 1)));
		}

		[Fact]
		public void FourQuarterTurnsBringADoorBack()
		{
			var door = new DoorLocation(new IntVector2D(3, 1), DoorOrientation.Horizontal);
			var pivot = new IntVector2D(1, 1);

			DoorLocation turned = door;
			for (int i = 0; i < 4; i++)
				turned = turned.RotateAround(pivot, 1);
			DoorLocation half = door.RotateAround(pivot, 1).RotateAround(pivot, 1);

			Assert.Equal(door, turned);
			Assert.Equal(door.RotateAround(pivot, 2), half);
			Assert.Equal(DoorOrientation.Vertical, door.RotateAround(pivot, 1).Orientation);
		}
	}

	public class AdjacencyAndTravelTests
	{
		[Fact]
		public void AQuarterTurnMovesEachSideToTheNextClockwise()
		{
			Assert.Equal(AdjacencyFlags.Right, AdjacencyFlags.Top.Rotate(1));
			Assert.Equal(AdjacencyFlags.Top, AdjacencyFlags.Left.Rotate(1));
			Assert.Equal(AdjacencyFlags.TopRight | AdjacencyFlags.Bottom, (AdjacencyFlags.TopLeft | AdjacencyFlags.Right).Rotate(1));
			Assert.Equal(AdjacencyFlags.Sides, AdjacencyFlags.Sides.Rotate(1));
			Assert.Equal(AdjacencyFlags.Top, AdjacencyFlags.Top.Rotate(1).Rotate(3));
		}

		[Fact]
		public void StepsInOppositeDirectionsCancel()
		{
			var cell = new IntVector2D(4, 7);
			foreach (TravelDirection dir in new[] { TravelDirection.Up, TravelDirection.Left, TravelDirection.Right, TravelDirection.Down })
				Assert.Equal(cell, cell.AtDirection(dir).AtDirection(dir.Opposite()));

			Assert.Equal(new IntVector2D(4, 6), cell.AtDirection(TravelDirection.Up));
			Assert.Throws<InvalidOperationException>(() => TravelDirection.None.Opposite());
		}
	}
}
#endif
