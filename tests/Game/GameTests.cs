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
		/// </summary>
		[Fact]
		public void MainLoadsRulesAndShowsTheMainMenu()
		{
			string[] result = GameRunner.Run("", typeof(GameStartTests), nameof(SeeMainMenu));

			Assert.Equal(new[] { "MainMenu", "rules loaded", "exited" }, result);
		}

		public static string[] SeeMainMenu(GameDriver game)
		{
			MainMenu menu = game.WaitForState<MainMenu>();
			return new[] { menu == null ? "no main menu" : menu.GetType().Name, ZennoVikApp.Rules != null ? "rules loaded" : "no rules" };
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
