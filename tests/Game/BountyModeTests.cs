// Tests of a new game in standard (bounty) mode, started as the player starts it (settings InitState = NewGameBountyMode).
#if ZENNOVIK_GAME
using System;
using System.Linq;
using System.Threading;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Input;
using Xunit;
using ZennoVik.Game;
using ZennoVik.Game.BountyMode;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;

using static ZennoVik.Tests.GameWidgets;

namespace ZennoVik.Tests
{
	public class BountyModeTests
	{
		/// <summary>
		/// A new bounty-mode game: the GameRoot runs with the BountyModeManager, the player's starting ship
		/// (BountyMode/StartingShip) is in it with its parts and crew, and game time goes on.
		/// </summary>
		[Fact]
		public void NewBountyGameSpawnsThePlayersShipAndRuns()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(BountyModeTests), nameof(PlayNewBountyGame));

			Assert.Equal(new[] { "GameRoot", "BountyModeManager", "player ship: 10 parts, 4 crew", "time advanced", "exited" }, result);
		}

		public static string[] PlayNewBountyGame(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no GameRoot" };
			float start = game.OnGameThread(() => (float)root.Clock.Time);
			game.WaitFrames(120);
			return game.OnGameThread(() =>
			{
				Ship ship = root.Ships.LocalPlayerShips.FirstOrDefault();
				return new[]
				{
					root.GetType().Name,
					root.Mode.GetType().Name,
					ship == null ? "no player ship" : $"player ship: {ship.Parts.Count} parts, {ship.Crew.Count} crew",
					root.Clock.Time > start ? "time advanced" : "time stood still",
				};
			});
		}

		/// <summary>
		/// Designing the starting ship with the mouse and keys: a left click selects it, its Build button opens the build toolbox and Tab
		/// turns it to blueprints; a click on a part's icon picks it and a left click on the ship places it (X turns the
		/// thruster first), the erase tool (right click) and a left click take the thruster off, Ctrl+Z puts it back and
		/// Ctrl+Y takes it off again; Return (MAKE IT SO) builds the blueprints and hires crew for the new beds. Escape puts
		/// the part down (the grab tool again), a second Escape closes the toolbox (no game menu); B opens it and B closes it.
		/// </summary>
		[Fact]
		public void TheStartingShipIsRedesignedWithTheMouseAndKeys()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(BountyModeTests), nameof(RedesignTheShip));

			Assert.Equal(new[]
			{
				"Build: toolbox open, blueprints, stat bars in a row",
				"placed: thruster 2x1 hull corridor + door",
				"erased: thruster gone | Ctrl+Z: back | Ctrl+Y: gone",
				"MAKE IT SO: hull corridor door built, crew hired",
				"Escape: open, GrabPartState | Escape: closed | B: open, GrabPartState | B: closed",
				"exited",
			}, result);
		}

		public static string[] RedesignTheShip(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			FrameInput input = game.OnGameThread(() => FrameInput.Install());
			Ship ship = game.OnGameThread(() => root.Ships.LocalPlayerShips.First());
			var parts = new System.Collections.Generic.HashSet<IntRect>();
			int doors = 0, crew = 0;
			IntRect right = default(IntRect), left = default(IntRect);
			Action<Action> step = act => { game.OnGameThread(() => { act(); return 0; }); game.WaitFrames(4); };
			Func<float, float, Vector2D> at = (x, y) => root.Viewport.TransformScreenPointFromWorld(ship.TransformPointToWorld(new Vector2D(x, y)));
			Action<Func<ZennoVik.Game.Gui.ISelectionState, bool>> pick = tool => step(() => input.Click(Pixel(Find<ImageListItem>(root.Gui.RootWidget).First(w => tool(root.Gui.GetSelectionState(w)))), InputButtonID.MouseLeft));
			Func<string> blueprint = () => game.OnGameThread(() => string.Join(" ", ship.BlueprintParts.Where(p => !parts.Contains(p.Rect)).OrderBy(p => p.Rect.X).Select(p => p.Rules.IDString.Substring(7) + (p.Rect.Width > 1 ? " " + p.Rect.Width + "x" + p.Rect.Height : ""))));

			// the ship moved one ship's length to the left, so that the parts added on its right lie clear of the stat bars
			step(() => ship.WorldCenter -= ship.TransformVectorToWorld(new Vector2D(ship.Parts.Max(p => p.Rect.Right) - ship.Parts.Min(p => p.Rect.X), 0)));
			step(() =>
			{
				parts.UnionWith(ship.Parts.Select(p => p.Rect)); doors = ship.BlueprintDoors.Count; crew = ship.Crew.Count;
				right = ship.Parts.OrderBy(p => p.Rect.Right).Last().Rect;
				left = ship.Parts.OrderBy(p => p.Rect.X).First().Rect;
				input.Click(at(right.X + 0.5f, right.Y + 0.5f), InputButtonID.MouseLeft);
			});
			step(() => input.Click(Pixel(Find<ImageListItem>(root.Gui.RootWidget).First(w => w.ToolTips.Text.StartsWith("<b>Build</b>"))), InputButtonID.MouseLeft));
			step(() => input.Press(Key.ViTab));
			// the camera eases onto the selected ship as the clock runs: the clicks on the ship wait until it stands still
			Vector2D still = default(Vector2D);
			for (int i = 0; i < 300 && (still - (still = game.OnGameThread(() => at(0, 0)))).Magnitude > 0.1f; i++)
				game.WaitFrames(2);
			var seen = new System.Collections.Generic.List<string>();
			seen.Add(game.OnGameThread(() => "Build: toolbox " + (root.Gui.ShipGui.BuildToolbox.IsActive ? "open" : "closed") + (root.Gui.ShipGui.BuildToolbox.IsEditingBlueprints ? ", blueprints" : "")
				+ ", stat bars " + string.Join(" ", Find<ZennoVik.Game.Gui.ShipStatBar>(root.Gui.RootWidget).Select(FillLayout).Distinct())));

			pick(t => t is AddPartState p && p.Part.IDString == "player.hull");
			step(() => input.Click(at(right.Right + 0.5f, right.Y + 0.5f), InputButtonID.MouseLeft));
			pick(t => t is AddPartState p && p.Part.IDString == "player.corridor");
			step(() => input.Click(at(right.Right + 1.5f, right.Y + 0.5f), InputButtonID.MouseLeft));
			pick(t => t is AddDoorState);
			step(() => input.Click(at(right.Right + 1f, right.Y + 0.5f), InputButtonID.MouseLeft));
			step(() => input.Click(Pixel(Find<ListItem>(root.Gui.RootWidget).First(t => t.Text == "Propulsion")), InputButtonID.MouseLeft));
			pick(t => t is AddPartState p && p.Part.IDString == "player.thruster");
			step(() => input.Press(Key.ViX));
			step(() => input.Click(at(left.X - 1f, left.Y + 0.5f), InputButtonID.MouseLeft));
			seen.Add("placed: " + blueprint() + (game.OnGameThread(() => ship.BlueprintDoors.Count) > doors ? " + door" : ""));

			step(() => input.Click(at(left.X - 1f, left.Y + 0.5f), InputButtonID.MouseRight));
			step(() => input.Click(at(left.X - 1f, left.Y + 0.5f), InputButtonID.MouseLeft));
			Func<string> thruster = () => blueprint().Contains("thruster") ? "back" : "gone";
			string erased = "erased: thruster " + thruster();
			step(() => input.Press(Key.ViControl, Key.ViZ));
			erased += " | Ctrl+Z: " + thruster();
			step(() => input.Press(Key.ViControl, Key.ViY));
			seen.Add(erased + " | Ctrl+Y: " + thruster());

			step(() => input.Press(Key.ViEnter));
			seen.Add(game.OnGameThread(() => "MAKE IT SO: " + string.Join(" ", ship.Parts.Where(p => !parts.Contains(p.Rect)).OrderBy(p => p.Rect.X).Select(p => p.Rules.IDString.Substring(7))) +
				(ship.Doors.Count > doors ? " door" : "") + " built, " + (ship.Crew.Count > crew ? "crew hired" : "no crew hired")));

			Func<string> toolbox = () => game.OnGameThread(() => (root.Gui.ShipGui.BuildToolbox.IsActive ? "open, " + root.Gui.GetSelectionState()?.GetType().Name : "closed") + (App.Director.PeekState() is GameRoot ? "" : " + menu"));
			string keys = "";
			foreach (Key key in new[] { Key.ViEscape, Key.ViEscape, Key.ViB, Key.ViB })
			{
				step(() => input.Press(key));
				keys += (keys == "" ? "" : " | ") + key.ToString().Substring(2) + ": " + toolbox();
			}
			seen.Add(keys);
			return seen.ToArray();
		}

		/// <summary>
		/// The bounty rule (rules.txt BountyMode/Bounties/pirate): a ship made by Generators/basic.generator.txt hunts the
		/// player; it stays a bounty target while it has propulsion (SignificantShipCondition). When its thrusters are
		/// destroyed, as a bullet destroys a part (Health to 0), the bounty completes: the player is paid RewardMoney plus
		/// RewardMoneyAsFractionOfShipValue of the ship's value, and AdditionalBountiesPerCompletion new bounty comes up.
		/// </summary>
		[Fact]
		public void DestroyingTheTargetsEnginesCompletesTheBountyAndPaysTheReward()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(BountyModeTests), nameof(CompleteTheBounty));

			Assert.Equal(new[]
			{
				"target: enemy, significant, within the generator's rules",
				"completed: 1, target no longer significant",
				"paid: reward",
				"new bounty target",
				"exited",
			}, result);
		}

		public static string[] CompleteTheBounty(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no GameRoot" };
			var mode = (BountyModeManager)root.Mode;
			Ship target = null;
			for (int i = 0; i < 100 && target == null; i++, Thread.Sleep(50))
				target = game.OnGameThread(() => root.Ships.FirstOrDefault(s => s.Metadata.PlayerIndex == 1));
			if (target == null)
				return new[] { "no bounty target" };

			var propulsion = new PartCategory("propulsion");
			string seen = game.OnGameThread(() =>
			{
				int corridors = target.Parts.Count(p => p.Rules.IDString == "player.corridor");
				int thrusters = target.Parts.Count(p => p.Rules.IDString == "player.thruster");
				bool ok = target.IsEnemiesWith(root.PlayerState.LocalPlayerIndex) && mode.IsShipSignificant(target) &&
					corridors >= 2 && corridors <= 4 && thrusters >= 1 && thrusters <= 2 &&
					target.Parts.All(p => p.Rules.IDString.StartsWith("player."));
				return ok ? "target: enemy, significant, within the generator's rules" : $"target: {corridors} corridors, {thrusters} thrusters";
			});
			var result = new System.Collections.Generic.List<string> { seen };

			BountyRules rules = ZennoVikApp.Rules.BountyMode.Bounties["pirate"];
			int expectedMoney = game.OnGameThread(() =>
			{
				int reward = rules.RewardMoney + (int)(target.TotalPhysicalValue * rules.RewardMoneyAsFractionOfShipValue);
				int money = root.PlayerState.Money + reward;
				foreach (Part part in target.Parts.Where(p => p.Rules.TypeCategories.Contains(propulsion)).ToList())
					part.Health = 0;
				return money;
			});

			// The reward is paid at the end of the "target defeated" animation (half a second).
			for (int i = 0; i < 100 && game.OnGameThread(() => root.PlayerState.Money) != expectedMoney; i++)
				Thread.Sleep(50);
			result.AddRange(game.OnGameThread(() => new[]
			{
				$"completed: {mode.NumBountiesCompleted}, target {(mode.IsShipSignificant(target) ? "still" : "no longer")} significant",
				root.PlayerState.Money == expectedMoney ? "paid: reward" : $"paid: money {root.PlayerState.Money}, expected {expectedMoney}",
			}));

			Ship next = null;
			for (int i = 0; i < 100 && next == null; i++, Thread.Sleep(50))
				next = game.OnGameThread(() => root.Ships.FirstOrDefault(s => s != target && s.Metadata.PlayerIndex == 1 && mode.IsShipSignificant(s)));
			result.Add(next != null ? "new bounty target" : "no new bounty");
			return result.ToArray();
		}

		/// <summary>
		/// The next bounty completed while the "target defeated" animation of the one before still plays: both rewards are paid.
		/// </summary>
		[Fact]
		public void ABountyCompletedDuringTheLastOnesAnimationPaysItsReward()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(BountyModeTests), nameof(CompleteTwoBounties));

			Assert.Equal(new[] { "completed: 2", "paid: both rewards", "exited" }, result);
		}

		public static string[] CompleteTwoBounties(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no GameRoot" };
			var mode = (BountyModeManager)root.Mode;
			BountyRules rules = ZennoVikApp.Rules.BountyMode.Bounties["pirate"];
			var propulsion = new PartCategory("propulsion");
			int expectedMoney = game.OnGameThread(() => root.PlayerState.Money);
			Ship target = null;
			for (int n = 0; n < 2; n++)
			{
				Ship next = null;
				for (int i = 0; i < 200 && next == null; i++, Thread.Sleep(20))
					next = game.OnGameThread(() => root.Ships.FirstOrDefault(s => s != target && s.Metadata.PlayerIndex == 1 && mode.IsShipSignificant(s)));
				if (next == null)
					return new[] { "no bounty target " + (n + 1) };
				target = next;
				expectedMoney += game.OnGameThread(() =>
				{
					int reward = rules.RewardMoney + (int)(target.TotalPhysicalValue * rules.RewardMoneyAsFractionOfShipValue);
					foreach (Part part in target.Parts.Where(p => p.Rules.TypeCategories.Contains(propulsion)).ToList())
						part.Health = 0;
					return reward;
				});
			}

			for (int i = 0; i < 100 && game.OnGameThread(() => root.PlayerState.Money) != expectedMoney; i++)
				Thread.Sleep(50);
			return game.OnGameThread(() => new[]
			{
				$"completed: {mode.NumBountiesCompleted}",
				root.PlayerState.Money == expectedMoney ? "paid: both rewards" : $"paid: money {root.PlayerState.Money}, expected {expectedMoney}",
			});
		}
	}
}
#endif
