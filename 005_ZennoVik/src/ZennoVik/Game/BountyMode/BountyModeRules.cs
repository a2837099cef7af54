/*
 * Holds deserialized Bounty Mode settings, and once loading ends it groups every bounty definition
 * under the tier that its Tier index points to in Tiers.
 */
using System.Collections.Generic;
using Halfling;
using Halfling.Audio;
using Halfling.Collections;
using Halfling.Logging;
using Halfling.Serialization;
using ZennoVik.Ships;

namespace ZennoVik.Game.BountyMode
{
	/// <summary>
	/// Sets up initial conditions for a game of Bounty Mode.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class BountyModeRules : IAfterReflectiveDeserialize
	{
		[Serial]
		public BountyModeGuiRules Gui;

		[Serial]
		public SerialSavedShip StartingShip;

		[Serial]
		public int StartingMoney;

		[Serial]
		public int InitialBounties;

		[Serial]
		public int AdditionalBountiesPerCompletion;

		/// <summary>
		/// The cap on active bounties, applied after a completion and before replacements are
		/// added.
		/// </summary>
		[Serial]
		public int MaxBounties;

		[Serial]
		public float EnemyCloseNoBuildRadius;

		[Serial]
		public float EnemyCombatNoBuildDuration;

		[Serial]
		public ISoundEffect BountyCompletedSound;

		/// <summary>
		/// Order matters: each bounty's Tier is an index into this array, and tier selection counts
		/// active bounties by the same index.
		/// </summary>
		[Serial]
		public BountyTierRules[] Tiers;

		[Serial]
		public Dictionary<string, BountyRules> Bounties;

		/// <summary>
		/// Not serialized; rebuilt from Bounties and Tiers after each load.
		/// </summary>
		public MultiDictionary<BountyTierRules, BountyRules> BountiesPerTier { get; private set; }

		void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
		{
			BountiesPerTier = new MultiDictionary<BountyTierRules, BountyRules>(false);

			// A Tier value outside the bounds of Tiers throws here.
			foreach (var bounty in Bounties.Values)
			{
				// Add to tier dictionary
				BountiesPerTier.Add(Tiers[bounty.Tier], bounty);
			}
		}
	}
}
