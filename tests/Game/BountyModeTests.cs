// Tests of a new game in standard (bounty) mode, started as the player starts it (settings InitState = NewGameBountyMode).
#if ZENNOVIK_GAME
using System.Linq;
using System.Threading;
using Xunit;
using ZennoVik.Game;
using ZennoVik.Game.BountyMode;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;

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
	}
}
#endif
