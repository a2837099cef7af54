/*
 * Tuning for the bounty mode, read by reflection: starting ship and money, how many bounties to
 * start with, how many to add per completion, and the cap. After loading, it groups every bounty
 * definition under its tier so the manager can draw from one tier at a time.
 */
using System.Collections.Generic;
using Halfling.Audio;
using Halfling.Collections;
using Halfling.Serialization;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;

namespace ZennoVik.Game.Bounties
{
    [ReflectiveSerializable(Explicit = true)]
    internal class BountyModeRules : IAfterReflectiveDeserialize
    {
        [Serial]
        public SerialSavedShip StartingShip;
        [Serial]
        public int StartingMoney;
        [Serial]
        public int InitialBounties;
        [Serial]
        public int AdditionalBountiesPerCompletion;
        [Serial]
        public int MaxBounties;
        [Serial]
        public ISoundEffect BountyCompletedSound;

        [Serial]
        public BountyTierRules[] Tiers;
        /// <summary>
        /// Not serialized; rebuilt after each load from Bounties and Tiers.
        /// </summary>
        public MultiDictionary<BountyTierRules, BountyRules> BountiesPerTier { get; private set; }
        [Serial]
        public Dictionary<string, BountyRules> Bounties;

        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            BountiesPerTier = new MultiDictionary<BountyTierRules, BountyRules>(false);
            foreach (BountyRules b in Bounties.Values)
                BountiesPerTier.Add(Tiers[b.Tier], b);
        }
    }
}
