/*
 * Runs the bounty lifecycle each frame. OnAfterUpdate advances every active bounty and handles a
 * finished one: it animates the reward, trims the oldest bounties to stay within the cap and adds
 * replacements. PickNextBounty chooses replacements by first picking a tier that matches the
 * player's money plus ship value, then a weighted random bounty from that tier. _bounties keeps
 * insertion order, so index 0 holds the oldest bounty.
 */
using System;
using System.Linq;
using Halfling;
using Halfling.Random;
using Halfling.Scene.Dim2;

namespace ZennoVik.Game.BountyMode
{
	partial class BountyModeManager
	{
		private void OnAfterUpdate(object sender, UpdateEventArgs updateEventArgs)
		{
			// Update bounties
			foreach (var bounty in _bounties)
			{
				bool isOver;

				bounty.Update(out isOver);

				// Removal is deferred because removing inside the foreach would invalidate the
				// enumerator; if several bounties finish in one frame, the last one seen is the
				// one handled here.
				if (isOver)
				{
					// Defer removal until later
					_completedBounty = bounty;
				}
			}

			if (_completedBounty != null)
			{
				// Copied into a local so the reward callback still reaches this bounty after the
				// field is cleared below.
				var bounty = _completedBounty;

				AnimateBountyCompletion(_completedBounty.RewardMoney, 
				                        () => bounty.GiveRewards());

				_bounties.Remove(_completedBounty);

				// Removed an old bounty if over the cap
				int numOverCount = (_bounties.Count + Rules.AdditionalBountiesPerCompletion) - Rules.MaxBounties;

				// Example: with a cap of 5, 4 bounties left after removal and 2 added per
				// completion, 4 + 2 - 5 = 1 oldest bounty is removed.
				if (numOverCount > 0)
					RemoveOldestBounties(numOverCount);

				// Add another bounty!
				AddNewBounties(Rules.AdditionalBountiesPerCompletion);

				NumBountiesCompleted++;

				// Metrics
				Metrics.OnBountyCompleted(Game, _completedBounty);

				// Done!
				_completedBounty = null;
			}
		}

		private async void AddNewBounties(int count)
		{
			for (int i = 0; i < count; ++i)
			{
				// Pick a new bounty
				BountyRules bountyRules = PickNextBounty();

				Bounty bounty = new Bounty(bountyRules, this);
				// An async void method returns to its caller at the first await that does not
				// complete, so new bounties may appear in the list later.
				await bounty.Initialize();

				_bounties.Add(bounty);
			}
		}

		private BountyRules PickNextBounty()
		{
			BountyTierRules tierRules = GetNextBountyTier();

			var wheel = new RouletteWheel<BountyRules>();

			foreach (var bountyRule in Rules.BountiesPerTier[tierRules])
			{
				wheel.Add(bountyRule, bountyRule.RandomWeight);
			}

			return wheel.PickRandom(App.Rand).Object;
		}

		private BountyTierRules GetNextBountyTier()
		{
			int playerValue = GetPlayerValue();
			BountyTierRules tierRules = null;
			int tierRulesCount = int.MaxValue;
			
			for (int i = 0; i < Rules.Tiers.Length; ++i)
			{
				var t = Rules.Tiers[i];

				if (playerValue >= t.MinPlayerValue &&
				    playerValue <= t.MaxPlayerValue &&
				    Rules.BountiesPerTier.ContainsKey(t))
				{
					// Pick the tier that has the fewest bounties active
					// with it.

					int count = _bounties.Count(b => b.Rules.Tier == i);

					// The strict comparison keeps the earliest qualifying tier on a tie, and null
					// is returned if no tier qualifies.
					if (count < tierRulesCount)
					{
						tierRules = t;
						tierRulesCount = count;
					}
				}
			}
			
			return tierRules;
		}

		private int GetPlayerValue()
		{
			int value = Game.PlayerState.Money;

			foreach (var ship in Game.Ships.LocalPlayerShips)
			{
				value += ship.TotalPhysicalValue;
			}

			return value;
		}

		private void RemoveOldestBounties(int count)
		{
			// Clamped so that reading index 0 never happens on an empty list.
			count = Math.Min(count, _bounties.Count);

			for (int i = 0; i < count; ++i)
			{
				// Remove the first bounty
				RemoveBounty(_bounties[0]);
			}
		}

		private void RemoveBounty(Bounty bounty)
		{
			bounty.Delete();
			_bounties.Remove(bounty);
		}
	}
}
