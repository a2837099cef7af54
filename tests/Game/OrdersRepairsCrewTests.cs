// Tests of the player's orders (move, attack), repairs and crew hire and fire in a bounty game, driven through the
// game's own code: the player's mouse read by the game's frame input (a left click selects a ship, a right click gives
// it an order), its keys (Q and E open the repair and crew toolboxes, W repairs all) and the toolboxes' buttons.
#if ZENNOVIK_GAME
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Input;
using Xunit;
using ZennoVik.Game;
using ZennoVik.Ships;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Crew;

using static ZennoVik.Tests.GameWidgets;

namespace ZennoVik.Tests
{
	public class OrdersRepairsCrewTests
	{
		/// <summary>
		/// In a new bounty game the player selects their ship and right-clicks a point ahead of its thruster: the ship
		/// gets a move order and flies toward the point. A right click on the pirate gives an attack order and the
		/// cannons' shells damage it. Q opens the repair toolbox, and its REPAIR ALL button and then its hotkey W repair
		/// a damaged hull for the cost the button quotes; E opens the crew toolbox, whose -1 fires and +1 and +MAX hire
		/// for CostPerCrewman each. Forget Destroyed Parts forgets a destroyed part on the dialog's Okay only.
		/// </summary>
		[Fact]
		public void OrdersRepairsAndCrewWorkInABountyGame()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(OrdersRepairsCrewTests), nameof(PlayOrdersRepairsCrew));

			AssertSeen(new[]
			{
				"move: selected, MoveCommand, ship flew toward the point",
				"attack: selected, AttackCommand, pirate damaged",
				"repair (REPAIR ALL): full health, paid the quoted cost, labels in a column",
				"repair (W): full health, paid the quoted cost, labels in a column",
				"E: crew toolbox open",
				"-1: 3 crew, paid 0",
				"-1: 2 crew, paid 0",
				"+1: 3 crew, paid 10",
				"+MAX: 4 crew, paid 10",
				"forget: Cancel: 1 destroyed, Okay: 0 destroyed",
				"exited",
			}, result);
		}

		public static string[] PlayOrdersRepairsCrew(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			Ship pirate = root == null ? null : WaitForPirate(game, root);
			if (pirate == null)
				return new[] { "no bounty game" };
			Ship ship = game.OnGameThread(() => root.Ships.LocalPlayerShips.First());
			FrameInput keys = game.OnGameThread(() => FrameInput.Install());
			var seen = new List<string>();

			// Select: a left click on the ship. Move: a right click on a point 20 ahead of the thruster's push.
			ClickWorld(game, root, keys, game.OnGameThread(() => ship.WorldCenter), false);
			Vector2D goal = game.OnGameThread(() => ship.WorldCenter + ship.TransformVectorToWorld(ship.Thrusters.Thrusters[0].FullForce).Normalize() * 20);
			// the pirate (it comes in 20-30 away) is put on the other side, so that the right click on the point is no attack
			game.OnGameThread(() => pirate.WorldCenter = ship.WorldCenter * 2 - goal);
			float before = game.OnGameThread(() => ship.WorldCenter.DistanceTo(goal));
			string move = ClickWorld(game, root, keys, goal, true, ship);
			WaitSeconds(game, root, 2);
			float after = game.OnGameThread(() => ship.WorldCenter.DistanceTo(goal));
			seen.Add($"move: {move}, " + (after < before - 3 ? "ship flew toward the point" : $"ship stayed ({before} -> {after})"));

			// Attack: a right click on the pirate, brought within the cannons' range (40) so that the fight doesn't wait on its flight.
			game.OnGameThread(() => pirate.WorldCenter = ship.WorldCenter + new Vector2D(15, 15));
			int health = game.OnGameThread(() => pirate.Parts.Sum(p => p.Health));
			string attack = ClickWorld(game, root, keys, game.OnGameThread(() => pirate.WorldCenter), true, ship);
			for (int i = 0; i < 400 && game.OnGameThread(() => pirate.Parts.Sum(p => p.Health)) == health; i++)
				Thread.Sleep(50);
			seen.Add($"attack: {attack}, " + (game.OnGameThread(() => pirate.Parts.Sum(p => p.Health)) < health ? "pirate damaged" : "pirate untouched"));

			// The pirate leaves (no AI, no orders, far out of range) and its shells land, so that nothing damages the ship after the checks below.
			game.OnGameThread(() => { pirate.AI = null; pirate.Commands.ClearCommands(); return pirate.WorldCenter = ship.WorldCenter + new Vector2D(1000, 1000); });
			WaitSeconds(game, root, 1);

			// Repairs: Q opens the repair toolbox, whose REPAIR ALL button (the second time its hotkey W) repairs the
			// damaged hull for the cost it quotes.
			game.OnGameThread(() => { ship.Commands.ClearCommands(); return 0; });
			Action<Key> press = key =>
			{
				game.OnGameThread(() => { keys.Press(key); return 0; });
				game.WaitFrames(3);
			};
			foreach (string how in new[] { "REPAIR ALL", "W" })
			{
				game.OnGameThread(() => { Part hull = ship.Parts.First(p => p.Rules.IDString == "player.hull"); return hull.Health = hull.Rules.MaxHealth / 2; });
				press(Key.ViQ);
				Button repairAll = game.OnGameThread(() => Labeled(root.Gui.ShipGui.RepairToolbox, "REPAIR ALL"));
				int quoted = repairAll == null ? -1 : int.Parse(Regex.Match(game.OnGameThread(() => repairAll.Text), @"</s12>\D*(\d+)").Groups[1].Value);
				int money = game.OnGameThread(() => root.PlayerState.Money);
				string labels = game.OnGameThread(() => FillLayout(Find<Label>(root.Gui.ShipGui.RepairToolbox).First(l => l.DockMode == DockMode.Fill).Parent.Widget));
				if (how == "W")
					press(Key.ViW);
				else
					game.OnGameThread(() => { repairAll?.ClickController.InvokeClicked(); return 0; });
				game.WaitFrames(3);
				// the quote counts what the pirate destroyed or damaged too
				seen.Add(game.OnGameThread(() => $"repair ({how}): " + (ship.Parts.All(p => p.Health == p.Rules.MaxHealth) ? "full health" : "damaged") +
					(money - root.PlayerState.Money == quoted && quoted >= 5 ? ", paid the quoted cost" : $", paid {money - root.PlayerState.Money} of {quoted}") + ", labels " + labels));
			}

			// Crew: E opens the crew toolbox, whose -1 fires a crewman and +1 and +MAX hire into the free beds.
			press(Key.ViE);
			seen.Add(game.OnGameThread(() => "E: crew toolbox " + (root.Gui.ShipGui.CrewToolbox.WidgetActive ? "open" : "closed")));
			foreach (string button in new[] { "-1", "-1", "+1", "+MAX" })
			{
				int money = game.OnGameThread(() => root.PlayerState.Money);
				game.OnGameThread(() => { Labeled(root.Gui.ShipGui.CrewToolbox, button).ClickController.InvokeClicked(); return 0; });
				game.WaitFrames(2);
				seen.Add(game.OnGameThread(() => $"{button}: {ship.Crew.Count} crew, paid {money - root.PlayerState.Money}"));
			}

			// Forget Destroyed Parts (the toolbox's "..." menu) asks first: Cancel keeps the destroyed cannon, Okay forgets it.
			game.OnGameThread(() => ship.Parts.First(p => p.Rules.IDString == "player.cannon").Health = 0);
			var forget = new List<string>();
			foreach (string answer in new[] { "Cancel", "Okay" })
			{
				game.OnGameThread(() =>
				{
					Find<MenuCategory>(root.Gui.ShipGui.RepairToolbox).First(m => m.Text == "...").ClickController.InvokeClicked();
					Find<MenuItem>(root.Gui.ShipGui.RepairToolbox).First(m => m.Text == "Forget Destroyed Parts").ClickController.InvokeClicked();
					return 0;
				});
				game.WaitFrames(2);
				game.OnGameThread(() => { Click(App.Director.PeekState(), answer); return 0; });
				game.WaitFrames(2);
				forget.Add($"{answer}: {game.OnGameThread(() => ship.DestroyedParts.Count)} destroyed");
			}
			seen.Add("forget: " + string.Join(", ", forget));
			return seen.ToArray();
		}

		/// <summary>
		/// In a new bounty game the player's crew take jobs (rules.txt Crew JobAssignmentRate) and walk to the parts they
		/// send them to. The crew start at the cannons' stations; E and the crew toolbox's -1 fire them all (an unstaffed
		/// cannon is not operational and may not fire) and +MAX hires new crew in the corridors, who take the cannons'
		/// PartCrewJobs, walk there (through the starter ship's doors) and staff them. The generated pirate's crew staff its
		/// cannons too.
		/// </summary>
		[Fact]
		public void CrewTakeJobsAndWalkInABountyGame()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(OrdersRepairsCrewTests), nameof(WatchCrew));

			AssertSeen(new[]
			{
				"fired all: 0 of 3 cannons operational",
				"jobs: IdleJob PartCrewJob, walked",
				"cannons: 3 of 3 staffed by a crewman on its PartCrewJob who walked there from a corridor, 3 operational",
				"pirate: every cannon staffed",
				"exited",
			}, result);
		}

		public static string[] WatchCrew(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			if (root == null)
				return new[] { "no bounty game" };
			Ship ship = game.OnGameThread(() => root.Ships.LocalPlayerShips.First());
			Part[] cannons = game.OnGameThread(() => ship.Parts.Where(p => p.Rules.IDString == "player.cannon").ToArray());
			FrameInput keys = game.OnGameThread(() => FrameInput.Install());
			game.OnGameThread(() => { keys.Press(Key.ViE); return 0; });
			game.WaitFrames(3);
			var seen = new List<string>();
			foreach (string button in new[] { "-1", "-1", "-1", "-1", "+MAX" })
			{
				if (button == "+MAX")
					seen.Add(game.OnGameThread(() => $"fired all: {cannons.Count(c => c.IsOperational)} of {cannons.Length} cannons operational"));
				game.OnGameThread(() => { Labeled(root.Gui.ShipGui.CrewToolbox, button).ClickController.InvokeClicked(); return 0; });
				game.WaitFrames(2);
			}
			Dictionary<Crewman, Vector2D> start = game.OnGameThread(() => ship.Crew.ToDictionary(c => c, c => c.Location));
			WaitSeconds(game, root, 4);
			seen.AddRange(game.OnGameThread(() => new[]
			{
				"jobs: " + string.Join(" ", ship.Crew.Select(c => c.Job?.GetType().Name ?? "none").Distinct().OrderBy(n => n)) +
				(ship.Crew.Sum(c => c.Location.DistanceTo(start[c])) > 0 ? ", walked" : ", walked 0"),
				$"cannons: {cannons.Count(c => ((PartCrewJob)c.GetComponent<PartCrew>().GetJobs().First()).ArrivedCrew.Any(m => m.CurrentPart == c && ship.Parts[Ship.GetCellFromShipLoc(start[m]), PartRectType.Normal].Rules.IDString == "player.corridor"))}" +
				$" of {cannons.Length} staffed by a crewman on its PartCrewJob who walked there from a corridor, {cannons.Count(c => c.IsOperational)} operational",
				"pirate: " + (root.Ships.Where(x => x.Metadata.PlayerIndex == 1).SelectMany(x => x.Parts).Where(p => p.Rules.IDString == "player.cannon").All(p => p.IsOperational) ? "every cannon staffed" : "a cannon unstaffed"),
			}));
			return seen.ToArray();
		}

		/// <summary>
		/// The rules these rest on. Crew: +1 and +MAX hire only into free beds and only with the money for
		/// CostPerCrewman each (+MAX hires as many as both allow); -1 refunds FractionalFireRefund (0 here).
		/// Repairs: "repair all" rebuilds a destroyed part for its cost and a ship at full health costs nothing more.
		/// Orders: a right click on the player's own ship is a move there, on an enemy an attack, and the same attack
		/// again is no new order; a move order flies the ship through its target point (the single thruster can't
		/// brake, so the ship aims to let damping carry it there).
		/// </summary>
		[Fact]
		public void RulesOfOrdersRepairsAndCrew()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(OrdersRepairsCrewTests), nameof(CheckRules));

			AssertSeen(new[]
			{
				"+1 with no free bed: refused",
				"+MAX with no free bed: refused",
				"-1 -1 then +MAX: 4 crew, paid 20",
				"-1 then +1 with 5 money: refused, +MAX: refused",
				"destroyed cannon: rebuilt, paid 200",
				"repair at full health: paid 0",
				"on own ship: selected, MoveCommand, on the pirate: selected, AttackCommand, again: selected, AttackCommand (the same)",
				"move: passed within 1.5 of the point",
				"exited",
			}, result);
		}

		public static string[] CheckRules(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			Ship pirate = root == null ? null : WaitForPirate(game, root);
			if (pirate == null)
				return new[] { "no bounty game" };
			Ship ship = game.OnGameThread(() => root.Ships.LocalPlayerShips.First());
			var seen = new List<string>();
			seen.AddRange(game.OnGameThread(() =>
			{
				var lines = new List<string>();
				root.PlayerInput.SelectSingleShip(ship);
				Action<Widget, string> click = (toolbox, label) => Labeled(toolbox, label).ClickController.InvokeClicked();
				Widget crew = root.Gui.ShipGui.CrewToolbox;
				Func<string, string, string> hire = (step, button) =>
				{
					int count = ship.Crew.Count, money = root.PlayerState.Money;
					click(crew, button);
					return step + ": " + (ship.Crew.Count == count && root.PlayerState.Money == money ? "refused" : $"{ship.Crew.Count} crew, paid {money - root.PlayerState.Money}");
				};
				lines.Add(hire("+1 with no free bed", "+1"));
				lines.Add(hire("+MAX with no free bed", "+MAX"));
				click(crew, "-1");
				click(crew, "-1");
				lines.Add(hire("-1 -1 then +MAX", "+MAX"));
				click(crew, "-1");
				int saved = root.PlayerState.Money;
				root.PlayerState.Money = 5;
				lines.Add(hire("-1 then +1 with 5 money", "+1") + ", " + hire("+MAX", "+MAX"));
				root.PlayerState.Money = saved;
				click(crew, "+1");

				Widget repairs = root.Gui.ShipGui.RepairToolbox;
				click(repairs, "REPAIR");
				Part cannon = ship.Parts.First(p => p.Rules.IDString == "player.cannon");
				cannon.Health = 0;
				int before = root.PlayerState.Money;
				click(repairs, "REPAIR");
				lines.Add($"destroyed cannon: {(ship.Parts.Count(p => p.Rules.IDString == "player.cannon") == 3 && ship.DestroyedParts.Count == 0 ? "rebuilt" : "not rebuilt")}, paid {before - root.PlayerState.Money}");
				before = root.PlayerState.Money;
				click(repairs, "REPAIR");
				lines.Add($"repair at full health: paid {before - root.PlayerState.Money}");

				return lines;
			}));
			FrameInput keys = game.OnGameThread(() => FrameInput.Install());
			// the pirate (it comes in 20-30 away, maybe off the screen) is brought into view beside the ship, as in the test above
			game.OnGameThread(() => pirate.WorldCenter = ship.WorldCenter + new Vector2D(15, 15));
			ClickWorld(game, root, keys, game.OnGameThread(() => ship.WorldCenter), false);
			string own = ClickWorld(game, root, keys, game.OnGameThread(() => ship.WorldCenter), true, ship);
			string attack = ClickWorld(game, root, keys, game.OnGameThread(() => pirate.WorldCenter), true, ship);
			string again = ClickWorld(game, root, keys, game.OnGameThread(() => pirate.WorldCenter), true, ship);
			seen.Add($"on own ship: {own}, on the pirate: {attack}, again: {again}");

			// The move, with the pirate gone so that nothing is in the way.
			Vector2D goal = game.OnGameThread(() =>
			{
				root.Ships.Remove(pirate, true);
				return ship.WorldCenter + ship.TransformVectorToWorld(ship.Thrusters.Thrusters[0].FullForce).Normalize() * 20;
			});
			ClickWorld(game, root, keys, goal, true, ship);
			// The ship coasts there on damping, slower and slower (~11 s after a cut-off at ~2.9 units/s, ~14 s at ~2.5):
			// wait until it passes within 1.5 or has stopped getting closer for 2 s, counting the physics' own steps.
			float closest = float.MaxValue;
			int step = game.OnGameThread(() => root.FixedUpdater.FixedUpdateCount), stepsPerSecond = (int)ZennoVikApp.Rules.Game.PhysicsUpdatesPerSecond;
			for (int closestAt = step, now = step; closest > 1.5f && now < step + 60 * stepsPerSecond && now < closestAt + 2 * stepsPerSecond; Thread.Sleep(20))
			{
				float distance = game.OnGameThread(() => ship.WorldCenter.DistanceTo(goal));
				now = game.OnGameThread(() => root.FixedUpdater.FixedUpdateCount);
				if (distance < closest - 0.01f)
				{
					closest = distance;
					closestAt = now;
				}
			}
			seen.Add(closest <= 1.5f ? "move: passed within 1.5 of the point" : $"move: came no closer than {closest}");
			return seen.ToArray();
		}

		/// <summary>
		/// A damaged part whose blueprint is gone is sold when the ship is built to its blueprints with repairs: the
		/// construction's cost counts its repair once (against its refund), not once more as a repair it never gets.
		/// An order inserted after another (AttackCommand's split target) comes right after it.
		/// </summary>
		[Fact]
		public void ConstructionCostAndInsertedOrder()
		{
			string[] result = GameRunner.Run("InitState = NewGameBountyMode", typeof(OrdersRepairsCrewTests), nameof(CheckConstructionAndOrder));

			AssertSeen(new[] { "damage adds its repair once", "orders: 10 30 20", "exited" }, result);
		}

		public static string[] CheckConstructionAndOrder(GameDriver game)
		{
			GameRoot root = game.WaitForState<GameRoot>();
			Ship ship = game.OnGameThread(() => root.Ships.LocalPlayerShips.First());
			return game.OnGameThread(() =>
			{
				Part hull = ship.Parts.First(p => p.Rules.IDString == "player.hull");
				using (ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
				{
					sui.TryRemoveBlueprintPart(ship.BlueprintParts.GetExactPart(hull.Rules, hull.Location, hull.Rotation), false, true);
					sui.Apply();
				}
				Func<int> cost = () =>
				{
					using (ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
					{
						sui.Construct(ship, ConstructionFlags.RepairExisting | ConstructionFlags.MatchBlueprints);
						return sui.GetTotalPhysicalCost();
					}
				};
				hull.Health = hull.Rules.MaxHealth;
				int whole = cost();
				hull.Health = hull.Rules.MaxHealth / 2;
				int added = cost() - whole;
				string repair = added == hull.CostToRepair && added > 0 ? "damage adds its repair once" : $"damage adds {added} for a repair of {hull.CostToRepair}";

				Func<float, MoveCommand> move = x => new MoveCommand(ship, ship.WorldCenter + new Vector2D(x, 0), null);
				MoveCommand first = move(10);
				ship.Commands.GiveCommand(first, false, false);
				ship.Commands.GiveCommand(move(20), true, false);
				ship.Commands.InsertCommandAfter(move(30), first);
				string orders = "orders: " + string.Join(" ", ship.Commands.CommandsInOrder.Select(c => Math.Round(((MoveCommand)c).Location.X - ship.WorldCenter.X)));
				return new[] { repair, orders };
			});
		}

		#region Helpers

		/// <summary>Assert.Equal, but a failure shows all that was seen: Assert.Equal cuts long items (a game's stack trace) short.</summary>
		private static void AssertSeen(string[] expected, string[] result)
		{
			Assert.True(expected.SequenceEqual(result), "expected:\n" + string.Join("\n", expected) + "\nseen:\n" + string.Join("\n", result));
		}

		/// <summary>The button under a widget whose label (its text's first line, tags aside) is the given one; null if none.</summary>
		private static Button Labeled(Widget widget, string label)
		{
			return Find<Button>(widget).FirstOrDefault(b => Regex.Replace(b.Text.Split('\n')[0], "<[^>]*>", "") == label);
		}

		private static Ship WaitForPirate(GameDriver game, GameRoot root)
		{
			Ship pirate = null;
			for (int i = 0; i < 100 && pirate == null; i++, Thread.Sleep(50))
				pirate = game.OnGameThread(() => root.Ships.FirstOrDefault(s => s.Metadata.PlayerIndex == 1));
			return pirate;
		}

		/// <summary>
		/// Clicks a button of the player's mouse over a world point (through the input manager's filter, which the game's
		/// own frame input reads). With a ship given, returns whether it is selected and its current command (and whether
		/// it's the one it had before).
		/// </summary>
		private static string ClickWorld(GameDriver game, GameRoot root, FrameInput input, Vector2D worldPoint, bool right, Ship ship = null)
		{
			Command old = ship == null ? null : game.OnGameThread(() => ship.Commands.CurrentCommand);
			game.OnGameThread(() => { input.Click(root.Viewport.TransformScreenPointFromWorld(worldPoint), right ? InputButtonID.MouseRight : InputButtonID.MouseLeft); return 0; });
			game.WaitFrames(6);
			if (ship == null)
				return null;
			return game.OnGameThread(() =>
			{
				Command now = ship.Commands.CurrentCommand;
				return (ship.IsSelected ? "selected, " : "not selected, ") + (now == null ? "no command" : now.GetType().Name) +
					(now != null && now == old ? " (the same)" : "");
			});
		}

		private static void WaitSeconds(GameDriver game, GameRoot root, double seconds)
		{
			double end = game.OnGameThread(() => (double)root.Clock.Time) + seconds;
			for (int i = 0; i < 2000 && game.OnGameThread(() => (double)root.Clock.Time) < end; i++)
				Thread.Sleep(10);
		}

		#endregion
	}
}
#endif
